using System;
using Obvavia.LLII_Core;

namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The card an event is about.
    /// </summary>
    public class CardChangedEventArgs : EventArgs
    {
        public CardChangedEventArgs(Card card)
        {
            Card = card;
        }

        public Card Card { get; private set; }
    }
}
