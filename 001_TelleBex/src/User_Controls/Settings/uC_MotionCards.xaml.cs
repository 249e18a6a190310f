/*
 * Builds a settings tab for each motion card in Core.Cards and applies, resets or refreshes all of
 * them together. Condenser and SauronTurret cards are skipped unless their Core "Only" flag is
 * set. When a page raises SeparateCondenser, that card gets its own tab unless a tab already holds
 * it. Tabs are matched to cards through CardOf. Apply runs every page's Apply on its own task,
 * posts each returned header back to the UI thread, and blocks on a Barrier until all tasks end.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_MotionCards.xaml
    /// </summary>
    public partial class uC_MotionCards : UserControl
    {
        public uC_MotionCards()
        {
            InitializeComponent();

            foreach (Card C in Core.Cards)
            {
                //A condenser or filter turret is set with the stage that carries it, until it is separated
                if ((C.Type == (ushort)SubType_t.Condenser && !Core.CondenserOnly) ||
                    (C.Type == (ushort)SubType_t.SauronTurret && !Core.SauronTurretOnly))
                    continue;

                AddCard(C);
            }
        }

        /// <summary>
        /// Only MotionCard and Motion2Card get a tab. For any other card the TabItem is built but
        /// never added. Each page's SeparateCondenser is wired back to this control.
        /// </summary>
        private void AddCard(Card C)
        {
            TabItem t = new TabItem();

            if (C is MotionCard)
            {
                uC_MotionCard cs = new uC_MotionCard();
                cs.Connect2Card(C);
                cs.SeparateCondenser += SeparateCondenser;
                t.Content = cs;
                t.Header = C.Description;
                tabs.Items.Add(t);
            }
            else if (C is Motion2Card)
            {
                uC_Motion2Card cs2 = new uC_Motion2Card();
                cs2.Connect2Card(C);
                cs2.SeparateCondenser += SeparateCondenser;
                t.Content = cs2;
                t.Header = C.Description;
                tabs.Items.Add(t);
            }
        }

        /// <summary>
        /// A condenser or filter turret separated from its stage gets its own page
        /// </summary>
        private void SeparateCondenser(object sender, UI_Classes.CardChangedEventArgs e)
        {
            if (e.Card == null)
                return;

            // The tab check and AddCard are queued on the dispatcher together. Because of this, a
            // card separated twice finds its first tab and is not added again.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (TabItem t in tabs.Items)
                {
                    if (CardOf(t) == e.Card)
                        return;
                }
                AddCard(e.Card);
            }));
        }

        /// <summary>
        /// Returns null for a tab holding any other content, so such a tab never matches a real
        /// card.
        /// </summary>
        private Card CardOf(TabItem t)
        {
            if (t.Content is uC_MotionCard)
                return ((uC_MotionCard)t.Content).Card;
            if (t.Content is uC_Motion2Card)
                return ((uC_Motion2Card)t.Content).Card;
            return null;
        }

        /// <summary>
        /// Selects the tab holding the card. If the card has no tab, the selection is left
        /// unchanged.
        /// </summary>
        public void MoveToCard(Card card)
        {
            foreach (TabItem t in tabs.Items)
            {
                if (CardOf(t) == card)
                    t.IsSelected = true;
            }
        }

        /// <summary>
        /// Blocks the caller until every page's Apply has returned. With 3 tabs the barrier starts
        /// at 4 participants. Each task removes itself when done, which leaves only the caller,
        /// whose SignalAndWait then completes.
        /// </summary>
        public void Apply()
        {
            Barrier TheBarrier = null;
            // The tab list is read on the UI thread. If Apply itself runs on that thread, the
            // queued header updates run only after it returns.
            Dispatcher.Invoke(() =>
            {
                //Additional one because we want to have the main thread participate in the barrier.
                TheBarrier = new Barrier(tabs.Items.Count + 1);

                foreach (TabItem t in tabs.Items)
                {
                    Func<string> apply = null;
                    if (t.Content is uC_MotionCard)
                        apply = ((uC_MotionCard)t.Content).Apply;
                    else if (t.Content is uC_Motion2Card)
                        apply = ((uC_Motion2Card)t.Content).Apply;

                    if (apply == null)
                    {
                        // A tab with no Apply would never leave the barrier, so it is removed from
                        // the barrier here instead.
                        TheBarrier.RemoveParticipant();
                        continue;
                    }

                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            string header = apply();

                            //Switch back to this thread after running this in the original task
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                t.Header = header;
                            }));
                        }
                        finally
                        {
                            // This is in a finally block so that a throwing Apply still releases
                            // the waiting caller.
                            TheBarrier.RemoveParticipant();
                        }
                    });
                }
            });

            if (TheBarrier != null)
                TheBarrier.SignalAndWait();
        }

        public void Defaults()
        {
            foreach (TabItem t in tabs.Items)
            {
                if (t.Content is uC_MotionCard)
                {
                    ((uC_MotionCard)t.Content).Defaults();
                }
                else if (t.Content is uC_Motion2Card)
                {
                    ((uC_Motion2Card)t.Content).Defaults();
                }
            }
        }

        /// <summary>
        /// This count includes tabs added later for separated cards.
        /// </summary>
        public int Count()
        {
            return tabs.Items.Count;
        }

        public void DevMode()
        {
            foreach (TabItem t in tabs.Items)
            {
                if (t.Content is uC_MotionCard)
                {
                    ((uC_MotionCard)t.Content).RefreshDevMode();
                }
                else if (t.Content is uC_Motion2Card)
                {
                    ((uC_Motion2Card)t.Content).RefreshDevMode();
                }
            }
        }
    }
}
