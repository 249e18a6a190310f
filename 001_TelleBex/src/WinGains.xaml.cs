/*
 * Lets the user view and edit a heater card's bath and heater PID gains on six slider controls and
 * write them back to the card. Connect2Card stores the card and loads its gains into the sliders.
 * Apply copies the sliders back into the card; OK applies and then closes, while Cancel closes
 * without writing. A static count shared by every gains window hooks the stopwatch stop to
 * Core.Closing when the first window opens, and removes the hook and stops the stopwatch when the
 * count falls to zero.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Threading;
using System.Windows;

namespace TelleBex
{
    public partial class WinGains : Window
    {
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        /// <summary>
        /// Number of live gains windows. The constructor increments it and Window_Closing
        /// decrements it; reaching zero decides when Core.Closing is hooked or unhooked.
        /// </summary>
        private static int m_NumWin = 0;
        /// <summary>
        /// Stays null until Connect2Card receives a HeaterCard. While it is null, the title,
        /// SetValuesFromCard and Apply skip all card work.
        /// </summary>
        private HeaterCard DisplayCard = null;
        private bool _closed = false;

        # region Constructor

        public WinGains()
        {
            this.InitializeComponent();
            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            // Only the first window hooks Core.Closing, so the stop is subscribed once however
            // many windows are open.
            if (m_NumWin == 0)
                Core.Closing += CloseUseage;
            Interlocked.Increment(ref m_NumWin);

            Core.Log("Gains Window Opened");

            bathProp.ShowHideEnd(false);
            bathDif.ShowHideEnd(false);
            bathInt.ShowHideEnd(false);
            heaterProp.ShowHideEnd(false);
            heaterDif.ShowHideEnd(false);
            heaterInt.ShowHideEnd(false);

            SetText();
        }
        private void SetText()
        {
            // BeginInvoke queues the update on this window's dispatcher. LanguageChangedEvent may
            // be raised from any thread, and the captions still change on the UI thread, after
            // this method returns.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The title needs the card, so when the constructor runs, before Connect2Card,
                // only the slider captions are set.
                if (DisplayCard != null)
                {
                    this.Title = WindowHelper.GetTitle("W_GA_TitleDesc", DisplayCard);
                }
                bathProp.SetUse(System.Windows.Application.Current.Resources["W_GA_Proportional"].ToString());
                bathDif.SetUse(System.Windows.Application.Current.Resources["W_GA_Differential"].ToString());
                bathInt.SetUse(System.Windows.Application.Current.Resources["W_GA_Integral"].ToString());
                heaterProp.SetUse(System.Windows.Application.Current.Resources["W_GA_Proportional"].ToString());
                heaterDif.SetUse(System.Windows.Application.Current.Resources["W_GA_Differential"].ToString());
                heaterInt.SetUse(System.Windows.Application.Current.Resources["W_GA_Integral"].ToString());
            }));
        }
        private void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            SetText();
        }

        public void Connect2Card(Card TheCard)
        {
            // Cleared first, so passing null or a non-heater card leaves the window unbound and
            // later Apply calls write nothing.
            DisplayCard = null;
            if (TheCard != null && TheCard is HeaterCard)
            {
                Title = WindowHelper.GetTitle("W_GA_TitleDesc", TheCard);
                Core.Log("Gains Window Connect2Card: " + TheCard.Description);

                DisplayCard = (HeaterCard)TheCard;
                SetValuesFromCard();
            }
        }

        private void SetValuesFromCard()
        {
            if (DisplayCard != null)
            {
                // Each slider gets the card's current gain together with the fixed values 0 and
                // 200.
                bathProp.SetSlider(0, DisplayCard.BathGain.Proportional, 200);
                bathDif.SetSlider(0, DisplayCard.BathGain.Differential, 200);
                bathInt.SetSlider(0, DisplayCard.BathGain.Integral, 200);
                heaterProp.SetSlider(0, DisplayCard.HeaterGain.Proportional, 200);
                heaterDif.SetSlider(0, DisplayCard.HeaterGain.Differential, 200);
                heaterInt.SetSlider(0, DisplayCard.HeaterGain.Integral, 200);
            }
        }

        #endregion

        #region Apply Buttons / Save Events

        private void Apply()
        {
            if (DisplayCard != null)
            {
                Core.Log("Gains Window Applying");
                // One PID_t is filled from the bath sliders and assigned, then refilled from the
                // heater sliders and assigned. BathGain must therefore be set before the refill.
                PID_t Temp = new PID_t();
                // Convert.ToInt16 throws if a slider value cannot be held in an Int16.
                Temp.Proportional = Convert.ToInt16(bathProp.GetValue());
                Temp.Differential = Convert.ToInt16(bathDif.GetValue());
                Temp.Integral = Convert.ToInt16(bathInt.GetValue());
                DisplayCard.BathGain = Temp;
                Temp.Proportional = Convert.ToInt16(heaterProp.GetValue());
                Temp.Differential = Convert.ToInt16(heaterDif.GetValue());
                Temp.Integral = Convert.ToInt16(heaterInt.GetValue());
                DisplayCard.HeaterGain = Temp;
            }
        }
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Gains Window Apply Clicked");
            Apply();
        }
        /// <summary>
        /// Writes the slider values to the card before closing, whereas Cancel leaves the card's
        /// gains as they were.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Gains Window OK Clicked");
            Apply();
            this.Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Gains Window Cancel Clicked");
            this.Close();
        }
        #endregion

        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When this brings the count to zero, the Core.Closing hook is removed and the
            // stopwatch is stopped directly.
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_StopWatch.IsRunning == false)
                m_StopWatch.Start();
        }

        /// <summary>
        /// True only after Window_Closed has run, meaning the window has really closed and cannot
        /// be shown again.
        /// </summary>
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
