namespace TelleBex.Windows
{
    /// <summary>
    /// The Z calibration of a second generation card: <see cref="WinZCalibrate"/>, which calibrates any motion card.
    /// </summary>
    public class WinZ2Calibrate : WinZCalibrate
    {
    }
}
