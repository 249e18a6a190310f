namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// Temperature units.
    /// </summary>
    public enum HeaterUnits : byte
    {
        Celsius,
        Fahrenheit,
        Kelvin,
        /// <summary>
        /// C and Celcius alias Celsius (0) and F aliases Fahrenheit (1). Kelvin has no short alias.
        /// </summary>
        C = Celsius,
        Celcius = Celsius,
        F = Fahrenheit
    }
    /// <summary>
    /// Units for motion cards
    /// </summary>
    public enum MotionUnits
    {
        /// <summary>
        /// Microns
        /// </summary>
        Microns,
        /// <summary>
        /// Millimeters
        /// </summary>
        Milli,
        Micro = Microns,
        um = Microns,
        mm = Milli,
        MilliMeter = Milli,
        Millimetres = Milli,
        /// <summary>
        /// Units has the same value as Milli.
        /// </summary>
        Units = Milli
    }
    /// <summary>
    /// Seriell parity schemes.
    /// </summary>
    public enum Parity : byte
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
    public enum StopBits : byte
    {
        /// <summary>
        /// No member has value 1. One is 0 and Two is 2, so casting 1 gives an unnamed value.
        /// </summary>
        One = 00,
        Two = 02
    }
}
