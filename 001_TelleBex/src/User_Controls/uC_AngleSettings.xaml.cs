/*
 * Gives any IMotionCard the same auto or manual approach-angle choice, with a text box and no
 * protractors. Connect stores the card and calls Refresh, which shows its values and selects the
 * text. The typed angle is written back on focus loss or on Return, and DataChanged is raised only
 * on Return.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;


namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_AngleSettings.xaml
    /// </summary>
    public partial class uC_AngleSettings : UserControl
    {
        /// <summary>
        /// Stays null until Connect is called. Refresh checks for null, but SetAngle and the toggle
        /// handlers use the card directly, so Connect has to come first.
        /// </summary>
        private IMotionCard _Card = null;

        #region Contruction

        public uC_AngleSettings()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Connects the specified card.
        /// </summary>
        /// <param name="card">The card.</param>
        public void Connect(IMotionCard card)
        {
            _Card = card;
            this.Refresh();
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Refresh()
        {
            if (_Card != null)
            {
                // Updates selected approach angle.
                btnAuto.IsChecked = _Card.AutoAngle;
                textBox.Text = _Card.ApproachAngle.ToString();
                // Focusing and selecting all the text means the next keystroke replaces the old
                // angle.
                textBox.Focus();
                textBox.SelectAll();
            }
        }

        /// <summary>
        /// Sets the angle.
        /// </summary>
        public void SetAngle()
        {
            // non auto angle - default to 0;
            if (!_Card.AutoAngle)
            {
                // Manual approach angle
                string x = textBox.Text;

                // Blank input counts as zero, as in uC_Angle2Settings: "" becomes 0.0.
                if (string.IsNullOrWhiteSpace(x))
                    x = "0";

                // Set value
                _Card.ApproachAngle = Convert.ToDouble(x);
            }
        }

        #endregion

        #region UI Event Handling

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ValidationFunctions.CheckIsUNumeric(e);
            // The period check is given the box's current text, so it can judge the new character
            // against what has already been typed.
            ValidationFunctions.CheckPeriods(e, (sender as TextBox).Text);
        }

        private void textBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.SetAngle();
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // Return writes the angle and then notifies listeners, while focus loss only
                // writes it.
                this.SetAngle();
                if (DataChanged != null)
                    DataChanged(this, new EventArgs());
            }

            // Every key is marked handled, whether or not it was Return.
            e.Handled = true;
        }

        #endregion


        private void btnAuto_Checked(object sender, RoutedEventArgs e)
        {
            _Card.AutoAngle = true;
            // Manual approach angle
            stkManualAngle.Visibility = Visibility.Collapsed;
        }

        private void btnAuto_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unlike uC_Angle2Settings, the text box is not reloaded here, so it shows whatever it
            // held before auto mode was turned on.
            _Card.AutoAngle = false;
            _Card.ApproachAngle = _Card.ApproachAngle;
            // Manual approach angle
            stkManualAngle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Raised only after SetAngle runs in response to the Return key.
        /// </summary>
        public event EventHandler<EventArgs> DataChanged;
    }
}
