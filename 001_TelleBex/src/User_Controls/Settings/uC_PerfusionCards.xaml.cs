/*
 * Builds one tab per PerfusionCard in Core.Cards, each holding a uC_PerfusionCard bound to that
 * card. Callers can select a card's tab or reset all tabs to defaults. Apply runs each editor's
 * Apply on its own task, sets each tab header from the returned text, and blocks the caller on a
 * Barrier until all those tasks have ended.
 */
using Obvavia.LLII_Core;
using System;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_PerfusionCards.xaml
    /// </summary>
    public partial class uC_PerfusionCards : UserControl
    {
        public uC_PerfusionCards()
        {
            InitializeComponent();
            foreach (Card card in Core.Cards)
            {
                // An editor and tab are created for every card, but only perfusion cards get added
                // to the tab control.
                uC_PerfusionCard DispCard = new uC_PerfusionCard();
                TabItem TabI = new TabItem();
                if (card is PerfusionCard)
                {
                    DispCard.Connect2Card(card);
                    TabI.Content = DispCard;
                    // The header starts as the bare description; Apply later replaces it with one
                    // that includes the port.
                    TabI.Header = card.Description;
                    tabs.Items.Add(TabI);
                }
            }
        }
        /// <summary>
        /// Selects the tab whose editor holds this card; if no editor holds it, no tab changes.
        /// </summary>
        public void MoveToCard(Card card)
        {
            foreach (TabItem tab in tabs.Items)
            {
                if (tab.Content is uC_PerfusionCard)
                {
                    if (((uC_PerfusionCard)tab.Content).Card == card)
                    {
                        tab.IsSelected = true;
                    }
                }
            }
        }
        public void Apply()
        {
            System.Threading.Barrier wait = null;
            Dispatcher.Invoke(() =>
            {
                // The barrier has one participant per tab plus the caller. With 3 tabs it starts
                // at 4, and the caller's SignalAndWait returns once the three tasks have removed
                // themselves.
                wait = new System.Threading.Barrier(tabs.Items.Count + 1);
                foreach (TabItem obj in tabs.Items)
                {
                    if (obj.Content is uC_PerfusionCard)
                    {
                        uC_PerfusionCard temp = (uC_PerfusionCard)obj.Content;
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            // The participant is removed in finally, so a card whose Apply throws
                            // still lets the caller's wait end.
                            try
                            {
                                string header = temp.Apply();
                                // The task runs off the UI thread, so the header change is queued
                                // to the dispatcher.
                                Dispatcher.BeginInvoke(new Action(() => { obj.Header = header; }));
                            }
                            finally
                            {
                                wait.RemoveParticipant();
                            }
                        });
                    }
                }
            });
            if(wait != null)
                wait.SignalAndWait();
        }
        public void Defaults()
        {
            foreach (TabItem obj in tabs.Items)
            {
                if (obj.Content is uC_PerfusionCard)
                {
                    ((uC_PerfusionCard)obj.Content).Defaults();
                }
            }
        }

        /// <summary>
        /// The number of tabs, which is the number of perfusion cards found at construction.
        /// </summary>
        public int Count()
        {
            return tabs.Items.Count;
        }
    }
}
