namespace Obvavia.LLII_Core
{
    /// <summary>
    /// Represents the presense of a heater card on the Lynx Lab II Controller
    /// </summary>
    public interface IHeaterCard
    {
        /// <summary>
        /// The target temperature [0 => off] of the heater card
        /// </summary>
        double TargetTemperature { get; set; }
        /// <summary>
        /// Heater card enabled.
        /// </summary>
        bool Enabled { get; set; }
    }
}
