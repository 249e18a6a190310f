/*
 * Builds one tab per heater card in Core.Cards, showing HeaterCard in a uC_HeaterCard and
 * Heater2Card in a uC_Heater2Card, and gives other cards no tab. MoveToCard selects a tab by card
 * reference. Apply runs every tab's Apply on its own task and blocks the caller on a Barrier until
 * all tasks end. Tab headers are updated later on the dispatcher. Defaults and DevMode forward to
 * the tab controls.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows.Controls;
using System.Threading;
using System.Threading.Tasks;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_HeaterCards.xaml
    /// </summary>
    public partial class uC_HeaterCards : UserControl
    {
        public uC_HeaterCards()
        {
            InitializeComponent();

            foreach(Card C in Core.Cards)
            {
                // Both controls are created for every card, but at most one ends up in a tab.
                uC_HeaterCard cs = new uC_HeaterCard();
                uC_Heater2Card cs2 = new uC_Heater2Card();

                TabItem t = new TabItem();

                if (C is HeaterCard)
                {
                    cs.Connect2Card(C);
                    t.Content = cs;
                    t.Header = C.Description;
                    tabs.Items.Add(t);
                }
                else if (C is Heater2Card)
                {
                    cs2.Connect2Card(C);
                    t.Content = cs2;
                    t.Header = C.Description;
                    tabs.Items.Add(t);
                }

            }
        }

        public void MoveToCard(Card card)
        {
            // Compares references, so a tab is selected only if it holds that exact card object.
            foreach(TabItem t in tabs.Items)
            {
                if (t.Content is uC_HeaterCard)
                {
                    if (((uC_HeaterCard)t.Content).Card == card)
                        t.IsSelected = true;
                }
                else if (t.Content is uC_Heater2Card)
                {
                    if (((uC_Heater2Card)t.Content).Card == card)
                        t.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The barrier counts every tab plus the caller. Each task removes itself when done and the
        /// caller signals once, so the phase ends after all removals. For example, with 2 tabs
        /// there are 3 participants: the caller signals 1 of 3, task A leaves (1 of 2), task B
        /// leaves (1 of 1), and the caller is released.
        /// </summary>
        public void Apply()
        {
            Barrier TheBarrier = null;
            Dispatcher.Invoke(() =>
            {
                //Additional one because we want to have the main thread participate in the barrier.
                TheBarrier = new Barrier(tabs.Items.Count + 1);

                foreach(TabItem t in tabs.Items)
                {
	                if(t.Content is uC_HeaterCard)
	                {
                        uC_HeaterCard temp = (uC_HeaterCard)(t.Content);

                        Task.Factory.StartNew(() =>
	                    {
                            try
                            {
                            // uC_HeaterCard.Apply reads its controls back through this same
                            // dispatcher.
                            string header = temp.Apply();

                            //Switch back to this thread after running this in the original task
                            Dispatcher.BeginInvoke(new Action(() =>
	                        {
		                        // BeginInvoke only queues this, so a header can change after Apply
		                        // has already returned.
		                        t.Header = header; 
	                        }));
	
                            }
                            finally
                            {
	                        // In finally, so an exception from Apply still releases the waiting
	                        // caller.
	                        TheBarrier.RemoveParticipant();
                            }
	
	                    });	
	                }
	                else if(t.Content is uC_Heater2Card)
	                {
                        uC_Heater2Card temp = (uC_Heater2Card)(t.Content);
                        
                        Task.Factory.StartNew(() =>
	                    {
                            try
                            {
                            string header = temp.Apply();
                            //Switch back to this thread after running this in the original task
                            Dispatcher.BeginInvoke(new Action(() =>
	                        {
		                        t.Header = header; 
	                        }));

                            }
                            finally
                            {
                            TheBarrier.RemoveParticipant();
                            }

	                    });
	                }
                    else
                    {
                        // Tabs of any other kind leave at once so the count stays balanced.
                        TheBarrier.RemoveParticipant();
	                }
                }
	
            });

            if(TheBarrier != null)
                TheBarrier.SignalAndWait();
        }
        
        public void Defaults()
        {
            foreach (TabItem t in tabs.Items)
            {
                if (t.Content is uC_HeaterCard)
                {
                    ((uC_HeaterCard)t.Content).Defaults();
                }
                else if (t.Content is uC_Heater2Card)
                {
                    ((uC_Heater2Card)t.Content).Defaults();
                }
            }
        }

        /// <summary>
        /// Equals the number of heater cards found when the control was built.
        /// </summary>
        public int Count()
        {
            return tabs.Items.Count;
        }

        /// <summary>
        /// Only uC_Heater2Card tabs are refreshed.
        /// </summary>
        public void DevMode()
        {
            foreach (TabItem t in tabs.Items)
            {
                if (t.Content is uC_Heater2Card)
                {
                    ((uC_Heater2Card)t.Content).RefreshDevMode();
                }
            }
        }
    }
}
