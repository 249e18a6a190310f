/*
 * Hosts the settings tabs for general, display, motion, heater, stim/amp and perfusion, each
 * backed by a panel control with its own Apply and, for some, Defaults. At construction, tabs
 * whose panel reports no items are hidden, and MoveToCard later jumps to the tab that matches a
 * card's type. Apply runs every panel's Apply and then Settings.Save on a worker task while a
 * loading overlay is shown, and it blocks its caller until that work ends. A 500 ms timer keeps
 * calling DevMode on the motion and heater panels. A static window count and stopwatch are shared
 * by all instances, as in WinMOC.
 */
namespace TelleBex
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using static TelleBex.Backend.LL2Control;
    using TelleBex.UI_Classes;
    using TelleBex.User_Controls.Settings;
    using Obvavia.LLII_Core;
    using Obvavia.LLII_Core.Util;

    /// <summary>
    /// Interaction logic for WinSettings.xaml
    /// </summary>
    public partial class WinSettings
    {
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        private static int m_NumWin = 0;

        private DispatcherTimer Timer = new DispatcherTimer();

        public WinSettings()
        {
            InitializeComponent();
            // A panel whose Count is zero or less has nothing to show, so its tab is collapsed.
            // The tab still keeps its index in tabControl1.
            if (pnlMotion.Count() <= 0)
                tbMotion.Visibility = System.Windows.Visibility.Collapsed;
            if (pnlHeater.Count() <= 0)
                tbHeater.Visibility = System.Windows.Visibility.Collapsed;
            if (pnlStAmp.Count() <= 0)
                tbStAmp.Visibility = System.Windows.Visibility.Collapsed;
            if (pnlPerf.Count() <= 0)
                tbPerf.Visibility = System.Windows.Visibility.Collapsed;
            Core.Log("Opening Settings Window");
            if (m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }
            Interlocked.Increment(ref m_NumWin);
            // The timer starts here rather than on load, so Tick handling begins as soon as the
            // window object exists.
            SetUpTimer();
        }
        public void MoveToCard(Card card)
        {
            // Card types are tested in order. A Motion2Card goes to the motion tab and a
            // Heater2Card to the heater tab, and a card of any unlisted type changes nothing.
            if (card is MotionCard || card is Motion2Card)
            {
                tbMotion.IsSelected = true;
                pnlMotion.MoveToCard(card);
            }
            else if (card is HeaterCard || card is Heater2Card)
            {
                tbHeater.IsSelected = true;
                pnlHeater.MoveToCard(card);
            }
            else if (card is StAmp2Card)
            {
                tbStAmp.IsSelected = true;
                pnlStAmp.MoveToCard(card);
            }
            else if (card is PerfusionCard)
            {
                tbPerf.IsSelected = true;
                pnlPerf.MoveToCard(card);
            }
        }
        private void SetUpTimer()
        {
            // DispatcherTimer raises Tick on the dispatcher of the thread that created it, here
            // the UI thread, so Timer_Tick can touch the panels directly.
            this.Timer.Interval = TimeSpan.FromMilliseconds(500f);
            this.Timer.Tick += this.Timer_Tick;
            this.Timer.Start();
        }

        private void Loading(bool loading)
        {
            // BeginInvoke queues the change on the UI thread and returns at once, so Apply can
            // call this from a worker thread without waiting on the dispatcher.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                if (loading)
                {
                    this.recLoad.Visibility = Visibility.Visible;
                    this.viewLoad.Visibility = Visibility.Visible;
                }
                else
                {
                    this.recLoad.Visibility = Visibility.Collapsed;
                    this.viewLoad.Visibility = Visibility.Collapsed;
                }
            }));
        }

        private void Apply()
        {
            Core.Log("Settings Window Applying");
            Loading(true);
            // The barrier has two participants, this thread and the task. SignalAndWait blocks
            // until the task removes itself after saving and a one second pause. Loading(false)
            // therefore runs only after all panels have applied and Settings.Save has returned.
            Barrier b = new Barrier(2);

            Task.Factory.StartNew(
                () =>
                    {
                        // Panels apply in a fixed order, and the settings are saved once at the
                        // end rather than per panel.
                        this.pnlGeneral.Apply();
                        this.pnlDisplay.Apply();
                        this.pnlMotion.Apply();
                        this.pnlHeater.Apply();
                        this.pnlStAmp.Apply();
                        this.pnlPerf.Apply();
                        
                        Settings.Save();
                        // Keeps the loading overlay up for at least one more second after the
                        // save.
                        Thread.Sleep(1000);
                        b.RemoveParticipant();
                    });
            b.SignalAndWait();
            Loading(false);
        }
        /// <summary>
        /// Acts on the selected tab by checking what its ScrollViewer holds. Only the motion,
        /// heater and perfusion panels have defaults. Any other tab, no selection, or a tab without
        /// a ScrollViewer does nothing.
        /// </summary>
        private void Defaults()
        {
            Core.Log("Settings Window Defaulting");
            TabItem selectedItem = this.tabControl1.SelectedItem as TabItem;
            if (selectedItem == null)
            {
                return; 
            }
            ScrollViewer scrollViewer = selectedItem.Content as ScrollViewer;
           
            if (scrollViewer != null && scrollViewer.Content is uC_MotionCards)
            {
               pnlMotion.Defaults();
                return;
            }

            if (scrollViewer != null && scrollViewer.Content is uC_HeaterCards)
            {
                this.pnlHeater.Defaults();
                return;
            }

            if (scrollViewer != null && scrollViewer.Content is uC_PerfusionCards)
            {
                this.pnlPerf.Defaults();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Settings Window Defaults Clicked");
        }
        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Settings Window Defaults Clicked");   
            Defaults();
        }
        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Settings Window OK Clicked");
            // Apply blocks until saving ends, so it runs on a task. Close is then sent back with
            // Dispatcher.Invoke, because a WPF window can only be closed from its own thread.
            Task.Factory.StartNew(
               () =>
               {
                   this.Apply();
                   this.Dispatcher.Invoke(new System.Action(() => this.Close()));
               });
        }
        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Settings Window Apply Clicked");
            // Run on a task so the blocking wait inside Apply happens off the UI thread.
            Task.Factory.StartNew(this.Apply);
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Settings Window Cancel Clicked");
            this.Close();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Called every 500 ms while the window is open, even when the motion or heater tab is
            // hidden or not selected.
            this.pnlMotion.DevMode();
            this.pnlHeater.DevMode();
        }
        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The last Settings window to close detaches from Core.Closing and stops the shared
            // stopwatch.
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!m_StopWatch.IsRunning)
                m_StopWatch.Start();
        }

        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns while btnDefaults is not yet assigned, which can happen when
            // SelectionChanged fires during InitializeComponent.
            if (btnDefaults == null) 
                return;

            // Indices 2 to 4 are the motion, heater and perfusion tabs according to the F1 map
            // below, the three that Defaults handles. Collapsed tabs still count toward the index.
            if (tabControl1.SelectedIndex == 2 || tabControl1.SelectedIndex == 3 || tabControl1.SelectedIndex == 4)
            {
                btnDefaults.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnDefaults.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F1 opens a help topic for the selected tab. General, display and stim/amp share one
            // topic, and any index past 5 opens nothing.
            if (e.Key == System.Windows.Input.Key.F1)
            {
                if (tabControl1.SelectedIndex == 0)//General
                {
                    HelpProvider.ShowHelpTopic("InstallingLinLab2");
                }
                else if (tabControl1.SelectedIndex == 1)//Display
                {
                    HelpProvider.ShowHelpTopic("InstallingLinLab2");
                }
                else if (tabControl1.SelectedIndex == 2)//Motion
                {
                    HelpProvider.ShowHelpTopic("Settings");
                }
                else if (tabControl1.SelectedIndex == 3)//Heater
                {
                    HelpProvider.ShowHelpTopic("Settings1");
                }
                else if (tabControl1.SelectedIndex == 4)//Perfusion
                {
                    HelpProvider.ShowHelpTopic("Settings2");
                }
                else if (tabControl1.SelectedIndex == 5)//Stim and Amp
                {
                    HelpProvider.ShowHelpTopic("InstallingLinLab2");
                }

            }
        }

        #region Window State
        /// <summary>
        /// Set by the Closed event, so owners can check whether this instance is gone before
        /// reusing it.
        /// </summary>
        bool _closed = false;
        public bool WindowClosed()
        {
            return _closed;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
        }
        #endregion

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }
    }
}
