/*
 * Guides the user through calibrating a motion card's Z axis. The user enters a travel distance
 * and then chooses whether the sample or the objective moves. The window reads the card's raw Z
 * position before and after the user makes that move. It then passes both positions and the
 * distance in microns to CalibrateZ. The step field is the state machine that the sample,
 * objective and Next handlers advance, and Connect2Card must run before any step reads a position.
 * All instances share a static stopwatch and an open-window count.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.ComponentModel;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using TelleBex.Backend;

namespace TelleBex.Windows
{
    /// <summary>
    /// Interaction logic for WinZCalibrate.xaml
    /// </summary>
    public partial class WinZCalibrate : Window
    {
        /// <summary>
        /// Shared by every open calibration window; it starts on the first load and stops when the
        /// last window closes or when Core raises Closing.
        /// </summary>
        private static Obvavia.LLII_Core.Util.PowerStopwatch m_StopWatch = new Obvavia.LLII_Core.Util.PowerStopwatch();
        /// <summary>
        /// Count of open calibration windows; the first constructor subscribes to Core.Closing and
        /// the closing handler unsubscribes once the count falls to zero.
        /// </summary>
        private static int m_NumWin = 0;

        /// <summary>
        /// Raw Z readings taken before and after the user's move, plus the entered distance in
        /// display units; distance is set only once step -1 passes validation.
        /// </summary>
        private double start, end, distance;
        private IMotionCard DisplayCard;
        /// <summary>
        /// Wizard state: -1 entering distance, 0 choosing what moves, 1 sample moved, 2 and 3
        /// objective before and after, 4 finished so Next closes the window.
        /// </summary>
        private int step = -1;
        private bool _closed;

        public WinZCalibrate()
        {
            InitializeComponent();

            if (m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }

            Interlocked.Increment(ref m_NumWin);

            lblUnits.Content = Core.MotionUnits();

            //Need to initialize default distance using LL2 Settings.
            if (LL2Control.Settings.MotionUnits == Obvavia.LLII_Core.Util.MotionUnits.mm) { txtDistance.Text = "5"; }
        }

        public void Connect2Card(Card TheCard)
        {
            // Only an IMotionCard is kept; any other card leaves DisplayCard and the title
            // unchanged.
            if (TheCard is IMotionCard)
            {
                this.DisplayCard = (IMotionCard)TheCard;
                Title = WindowHelper.GetTitle( "W_ZC_TitleDesc", (Card)DisplayCard );
            }
        }

        #region Event Handlers

        private void btnSample_Click(object sender, RoutedEventArgs e)
        {
            // The sample path records the start position right away, so a single Next at step 1
            // both reads the end position and calibrates.
            step = 1;

            txtInfo.Text = string.Format((Application.Current.Resources["W_ZC_SampleS1"].ToString()), distance, Core.MotionUnits());
            btnNext.Content = Application.Current.Resources["W_ZC_OK"].ToString();

            stkStep1.Visibility = Visibility.Hidden;
            btnNext.Visibility = Visibility.Visible;

            start = DisplayCard.RawPosition.Z;
        }

        private void btnObjective_Click(object sender, RoutedEventArgs e)
        {
            // The objective path needs two Next presses: step 2 reads the start position and step
            // 3 reads the end position.
            step = 2;

            txtInfo.Text = Application.Current.Resources["W_ZC_ObjectiveS1"].ToString();
            btnNext.Content = Application.Current.Resources["W_ZC_Next"].ToString();

            stkStep1.Visibility = Visibility.Hidden;
            btnNext.Visibility = Visibility.Visible;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Traced paths: sample is -1, 0, then 1 on the button, 4 on Next, and Next again
            // closes; objective is -1, 0, then 2 on the button, 3 on Next, 4 on Next, and Next
            // again closes. At step 0 Next is hidden, so the choice comes from stkStep1.
            switch (step)
            {
                case -1: 
                    try
                    {
                        distance = Convert.ToDouble(txtDistance.Text);
                        // After conversion from display units the distance must reach 1000
                        // microns; a shorter entry keeps step at -1 and selects the text so the
                        // user can retype it.
                        if (Obvavia.LLII_Core.Util.UnitConvert.ToMicrons(distance) < 1000)
                        {
                            WindowControl.ErrorMessage(
                                string.Format(Application.Current.Resources["ErrorLessThan"].ToString(), Obvavia.LLII_Core.Util.UnitConvert.MicronsToUnits(1000)),
                                Application.Current.Resources["InvalidInput"].ToString()
                            );
                            txtDistance.SelectAll();
                            txtDistance.Focus();
                        }
                        else 
                        {
                            txtInfo.Text = Application.Current.Resources["W_ZC_WhatMoves"].ToString();
                            // Moving to step 0 hides the Next button and the distance box and
                            // shows the choice between sample and objective.
                            step = 0;
                            stkStep1.Visibility = Visibility.Visible;
                            btnNext.Visibility = Visibility.Hidden;

                            stkDistance.Visibility = Visibility.Hidden;
                        }
                    }
                    catch (FormatException) 
                    {
                        WindowControl.ErrorMessage(string.Format(Application.Current.Resources["ErrorBetween"].ToString(), "Number", "−2,147,483,648", "2,147,483,647"), Application.Current.Resources["InvalidInput"].ToString());
                    }
                    catch (OverflowException) 
                    {
                        // Step also stays at -1 here, so the distance must be entered again.
                        WindowControl.ErrorMessage(string.Format(Application.Current.Resources["ErrorLessThan"].ToString(), Obvavia.LLII_Core.Util.UnitConvert.MicronsToUnits(1000)), Application.Current.Resources["InvalidInput"].ToString());
                    }
                    break;
                case 0:
                    break;
                case 1:
                    // The end reading, the start taken when the sample button was clicked, and the
                    // distance in microns all go to CalibrateZ.
                    end = DisplayCard.RawPosition.Z;

                    DisplayCard.CalibrateZ(start, end, Obvavia.LLII_Core.Util.UnitConvert.ToMicrons(distance));

                    txtInfo.Text = Application.Current.Resources["W_ZC_Successful"].ToString();
                    step = 4;
                    break;
                case 2:
                    // On the objective path the start position is read only when Next is pressed
                    // at step 2, not when the objective button is clicked.
                    start = DisplayCard.RawPosition.Z;
                    txtInfo.Text = string.Format((Application.Current.Resources["W_ZC_S2"].ToString()), distance, Core.MotionUnits());
                    btnNext.Content = "OK";

                    step = 3;
                    break;
                case 3:
                    end = DisplayCard.RawPosition.Z;
                    DisplayCard.CalibrateZ(start, end, Obvavia.LLII_Core.Util.UnitConvert.ToMicrons(distance));
                    txtInfo.Text = Application.Current.Resources["W_ZC_Successful"].ToString();
                    step = 4;
                    break;
                case 4:
                    this.Close();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Filters each typed character; a period is refused by marking the input handled if the
        /// box's text already holds one.
        /// </summary>
        private void TextBoxDouble_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //Checks all of the basic Validation for TextBoxes with this code
        	ValidationFunctions.CheckIsNumeric( e );

        	//If we have a period, check if we already have periods and don't allow period if we do.
            if (ValidationFunctions.NumberOfPeriods((sender as TextBox).Text) != 0 && e.Text == ".") { e.Handled = true; }
        }

        /// <summary>
        /// Runs from Core.Closing or from the last window to close; it only stops the shared
        /// stopwatch.
        /// </summary>
        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Decrements the shared count; at zero or below, this window detaches from
            // Core.Closing and stops the stopwatch itself.
            Interlocked.Decrement(ref m_NumWin);

            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Because the stopwatch is shared, only the first window to load starts it; later
            // windows leave it running.
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
        }

        /// <summary>
        /// Reports whether the Closed event has fired for this instance.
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
