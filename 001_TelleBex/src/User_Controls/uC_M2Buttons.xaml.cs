/*
 * Panel of Motion2 controls. Each button logs its name through Core.Log, then calls the matching
 * action on the Motion2Functions passed to Connect; Follow and Settings go through MenuFunctions
 * instead. Popups hold settings controls. Opening a popup refreshes its control, and closing the
 * step or angle popup applies the chosen value. A press inside a child control closes the popup
 * that holds it. Connect must run before any button or popup is used, because the handlers reach
 * the card through the stored functions object.
 */
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_M2Buttons.xaml
    /// </summary>
    public partial class uC_M2Buttons : UserControl
    {
        /// <summary>
        /// Set by Connect and null until then.
        /// </summary>
        private Motion2Functions _Functions;

        public uC_M2Buttons()
        {
            InitializeComponent();
            // Each child control signals when the user is done, and its handler closes the popup
            // that contains it.
            homeSettings.ButtonPressed += homeSettings_ButtonPressed;
            stepSize.StepSizeChanged += stepSize_StepSizeChanged;
            followSettings.ButtonPressed += followSettings_ButtonPressed;
        }

        private void stepSize_StepSizeChanged(object sender, EventArgs e)
        {
            PopUpStep.IsOpen = false;
        }

        private void PopUpFollow_Opened(object sender, EventArgs e)
        {
            followSettings.Refresh();
        }

        private void followSettings_ButtonPressed(object sender, EventArgs e)
        {
            PopUpFollow.IsOpen = false;
            Core.Log("Close Follow settings");
        }

        private void homeSettings_ButtonPressed(object sender, EventArgs e)
        {
            PopUpHome.IsOpen = false;
        }

        /// <summary>
        /// Rejects null, stores the functions object, and gives it or its card to each settings
        /// control. It then decides whether the angle button shows.
        /// </summary>
        public void Connect(Motion2Functions func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("Motion2Functions cannot be null");
            }
            _Functions = func;

            homeSettings.Connect(_Functions);
            stepSize.Connect(_Functions.Card());
            followSettings.Connect(_Functions);
            angleSettings.Card = _Functions.Card();
            AngleVisibility();
        }

        /// <summary>
        /// The angle button shows when the card's AExists flag is set or its type is MMC_130 or
        /// MMC_132. Every other card collapses it, so the button takes no layout space.
        /// </summary>
        public void AngleVisibility()
        {
            if (_Functions.Card().AExists || _Functions.Card().Type == (ushort)ControllerType.MMC_130 || _Functions.Card().Type == (ushort)ControllerType.MMC_132)
            {
                btnAngle.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                btnAngle.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void PopUpAngle_Opened(object sender, EventArgs e)
        {
            angleSettings.Refresh();
        }

        private void PopUpAngle_Closed(object sender, EventArgs e)
        {
            // Closing applies the entered angle whichever way the popup was dismissed.
            angleSettings.SetAngle();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Stop");
            _Functions.Stop();
        }

        private void btnHomeIn_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Home In");
            _Functions.HomeIn();
        }

        private void btnHomeOut_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Home Out");
            _Functions.HomeOut();
        }

        private void btnStepIn_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Step In");
            _Functions.StepIn();
        }

        private void btnStepOut_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Step Out");
            _Functions.StepOut();
        }

        private void btnStepSize_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Step Size");
            _Functions.SetStepSize();
        }

        private void btnMPlus_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons M+");
            _Functions.MPlus();
        }

        private void btnMR_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons MR");
            _Functions.MR();
        }

        private void btnMRB_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons MRB");
            _Functions.MRB();
        }

        private void btnMC_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons MC");
            _Functions.MC();
        }

        private void btnStoredPoints_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Stored Points");
            _Functions.StoredPoints();
        }

        private void btnCreeper_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Creeper");
            _Functions.Creeper();
        }

        private void btnGoto_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Goto");
            _Functions.Goto();
        }

        private void btnJog_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Jog");
            _Functions.Jog();
        }

        private void btnJoy_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Joy");
            _Functions.Joy();
        }

        private void btnFollow_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Follow");
            // This handler does not use _Functions; Follow goes straight through MenuFunctions.
            MenuFunctions.Follow();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M2Buttons Settings");
            MenuFunctions.Settings(_Functions.Card());
        }

        private void PopUpStep_Opened(object sender, EventArgs e)
        {
            stepSize.Refresh();
        }

        private void PopUpStep_Closed(object sender, EventArgs e)
        {
            // The step size is applied here on close, while StepSizeChanged only closes the popup.
            stepSize.SetStepSize();
        }

        private void PopUpHome_Opened(object sender, EventArgs e)
        {
            // Runs before Refresh, so the home settings control reads the card after this update.
            _Functions.Card().UpdateFixedHomeIn();
            homeSettings.Refresh();
        }
    }
}
