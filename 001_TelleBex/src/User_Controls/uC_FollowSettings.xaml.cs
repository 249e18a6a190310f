/*
 * A settings panel for follow behaviour. Radio buttons pick the card's follow mode (XYZ, XY or Z),
 * the toggles write the auto-zero and save flags into LL2Control.Settings and Core, and a button
 * zeroes follow on the motion cards. Connect rejects a null Motion2Functions and then calls
 * Refresh. Refresh copies the current state into the controls while _InternalChange is set, so
 * those programmatic changes do not raise ButtonPressed.
 */
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;
using TelleBex.Backend;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_FollowSettings.xaml
    /// </summary>
    public partial class uC_FollowSettings : UserControl
    {
        private Motion2Functions _Functions;
        private bool _InternalChange;

        public uC_FollowSettings()
        {
            InitializeComponent();
        }


        public void Connect(Motion2Functions func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("Motion2Functions cannot be null");
            }
            _Functions = func;
            Refresh();
        }



        public void Refresh()
        {
            _InternalChange = true;
            btnAuto.IsChecked = Core.AutoZeroFollow;
            btnSave.IsChecked = LL2Control.Settings.FollowSave;


            // A mode other than the three listed leaves the radio buttons as they were.
            switch (Card.MotionCardFollowMode)
            {
                case FollowMode.XYZ:
                    rbXYZ.IsChecked = true;
                    break;
                case FollowMode.XY:
                    rbXY.IsChecked = true;
                    break;
                case FollowMode.Z:
                    rbZ.IsChecked = true;
                    break;
            }
            _InternalChange = false;
        }

        public event EventHandler<EventArgs> ButtonPressed;

        private void OnButtonPressed()
        {
            if (_InternalChange) return;


            if (ButtonPressed != null)
            {
                ButtonPressed(this, new EventArgs());
            }
        }


        private void rb_Checked(object sender, RoutedEventArgs e)
        {
           
            // ButtonPressed is raised before the mode is written, so a handler still sees the
            // card's previous mode. During Refresh the event is suppressed, but the mode is still
            // written back from whichever button is checked.
            OnButtonPressed();
            if (rbXYZ.IsChecked == true)
            {
                Card.MotionCardFollowMode = FollowMode.XYZ;
            }
            else if (rbXY.IsChecked == true)
            {
                Card.MotionCardFollowMode = FollowMode.XY;

            }
            else if (rbZ.IsChecked == true)
            {
                Card.MotionCardFollowMode = FollowMode.Z;

            }
        }



        private void btnZero_Click(object sender, RoutedEventArgs e)
        {
            // Entries in Core.Cards that do not implement IMotionCard are skipped instead of
            // failing the cast.
            foreach (var C in Core.Cards)
            {
                if (C is Obvavia.LLII_Core.IMotionCard)
                {
                    ((IMotionCard)C).ZeroFollow();
                }
            }
        }

        private void chkAuto_Checked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.AutoZeroFollow = true;
            Core.AutoZeroFollow = true;
            // With auto-zero on, the manual zero button is hidden but keeps its layout space. It
            // is shown again when the toggle is unchecked.
            btnZero.Visibility = Visibility.Hidden;
        }

        private void chkAuto_Unchecked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.AutoZeroFollow = false;
            Core.AutoZeroFollow = false;
            btnZero.Visibility = Visibility.Visible;
        }

        private void chkSave_Checked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.FollowSave = true;
        }

        private void chkSave_Unchecked(object sender, RoutedEventArgs e)
        {
            LL2Control.Settings.FollowSave = false;
        }
    }
}
