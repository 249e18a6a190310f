/*
 * Shows and edits objective-change settings for a motion card. The lift and the objective focus
 * displacement (shown in lblOFD) are stored on the display card, and the objective change speed is
 * stored on the first condensor card found in Core.Cards. Connect2Card binds both cards and fills
 * the controls, and the other handlers then read and write them. ApplySettings is the one place
 * where the control values are written back, and it is reached from OK, from calibration and from
 * the displacement dialog. A static window count and a static stopwatch are shared by every
 * instance of this window.
 */
namespace TelleBex
{
    using System;
    using System.Threading;
    using System.Windows;
    using Obvavia.LLII_Core;
    using Obvavia.LLII_Core.Util;
    using UI_Classes;

    /// <summary>
    /// Interaction logic for WinMOC.xaml
    /// </summary>
    public partial class WinMOC
    {
        /// <summary>
        /// Shared by all instances. It is started by the first Window_Loaded and stopped when the
        /// last window closes or when Core.Closing fires.
        /// </summary>
        private static PowerStopwatch m_StopWatch = new PowerStopwatch();
        /// <summary>
        /// Count of open windows of this type, so that Core.Closing is subscribed by the first
        /// window and unsubscribed by the last.
        /// </summary>
        private static int m_NumWin = 0;
        MotionCard DisplayCard;
        MotionCard CondensorCard;

        public WinMOC()
        {
            InitializeComponent();
            Core.Log("Opening MOC Window");
            // Only the first window subscribes, so CloseUseage is attached once however many
            // windows are open.
            if (m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }
            Interlocked.Increment(ref m_NumWin);
        }
        /// <summary>
        /// Only stage or focus motion cards go on to look up a condensor card. For any other card,
        /// or when no condensor card exists, the controls are not filled from the cards.
        /// </summary>
        public void Connect2Card(Card TheCard)
        {
            lblUnits.Content = Core.MotionUnits();
            this.DisplayCard = null;
            if (TheCard is MotionCard)
            {
                this.Title = "MOC - " + TheCard.Description;
                Core.Log("MOC Window Connect2Card: " + TheCard.Description);
                this.DisplayCard = (Obvavia.LLII_Core.MotionCard)TheCard;
                if (DisplayCard.Type == CardTypes.StageSingle || DisplayCard.Type == CardTypes.FocusSingle)
                {
                    //Find condensor card
                    CondensorCard = null;
                    foreach (Card v in Core.Cards)
                    {
                        // The first card in Core.Cards that is both an IMotionCard and of
                        // condensor type is used, and the method returns right after filling the
                        // controls.
                        if ((v is IMotionCard) && (v.Type == CardTypes.CondensorSingle))
                        {
                            CondensorCard = (MotionCard)v;
                            SetValuesFromCard();
                            return;
                        }

                    }
                    //couldint find condensor card
                }
            }
        }
        private void SetValuesFromCard()
        {
            if (DisplayCard != null && CondensorCard != null)
            {

                txtLift.Text = DisplayCard.ObjLift1.ToString();
                // The displacement is derived, not stored: with ObjLift1 = 500 and ObjLift2 = 480
                // the label shows 20.
                lblOFD.Content = (DisplayCard.ObjLift1 - DisplayCard.ObjLift2).ToString();
                sldSpeed.Value = CondensorCard.ObjChangeSpeed;
            }
        }
        /// <summary>
        /// Records the Z position focused with each objective, and the displacement is their
        /// difference. For example, Pos1 = 120 and Pos2 = 100 give 20, and a lift of 500 then gives
        /// ObjLift2 = 480. Cancelling either step leaves the cards unchanged. DisplayCard must
        /// already be set by Connect2Card.
        /// </summary>
        private void btnCal_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("MOC Window Calibration Start");
            MessageBoxResult res = MessageBox.Show("Select the High Power objective and focus on a sample", "Calibrate Displacment Step 1 of 2", MessageBoxButton.OKCancel);
            if (res == MessageBoxResult.OK)
            {
                Core.Log("MOC Window Calibration 1");
                double Pos1 = DisplayCard.Position.Z;
                res = MessageBox.Show("Select the Low Power objective and refocus on the sample", "Calibrate Displacment Step 2 of 2", MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.OK)
                {
                    Core.Log("MOC Window Calibration 2");
                    double Pos2 = DisplayCard.Position.Z;
                    lblOFD.Content = Pos1 - Pos2;
                    DisplayCard.ObjLift1 = Convert.ToDouble(txtLift.Text);
                    DisplayCard.ObjLift2 = DisplayCard.ObjLift1 - Convert.ToDouble(lblOFD.Content);
                    // ApplySettings recomputes the same lift values from the controls and also
                    // stores the speed slider on the condensor card.
                    ApplySettings();
                }
            }

        }
        private void ApplySettings()
        {
            Core.Log("MOC Window Applying Settings");
            if (DisplayCard == null || CondensorCard == null)
                return;
            DisplayCard.ObjLift1 = Convert.ToDouble(txtLift.Text);
            DisplayCard.ObjLift2 = DisplayCard.ObjLift1 - Convert.ToDouble(lblOFD.Content);
            CondensorCard.ObjChangeSpeed = sldSpeed.Value;
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("MOC Window OK Clicked");
            ApplySettings();
            this.Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("MOC Window Cancel Clicked");
            this.Close();
        }
        private void lblObjs_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The entered speed is clamped to 1000–30000 before it reaches the slider, so 45000
            // becomes 30000 and 500 becomes 1000. A cancelled or null result leaves the slider
            // unchanged.
            Tuple<string, bool?> res = WindowControl.InputDialog("Set Objective Change Speed", "Please enter the objective change speed", sldSpeed.Value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (res.Item2.GetValueOrDefault())
            {
                double Convertedres = Convert.ToDouble(res.Item1);
                if (Convertedres > 30000) { Convertedres = 30000; } else if (Convertedres < 1000) { Convertedres = 1000; }

                sldSpeed.Value = Convertedres;
            }
        }
        private void CloseUseage()
        {
            m_StopWatch.Stop();
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The last window to close detaches from Core.Closing and stops the shared stopwatch
            // itself.
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first window to load starts the shared stopwatch, because later windows
            // find it already running.
            if (!m_StopWatch.IsRunning)
                m_StopWatch.Start();
        }

        private void TextBlock_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The entered text goes into lblOFD as typed, and ApplySettings then parses it to set
            // ObjLift2.
            Tuple<string, bool?> res = WindowControl.InputDialog("Set Objective Focus Displacment", "Please enter the Objective Focus Displacment (in " + Core.MotionUnits() + ")", lblOFD.Content.ToString(), InputDialog.InputType_t.NUMERIC);
            if (res.Item2.GetValueOrDefault())
            {
                this.lblOFD.Content = res.Item1;
                ApplySettings();
            }
        }
        #region Window State
        /// <summary>
        /// Set once the Closed event fires, so callers can tell whether this instance has been
        /// closed.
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
    }
}
