/*
 * Hosts a limits graph for one Motion2Card, which is set through Connect2Card after construction.
 * Static fields shared by all instances count the open windows, so a usage stopwatch starts on
 * first load and stops when the last window closes or Core raises Closing.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System.Threading;
using System.Windows;

namespace TelleBex.Windows
{
    /// <summary>
    /// Interaction logic for WinLimits.xaml
    /// </summary>
    public partial class WinLimits : Window
    {
        private static Obvavia.LLII_Core.Util.PowerStopwatch m_StopWatch = new PowerStopwatch();
        private static int m_NumWin = 0;
        private bool _closed;


        /// <summary>
        /// Initialize the window and logging
        /// </summary>
        public WinLimits()
        {
            InitializeComponent();
            Core.Log("Limits Graph Window Opening");

            // Only the first instance subscribes, so CloseUseage is registered once.
            if (WinLimits.m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }
            Interlocked.Increment(ref WinLimits.m_NumWin);
        }

        /// <summary>
        /// Connects the graph to the card, sets the title, and logs the graph connecting to the card.
        /// </summary>
        public void Connect2Card(Card TheCard)
        {
            // Cards that are not a Motion2Card are ignored: the graph stays unconnected and the
            // title unchanged.
            if (TheCard is Motion2Card)
            {
                graph.Connect2Card(TheCard);
                this.Title = "Limits Graph - " + TheCard.Description;
                Core.Log("Limits Graph Window Connect2Card: " + TheCard.Description);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Another instance may already have started the shared stopwatch.
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
        }

        private static void CloseUseage()
        {
            m_StopWatch.Stop();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Interlocked.Decrement(ref WinLimits.m_NumWin);
            // When the count reaches zero, the subscription is removed and the stopwatch is
            // stopped directly.
            if (WinLimits.m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }

        /// <summary>
        /// Becomes true in Window_Closed, after Window_Closing has run.
        /// </summary>
        public bool WindowClosed()
        {
            return this._closed;
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            this._closed = true;
        }
    }
}
