/*
 * Hosts a goto control for a motion card. Connect2Card hands any IMotionCard to the control and
 * sets the title; other cards are ignored. Closing is cancelled and the window is hidden, so the
 * same instance can be shown again. A static window count hooks Core.Closing for the first window
 * and stops the shared stopwatch once the count falls to zero.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Threading;
using System.Windows;

namespace TelleBex
{
    public partial class WinGoto : Window
    {
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        private static int m_NumWin = 0;
        private bool _closed = false;

        public WinGoto()
        {
            this.InitializeComponent();
            Core.Log("Goto Window Opened");

            if (m_NumWin == 0)
                Core.Closing += CloseUseage;
            Interlocked.Increment(ref m_NumWin);
        }

        public void Connect2Card(Card TheCard)
        {
            if (TheCard is IMotionCard)
            {
                GotoControl.Connect2Card(TheCard);
                Title = WindowHelper.GetTitle("W_GO_TitleDesc", TheCard);
                Core.Log("Goto Window Connect2Card: " + TheCard.Description);
            }
        }

        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        /// <summary>
        /// The close is cancelled, so Window_Closed does not follow a user close and WindowClosed
        /// keeps returning false; the count still drops on each hide.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
            this.Hide();
            e.Cancel = true;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_StopWatch.IsRunning == false)
                m_StopWatch.Start();
        }

        public bool WindowClosed()
        {
            return _closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
        }

    }
}
