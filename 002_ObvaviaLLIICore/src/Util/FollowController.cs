using System;
using System.Collections.Generic;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// Makes the following cards follow the master card: each new value of the master
    /// (<see cref="IMotionCard.NewValues"/>) is handed to every following card with <see cref="IMotionCard.FollowManipulator"/>.
    /// A card follows once its <see cref="IMotionCard.LLFollowEnable"/> is set while there is a master.
    /// </summary>
    public static class FollowController
    {
        private static readonly object _Lock = new object();

        private static readonly List<IMotionCard> _Cards = new List<IMotionCard>();

        private static IMotionCard _FollowMaster;

        /// <summary>
        /// The card the others follow.
        /// </summary>
        public static IMotionCard FollowMaster
        {
            get
            {
                return _FollowMaster;
            }
            set
            {
                lock (_Lock)
                {
                    if (_FollowMaster != null)
                    {
                        _FollowMaster.NewValues -= Master_NewValues;
                        _FollowMaster.IsFollowMaster = false;
                    }
                    _FollowMaster = value;
                    if (_FollowMaster != null)
                    {
                        _Cards.Remove(_FollowMaster);
                        _FollowMaster.NewValues += Master_NewValues;
                        _FollowMaster.IsFollowMaster = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a card following the master.
        /// </summary>
        public static void AddCard(IMotionCard card)
        {
            lock (_Lock)
            {
                if (card != _FollowMaster && !_Cards.Contains(card))
                {
                    _Cards.Add(card);
                }
            }
        }

        /// <summary>
        /// Stops a card following the master.
        /// </summary>
        public static void RemoveCard(IMotionCard card)
        {
            lock (_Lock)
            {
                _Cards.Remove(card);
            }
        }

        /// <summary>
        /// Turns following on for every motion card but the master and the condensers.
        /// </summary>
        public static void EnableAll()
        {
            foreach (IMotionCard card in MotionCards())
            {
                if (card != _FollowMaster && card.Type != CardType_t.CONDENSER)
                {
                    card.LLFollowEnable = true;
                }
            }
        }

        /// <summary>
        /// Turns following off for every motion card.
        /// </summary>
        public static void DisableAll()
        {
            foreach (IMotionCard card in MotionCards())
            {
                if (card.LLFollowEnable)
                {
                    card.LLFollowEnable = false;
                }
            }
        }

        private static List<IMotionCard> MotionCards()
        {
            List<IMotionCard> cards = new List<IMotionCard>();
            if (Core.Cards != null)
            {
                foreach (Card card in Core.Cards)
                {
                    if (card is IMotionCard)
                    {
                        cards.Add(card as IMotionCard);
                    }
                }
            }
            return cards;
        }

        private static void Master_NewValues(object sender, EventArgs e)
        {
            IMotionCard master = sender as IMotionCard;
            IMotionCard[] cards;
            lock (_Lock)
            {
                if (master == null || master != _FollowMaster || _Cards.Count == 0)
                {
                    return;
                }
                cards = _Cards.ToArray();
            }

            Position follow = master.GetPositionToFollow();
            foreach (IMotionCard card in cards)
            {
                card.FollowManipulator(follow);
            }
        }
    }
}
