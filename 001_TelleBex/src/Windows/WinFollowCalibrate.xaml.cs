/*
 * Guides the user through a five-step follow calibration wizard, with one Next click per step.
 * btnNext_Click first does the work of the step being left: it sets offsets, captures follow
 * points on each eligible motion card, or zeroes the cards. It then increments _step and calls
 * StepVisibility to redraw the prompt for the new step. While steps 2 and 3 are shown, a 20 ms
 * DispatcherTimer compares the follow card's live X or Y position with the _start position
 * captured on the previous click. Static fields, shared by every instance of the window, count the
 * open windows so that the usage stopwatch starts on load and stops when the last window closes or
 * Core raises Closing.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelleBex.Windows
{
    /// <summary>
    /// Interaction logic for WinFollowCalibrate.xaml
    /// </summary>
    public partial class WinFollowCalibrate : Window
    {
        /// <summary>
        /// Shared by all instances of this window; the first Loaded starts it and CloseUseage stops
        /// it.
        /// </summary>
        private static Obvavia.LLII_Core.Util.PowerStopwatch m_StopWatch = new PowerStopwatch();
        /// <summary>
        /// Count of open instances; the first constructor subscribes CloseUseage to Core.Closing
        /// and the last Window_Closing removes it.
        /// </summary>
        private static int m_NumWin = 0;


        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so Timer_Tick can update labels directly; it
        /// runs only between the Next clicks of steps 1 and 3.
        /// </summary>
        private DispatcherTimer Timer = new DispatcherTimer();
        /// <summary>
        /// Current wizard step, 1 to 5; after the last Next click it becomes 6, which
        /// StepVisibility does not handle, so the UI is left as it was.
        /// </summary>
        private byte _step = 1;
        /// <summary>
        /// Follow card position taken at the start of a move, used as the reference for the DRO
        /// delta.
        /// </summary>
        private Position _start;
        private string _units;
        private MotionUnits _munits;
        private bool _closed;

        /// <summary>
        /// Initialize the window.
        /// </summary>
        public WinFollowCalibrate()
        {
            InitializeComponent();
            Core.Log("Gains FollowCalibrate Opened");
            Timer.Interval = TimeSpan.FromMilliseconds(20);
            Timer.Tick += Timer_Tick;
            Timer.Stop();
            _units = Core.MotionUnits();
            _munits = Backend.LL2Control.Settings.MotionUnits;
            if (Core.GetFollowCard() == null)
            {
                MessageBox.Show(Application.Current.Resources["W_FC_NoStageMessage"].ToString(), Application.Current.Resources["W_FC_NoStageTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Hand);
                // BeginInvoke queues the close to run after the constructor returns, so the rest
                // of the constructor still runs and this window is still counted in m_NumWin.
                Dispatcher.BeginInvoke(new Action(this.Close));
            }
            lblUnits.Content = _units;

            // Only the first open instance hooks Core.Closing, so the static handler is registered
            // once however many windows are open.
            if (WinFollowCalibrate.m_NumWin == 0)
            {
                Obvavia.LLII_Core.Core.Closing += CloseUseage;
            }
            Interlocked.Increment(ref WinFollowCalibrate.m_NumWin);
        }

        /// <summary>
        /// find the change in position and update the DRO.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Step 2 tracks X travel since the step 1 click; step 3 tracks Y travel since the step
            // 2 click.
            if (_step == 2)
            {
                double delta = Math.Abs(Core.GetFollowCard().Position.X - _start.X);
                // Green once the move exceeds 2000, the same raw value passed to
                // PrintMicronsToUnits. For example, start X 1000 and current X 3500 give a delta
                // of 2500, so the border turns green, while current X 1800 gives 800 and it stays
                // red.
                if (delta > 2000.0)
                {
                    brdDRO.Background = new SolidColorBrush(Colors.LimeGreen);
                }
                else
                {
                    brdDRO.Background = new SolidColorBrush(Colors.Red);
                }
                lblPos.Content = UnitConvert.PrintMicronsToUnits(delta);
            }
            else if (_step == 3)
            {
                // Same test on the Y axis; because the value is absolute, a move in either
                // direction counts.
                double delta = Math.Abs(Core.GetFollowCard().Position.Y - _start.Y);
                if (delta > 2000.0)
                {
                    brdDRO.Background = new SolidColorBrush(Colors.LimeGreen);
                }
                else
                {
                    brdDRO.Background = new SolidColorBrush(Colors.Red);
                }
                lblPos.Content = UnitConvert.PrintMicronsToUnits(delta);
            }
        }

        /// <summary>
        /// Change the UI to match the step
        /// </summary>
        private void StepVisibility()
        {
            // Only the controls for the current step are shown: the DRO panel appears only in
            // steps 2 and 3, and the Skip button only in step 4.
            if (_step == 1)
            {
                txtInfo.Text = Application.Current.Resources["W_FC_Step1"].ToString();
                stkDRO.Visibility = Visibility.Hidden;
                btnSkip.Visibility = Visibility.Hidden;
                txtDoNot.Visibility = Visibility.Visible;
            }
            else if (_step == 2)
            {
                // The format text takes the distance string as argument 0 and the unit label as
                // argument 1.
                txtInfo.Text = string.Format(Application.Current.Resources["W_FC_Step2"].ToString(), Distance(), _units);
                stkDRO.Visibility = Visibility.Visible;
                btnSkip.Visibility = Visibility.Hidden;
                txtDoNot.Visibility = Visibility.Visible;
            }
            else if (_step == 3)
            {
                txtInfo.Text = string.Format(Application.Current.Resources["W_FC_Step3"].ToString(), Distance(), _units);
                // Step 2 leaves the delta caption as it is; step 3 switches it to the Y text, and
                // nothing switches it back.
                lblDelta.Content = Application.Current.Resources["W_FC_DeltY"].ToString();
                stkDRO.Visibility = Visibility.Visible;
                btnSkip.Visibility = Visibility.Hidden;
                txtDoNot.Visibility = Visibility.Visible;
            }
            else if (_step == 4)
            {
                txtInfo.Text = Application.Current.Resources["W_FC_Step4"].ToString();
                stkDRO.Visibility = Visibility.Hidden;
                btnSkip.Visibility = Visibility.Visible;
                txtDoNot.Visibility = Visibility.Visible;
            }
            else if (_step == 5)
            {
                txtInfo.Text = Application.Current.Resources["W_FC_Step5"].ToString();
                stkDRO.Visibility = Visibility.Hidden;
                // The last step reuses the Next button as the close button, because btnNext_Click
                // closes the window when _step is 5.
                btnNext.Content = Application.Current.Resources["W_FC_Close"].ToString();
                btnSkip.Visibility = Visibility.Hidden;
                txtDoNot.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Make the distanse come out the right form based off the units.
        /// </summary>
        /// <returns>String of the distance</returns>
        private String Distance()
        {
            // Gives the required travel as text: "2" when the motion setting is Units, otherwise
            // "2000", the raw figure that Timer_Tick tests against.
            return _munits == MotionUnits.Units ? "2" : "2000";
        }

        /// <summary>
        /// Set the follow offset for all cards.
        /// </summary>
        private void SetFollowOffset()
        {
            // Applies to every motion card, not only those that pass CanFollow.
            foreach (Card C in Core.Cards)
            {
                if (C is IMotionCard)
                {
                    IMotionCard MC = C as IMotionCard;
                    MC.SetFollowOffset();
                }
            }
        }

        /// <summary>
        /// Store the raw position to be followed.
        /// </summary>
        /// <param name="first">0 = X point | 1 = Y point | 2 = Z point</param>
        private void StorePoint(int first)
        {
            foreach (Card C in Core.Cards)
            {
                if (C is IMotionCard)
                {
                    IMotionCard MC = C as IMotionCard;
                    // Only cards whose subtype passes CanFollow receive a point, and each one
                    // reads it from the same follow card.
                    if (this.CanFollow(MC))
                    {
                        IMotionCard follow = Core.GetFollowCard();
                        if (follow == null)
                        {
                            Core.Log("master follow null");
                        }
                        if (first == 0)
                        {
                            MC.SetFollowPoint1(follow.GetPositionToFollow());
                        }
                        else if (first == 1)
                        {
                            MC.SetFollowPoint2(follow.GetPositionToFollow());
                            // The second point completes the pair, so the card's follow
                            // calculation runs right after it is stored.
                            MC.FollowCalculate();
                        }
                        else if (first == 2)
                        {
                            MC.SetFollowPoint3(follow.GetPositionToFollow());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// checks to see if the card can follow; there are four different card types that can.
        /// </summary>
        /// <param name="card">the card to check</param>
        /// <returns>true or false</returns>
        private bool CanFollow(IMotionCard card)
        {
            // Casts the card's Type to SubType_t; any subtype other than the four listed returns
            // false.
            SubType_t T = (SubType_t)card.Type;
            if (T == SubType_t.MC4000 || T == SubType_t.MC2000B || T == SubType_t.PC8Channal || T == SubType_t.PC2Channal)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Zero all the nessasary cards.
        /// </summary>
        private void ZeroFollow()
        {
            // Zeroes every motion card, whether or not it passes CanFollow.
            foreach (Card C in Core.Cards)
            {
                if (C is IMotionCard)
                {
                    ((IMotionCard)C).ZeroFollow();
                }
            }
        }

        /// <summary>
        /// Main logic that progresses the step and does all the followCards before and after the next step.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Each case finishes the step being left, so the order is fixed: offsets before the X
            // move, point 1 after the X move, point 2 and the calculation after the Y move, then
            // point 3 and zeroing last.
            switch (_step)
            {
                case 1:
                    this.SetFollowOffset();
                    // Reference for the X travel shown during step 2.
                    _start = Core.GetFollowCard().Position;
                    Timer.Start();
                    break;
                case 2:
                    this.StorePoint(0);
                    // Re-baselines at the end of the X move so that step 3 measures Y travel from
                    // here.
                    _start = Core.GetFollowCard().Position;
                    break;
                case 3:
                    this.StorePoint(1);
                    // The DRO is hidden from step 4 on, so polling stops.
                    Timer.Stop();
                    break;
                case 4:
                    this.StorePoint(2);
                    this.ZeroFollow();
                    break;
                case 5:
                    this.Close();
                    break;
            }
            // Runs for every case, including 5, where Close has already been called.
            _step++;
            this.StepVisibility();
        }

        /// <summary>
        /// Static so that one subscription serves all instances; it is called from Core.Closing or
        /// by the last window to close.
        /// </summary>
        private static void CloseUseage()
        {
            m_StopWatch.Stop();
        }

        /// <summary>
        /// True only after the Closed event, which follows Window_Closing.
        /// </summary>
        public bool WindowClosed()
        {
            return _closed;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Obvavia.LLII_Core.Core.Log("Closing FollowCalibrate Window");
            Interlocked.Decrement(ref WinFollowCalibrate.m_NumWin);
            // When no instances remain, the handler is detached and the stopwatch is stopped here,
            // since Core.Closing will no longer reach it.
            if (WinFollowCalibrate.m_NumWin <= 0)
            {
                Obvavia.LLII_Core.Core.Closing -= CloseUseage;
                WinFollowCalibrate.CloseUseage();
            }
        }

        /// <summary>
        /// Starts Stopwatch when the window is loaded up
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The stopwatch is shared, so a window opened while another has it running leaves it
            // as it is.
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
        }

        /// <summary>
        /// skip the current step
        /// </summary>
        private void BtnSkip_Click(object sender, RoutedEventArgs e)
        {
            // Moves on without StorePoint or any card change; Skip is visible only in step 4, so
            // it bypasses storing point 3 and ZeroFollow.
            _step++;
            this.StepVisibility();
        }
    }
}
