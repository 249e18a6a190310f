/*
 * Builds one tab per StAmp2Card found in Core.Cards, each holding a uC_StAmp2Card bound to that
 * card, and lets callers select the tab of a given card. Apply runs each editor's Apply on a
 * separate task, sets each tab header from the returned text, and holds the caller on a Barrier
 * until all tasks have ended.
 */
using TelleBex.Properties;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_StAmp2Cards.xaml
    /// </summary>
    public partial class uC_StAmp2Cards : UserControl
    {
        public uC_StAmp2Cards()
        {
            InitializeComponent();
            
            foreach (Card card in Core.Cards)
            {
                // An editor and tab are created for every card, but only StAmp2Cards are added.
                uC_StAmp2Card DispCard = new uC_StAmp2Card();
                TabItem TabI = new TabItem();

                if (card is StAmp2Card)
                {
                    DispCard.Connect2Card(card);
                    TabI.Content = DispCard;
                    TabI.Header = card.Description;
                    tabs.Items.Add(TabI);
                }
            }
        }

        /// <summary>
        /// Selects the tab whose editor holds this card; the selection is unchanged if none does.
        /// </summary>
        public void MoveToCard(Card card)
        {
            foreach (TabItem tab in tabs.Items)
            {
                if (tab.Content is uC_StAmp2Card)
                {
                    if (((uC_StAmp2Card)tab.Content).Card == card)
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
                // The barrier is sized as tabs plus one. With 2 tabs it starts at 3, and the
                // caller is released after both tasks have removed themselves.
                wait = new System.Threading.Barrier(tabs.Items.Count + 1);
                foreach (TabItem obj in tabs.Items)
                {
                    if (obj.Content is uC_StAmp2Card)
                    {
                        uC_StAmp2Card temp = (uC_StAmp2Card)obj.Content;
                        System.Threading.Tasks.Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                string header = temp.Apply();
                                // The header change is queued to the UI thread because the task
                                // runs off it.
                                Dispatcher.BeginInvoke(new Action(() => { obj.Header = header; }));
                            }
                            finally
                            {
                                // Removal sits in finally, so an Apply that throws still lets the
                                // caller's wait end.
                                if (wait != null)
                                    wait.RemoveParticipant();
                            }
                        });
                    }
                }
            });
            // The caller is the last participant, so this returns once every card task has
            // finished.
            if(wait != null)
                wait.SignalAndWait();
        }

        public int Count()
        {
            // The number of tabs, which is the number of StAmp2Cards found at construction.
            return tabs.Items.Count;
        }
    }
}
