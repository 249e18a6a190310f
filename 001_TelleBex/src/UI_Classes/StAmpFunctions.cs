using Obvavia.LLII_Core;

using System;


namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The menu actions of a StAmp II card.
    /// </summary>
    public class StAmpFunctions : MenuFunctions
    {
        StAmp2Card DisplayCard;

        public StAmpFunctions(StAmp2Card TheCard)
        {
            if (TheCard == null)
            {
                throw new ArgumentNullException("StAmp2Card cannot be null");
            }
            DisplayCard = TheCard;
        }

        public StAmp2Card Card()
        {
            return DisplayCard;
        }

        public override Card GetCard()
        {
            return DisplayCard;
        }

        /// <summary>
        /// Switches the amplifier to a station: 0 to 3, or 4 for the empty station.
        /// </summary>
        public void Station(int station)
        {
            DisplayCard.Station = (ushort)station;
        }
    }
}
