namespace Obvavia.LLII_Core
{
    /// <summary>
    /// The position of a motion card as other programs (NiView) read it: the raw X, Y, Z and A (hundredths of a micron),
    /// refreshed by every position poll of the card.
    /// </summary>
    public class PositionData
    {
        /// <summary>
        /// X, Y and Z in raw units.
        /// </summary>
        public Position Raw { get; internal set; }

        /// <summary>
        /// A in raw units.
        /// </summary>
        public double RawA { get; internal set; }
    }
}
