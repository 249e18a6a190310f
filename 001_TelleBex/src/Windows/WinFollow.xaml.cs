/*
 * Shows one FollowDevice control for each motion card and offers actions over all cards: enabling
 * or disabling follow, zeroing, calibrating and choosing follow axes. It also toggles settings
 * that are written straight to LL2Control.Settings. A static stopwatch and open-window count are
 * shared by every instance. The first window hooks Core.Closing, loading starts the stopwatch if
 * it is idle, and the stopwatch stops when the core closes or the count falls to zero.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading; // Interlocked
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.Windows
{
    using User_Controls.Misc;
    using LL2Control = TelleBex.Backend.LL2Control;
    using UI_Classes;
    using MaterialDesignThemes.Wpf;

    /// <summary>
    /// Interaction logic for WinFollow.xaml
    /// </summary>
    public partial class WinFollow : Window
    {
        /// <summary>
        /// Static, so every open follow window adds to one running usage time. It is cast to
        /// Stopwatch for IsRunning, Start and Stop.
        /// </summary>
        private static PowerStopwatch m_StopWatch = new PowerStopwatch(); // shared by all such windows
        /// <summary>
        /// The number of open follow windows. It is incremented in the constructor and decremented
        /// in Window_Closing.
        /// </summary>
        private static int m_NumWin = 0;
        private bool _closed;
        /// <summary>
        /// While true, OnButtonPressed raises nothing.
        /// </summary>
        private bool _InternalChange;

        public WinFollow()
        {
            this.InitializeComponent();
            Core.Log("Opening Follow Window");

            this.SetUpCards();

            // The count is checked before it is incremented, so only the window that finds zero
            // subscribes CloseUseage to Core.Closing.
            if (m_NumWin == 0)
            {
                Core.Closing += this.CloseUseage;
            }
            Interlocked.Increment(ref m_NumWin);

            // Toggle states start from the saved settings that the Checked and Unchecked handlers
            // below write back.
            btnSave.IsChecked = LL2Control.Settings.FollowSave;
            btnAuto.IsChecked = LL2Control.Settings.AutoZeroFollow;
        }

        private void SetUpCards()
        {
            // Clearing first means a repeated call rebuilds the list instead of adding duplicate
            // controls.
            this.dckCards.Children.Clear();
            foreach (var card in Core.Cards)
            {
                // Skips every card that is not an IMotionCard and every card whose Type is 112.
                if (!(card is IMotionCard) || (card.Type == 112))
                {
                    continue;
                }
                FollowDevice temp = new FollowDevice(card as IMotionCard);
                temp.VerticalAlignment = VerticalAlignment.Top;
                DockPanel.SetDock(temp, Dock.Top);
                this.dckCards.Children.Add(temp);
            }
        }

        private void Calibrate()
        {
            // Every motion card has LLFollowEnable set to false before the calibration window
            // opens.
            foreach (var card in Core.Cards)
            {
                if (card is IMotionCard) {
                    (card as IMotionCard).LLFollowEnable = false;
                }
            }
            TelleBex.Windows.WinFollowCalibrate win = new WinFollowCalibrate();
            win.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!LL2Control.Settings.FollowMessageDontShow)
            {
                // The info dialog opens unless the user earlier closed it with the don't-show box
                // ticked.
                FollowDialog.IsOpen = true;
            }
            // Starts the stopwatch only if it is idle, so a second window does not restart or
            // reset the shared timing.
            if (!((Stopwatch)m_StopWatch).IsRunning)
            {
                ((Stopwatch)m_StopWatch).Start();
            }
        }

        private void CloseUseage()
        {
            ((Stopwatch)m_StopWatch).Stop();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Core.Log("Closing Follow Window");
            // The count is decremented before the test, so when the last window closes it reaches
            // 0, the Closing hook is removed, and the stopwatch stops.
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }

        private void btnCal_Click(object sender, RoutedEventArgs e)
        {
            Calibrate();
        }

        /// <summary>
        /// Returns true only after the Closed event has fired for this window.
        /// </summary>
        public bool WindowClosed()
        {
            return this._closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this._closed = true;
        }

        private void btnEnableAll_Click(object sender, RoutedEventArgs e)
        {
            FollowController.EnableAll();
        }

        private void btnDisableAll_Click(object sender, RoutedEventArgs e)
        {
            FollowController.DisableAll();
        }

        /// <summary>
        /// Raised from rb_Checked whenever an axis radio button is checked, unless _InternalChange
        /// is set.
        /// </summary>
        public event EventHandler<EventArgs> ButtonPressed;

        private void OnButtonPressed()
        {
            if (_InternalChange)
            {
                return;
            }
            if (ButtonPressed != null)
            {
                ButtonPressed(this, new EventArgs());
            }
        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            // Subscribers are notified before the follow mode changes. The mode is then taken from
            // the first checked button, in the order XYZ, XY, Z. If none is checked, the mode
            // stays as it was.
            this.OnButtonPressed();
            if (rbXYZ.IsChecked.GetValueOrDefault())
            {
                Card.MotionCardFollowMode = FollowMode.XYZ;
            }
            else if (rbXY.IsChecked.GetValueOrDefault())
            {
                Card.MotionCardFollowMode = FollowMode.XY;
            }
            else if (rbZ.IsChecked.GetValueOrDefault())
            {
                Card.MotionCardFollowMode = FollowMode.Z;
            }
        }


        private void btnZero_Click(object sender, RoutedEventArgs e)
        {
            // Follow is disabled on all cards before each motion card is zeroed.
            FollowController.DisableAll();
            foreach (var card in Core.Cards)
            {
                if (card is IMotionCard)
                {
                    (card as IMotionCard).ZeroFollow();
                }
            }
        }

        private void chkAuto_Checked(object sender, RoutedEventArgs e)
        {
            // The flag goes both to the saved settings and to Core. The manual zero button is
            // hidden and its column is set to 0 star so it takes no width.
            LL2Control.Settings.AutoZeroFollow = true;
            Core.AutoZeroFollow = true;
            this.btnZero.Visibility = Visibility.Collapsed;
            this.rowZero.Width = new GridLength(0, GridUnitType.Star);
        }

        private void chkAuto_Unchecked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.AutoZeroFollow = false;
            Core.AutoZeroFollow = false;
            this.btnZero.Visibility = Visibility.Visible;
            // Restores the zero button and its column to 1 star.
            this.rowZero.Width = new GridLength(1, GridUnitType.Star);
        }

        private void chkSave_Checked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.FollowSave = true;
        }

        private void chkSave_Unchecked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.FollowSave = false;
        }

        private void FollowDialog_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            // The setting is only ever set to true here; closing with the box unticked leaves an
            // earlier choice in place.
            if (this.ChkDontShow.IsChecked.GetValueOrDefault())
            {
                LL2Control.Settings.FollowMessageDontShow = true;
            }
        }
    }
}
