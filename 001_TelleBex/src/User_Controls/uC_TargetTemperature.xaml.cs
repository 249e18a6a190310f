/*
 * Edits the target temperature of an IHeaterCard through a text box and shows the heater units
 * beside it. The parent calls Connect, then Refresh to reload the value. The typed value is
 * written back when the box loses focus or when Return is pressed, and only Return raises
 * TargetTemperatureChanged. The units label follows Core.HUnits_Changed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obvavia.LLII_Core;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_TargetTemperature.xaml
    /// </summary>
    public partial class uC_TargetTemperature : UserControl
    {
        private IHeaterCard _Card;

        public uC_TargetTemperature()
        {
            InitializeComponent();
            RefreshUnits();
            Core.HUnits_Changed += Core_HUnits_Changed;
        }

        public void Connect(IHeaterCard card)
        {
            _Card = card;
            Refresh();
        }

        /// <summary>
        /// Instead of using a BINDING, we are going to use a subroutine and call it from the
        /// parent window.  We want our own connection to the temperature.
        /// </summary>
        public void Refresh()
        {
            if (_Card != null)
            {
                textBox.Text = _Card.TargetTemperature.ToString();
                // Focus plus select-all lets the next keystrokes replace the whole value.
                textBox.Focus();
                textBox.SelectAll(); 
            }
        }

        void Core_HUnits_Changed(object sender, EventArgs e)
        {
            RefreshUnits();
        }

        private void RefreshUnits()
        {
            // Posted to the Dispatcher so the label is set on the UI thread, whatever thread
            // raises the units event.
            this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    lblUnits.Content = Core.HeaterUnits();
                })
                );
        }

        public event EventHandler<EventArgs> TargetTemperatureChanged;

        public void SetTargetTemperature()
        {
            double value;
            // Without a card, or with text that does not parse as a double, the card keeps its old
            // target.
            if (_Card != null && double.TryParse(textBox.Text, out value))
                _Card.TargetTemperature = value;
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed composition goes through both checks before it reaches the box; the
            // period check also gets the text as it stood before the keystroke.
            ValidationFunctions.CheckIsUNumeric(e);
            ValidationFunctions.CheckPeriods(e, (sender as TextBox).Text);
        }

        private void textBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Committing on focus loss does not raise TargetTemperatureChanged.
            SetTargetTemperature();
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                SetTargetTemperature();
                if (TargetTemperatureChanged != null)
                {
                    TargetTemperatureChanged(this, new EventArgs());                       
                }
            }
        }
    }
}
