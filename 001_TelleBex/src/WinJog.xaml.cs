/*
 * Hosts a step-control panel for a motion card and keeps the window as wide as the panel requests
 * through its WidthChanged event. Closing is cancelled: the window hides and the panel's Save is
 * called, so one instance is reused. A static count of these windows hooks Core.Closing for the
 * first one and stops the shared stopwatch when the count reaches zero.
 */
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace TelleBex
{
    public partial class WinJog : Window
    {
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        private static int m_NumWin = 0;
        private bool _closed = false;

        public WinJog()
        {
            this.InitializeComponent();
            Core.Log("Opening Step Control Window");
            if (m_NumWin == 0)
                Core.Closing += CloseUseage;
            Interlocked.Increment(ref m_NumWin);

            jogMain.WidthChanged += WidthChanged;
        }

        public void Connect2Card(Card TheCard)
        {
            if (TheCard is IMotionCard)
            {
                jogMain.Connect2Card(TheCard);
                Title = WindowHelper.GetTitle("W_JG_TitleDesc", TheCard);
                Core.Log("Step Control Window Connect2Card: " + TheCard.Description);
            }
        }
        /// <summary>
        /// Copies the panel's requested width, so the window resizes together with the jog control.
        /// </summary>
        public void WidthChanged(object sender, WidthChangedEventArgs e)
        {
            this.Width = e.Width;
        }

        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
            // Save runs on every close attempt. Because the close is cancelled, Window_Closed is
            // not reached and WindowClosed stays false.
            this.Hide();
            jogMain.Save();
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
