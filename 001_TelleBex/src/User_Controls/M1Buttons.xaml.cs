/*
 * Forwards each toolbar click of a first-generation motion card to the MotionFunctions given to
 * Connect, logging a line through Core.Log before the call. Connect also decides which of the step
 * in, step out and creeper buttons appear, from what the functions object reports. Follow and
 * Settings go to static MenuFunctions members instead. Follow is called with no card at all, and
 * Settings is given the card taken from the functions object.
 */
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The toolbar of a first-generation motion card: the actions of its Move menu.
    /// </summary>
    public partial class M1Buttons : UserControl
    {
        /// <summary>
        /// Null until Connect runs. Every handler except Follow dereferences it, so clicks must not
        /// arrive before Connect.
        /// </summary>
        private MotionFunctions _Functions;

        public M1Buttons()
        {
            InitializeComponent();
        }

        public void Connect(MotionFunctions func)
        {
            if (func == null)
            {
                throw new ArgumentNullException("MotionFunctions cannot be null");
            }
            _Functions = func;

            // These visibilities are read only here. A later change in what the functions object
            // reports shows up only if Connect is called again.
            btnStepIn.Visibility = MenuFunctions.bool2Vis(_Functions.StepInVisibility());
            btnStepOut.Visibility = MenuFunctions.bool2Vis(_Functions.StepOutVisibility());
            btnCreeper.Visibility = MenuFunctions.bool2Vis(_Functions.CreeperVisibility());
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Stop");
            _Functions.Stop();
        }

        private void btnHomeIn_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Home In");
            _Functions.HomeIn();
        }

        private void btnHomeOut_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Home Out");
            _Functions.HomeOut();
        }

        private void btnStepIn_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Step In");
            _Functions.StepIn();
        }

        private void btnStepOut_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Step Out");
            _Functions.StepOut();
        }

        private void btnStepSize_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Step Size");
            _Functions.SetStepSize();
        }

        private void btnMPlus_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons M+");
            _Functions.MPlus();
        }

        private void btnMR_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons MR");
            _Functions.MR();
        }

        private void btnMC_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons MC");
            _Functions.MC();
        }

        private void btnStoredPoints_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Stored Points");
            _Functions.StoredPoints();
        }

        private void btnCreeper_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Creeper");
            _Functions.Creeper();
        }

        private void btnGoto_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Goto");
            _Functions.Goto();
        }

        private void btnJog_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Jog");
            _Functions.Jog();
        }

        private void btnJoy_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Joy");
            _Functions.Joy();
        }

        private void btnFollow_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Follow");
            // Follow does not involve this card or _Functions, so it is the only handler that
            // works before Connect.
            MenuFunctions.Follow();
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("M1Buttons Settings");
            // Settings takes the card itself rather than the functions object, through the shared
            // static menu code.
            MenuFunctions.Settings(_Functions.Card());
        }
    }
}
