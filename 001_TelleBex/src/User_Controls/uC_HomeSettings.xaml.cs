using TelleBex.UI_Classes;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The home settings of a second-generation motion card (the Home Settings menu), shown in a popup of
    /// <see cref="uC_M2Buttons"/>: with a fixed home in, its position is set again or dynamic home in chosen; with a
    /// dynamic home in, fixed home in is chosen or the offset after home in set.
    /// </summary>
    public partial class uC_HomeSettings : UserControl
    {
        private Motion2Functions _Functions;

        public uC_HomeSettings()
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

        /// <summary>
        /// Shows the buttons that go with the home in the card uses.
        /// </summary>
        public void Refresh()
        {
            bool fixedHomeIn = _Functions.FixedHomeIn();
            btnFixedHomeIn.Visibility = MenuFunctions.bool2Vis(!fixedHomeIn);
            btnSetHomeInPos.Visibility = MenuFunctions.bool2Vis(fixedHomeIn);
            btnDynHomeIn.Visibility = MenuFunctions.bool2Vis(fixedHomeIn);
            btnDynOffset.Visibility = MenuFunctions.bool2Vis(!fixedHomeIn);
        }

        public event EventHandler ButtonPressed;

        private void OnButtonPressed()
        {
            ButtonPressed?.Invoke(this, EventArgs.Empty);
        }

        private void btnHomeOut_Click(object sender, RoutedEventArgs e)
        {
            OnButtonPressed();
            _Functions.SetHomeOutPosition();
        }

        private void btnFixedHomeIn_Click(object sender, RoutedEventArgs e)
        {
            OnButtonPressed();
            _Functions.SetFixedHomeIn();
        }

        private void btnDynHomeIn_Click(object sender, RoutedEventArgs e)
        {
            OnButtonPressed();
            _Functions.SetDynamicHomeIn();
        }

        private void btnDynOffset_Click(object sender, RoutedEventArgs e)
        {
            OnButtonPressed();
            _Functions.SetDynamicHomeInOffset();
        }
    }
}
