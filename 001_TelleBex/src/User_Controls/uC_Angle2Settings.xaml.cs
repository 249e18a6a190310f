/*
 * Lets the user choose a motion card's approach angle either automatically or by hand, through a
 * text box and two protractor views. Refresh copies the card's state into the controls. Edits flow
 * back to Card.ApproachAngle from the text box (on focus loss or Return) or from protractor
 * clicks, and only in manual mode. Turning auto on binds both protractors read-only to
 * ApproachAngle, and turning it off clears those bindings. Card.IsXYZA decides which protractor is
 * visible, and DataChanged fires only when Return is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Obvavia.LLII_Core;
using ElecSoft.UI;
using Obvavia.LLII_Core.Motors;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Angle2Settings.xaml
    /// </summary>
    public partial class uC_Angle2Settings : UserControl
    {
        /// <summary>
        /// The default value is one Motion2Card created at registration, so every instance that
        /// never sets Card reads and writes that same object.
        /// </summary>
        public static readonly DependencyProperty CardProperty = DependencyProperty
           .Register("Card",
               typeof(Motion2Card),
               typeof(uC_Angle2Settings),
               new UIPropertyMetadata(new Motion2Card()));

        public Motion2Card Card
        {
            get { return (Motion2Card)GetValue(CardProperty); }
            set { SetValue(CardProperty, value); }
        }

        #region Contruction

        public uC_Angle2Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Refresh()
        {
            // Updates selected angle
            btnAuto.IsChecked = Card.AutoAngle;
            // Setting btnAuto.IsChecked raises btnAuto_Checked or btnAuto_Unchecked only when the
            // value actually changes, and those handlers set up the bindings and manual-panel
            // visibility.
            textBox.Text = Card.ApproachAngle.ToString();
            // The range is set before any angle is assigned below.
            RefreshMinMaxAngles();

            // In auto mode Angle is left alone, because assigning a local value would replace the
            // binding that btnAuto_Checked put on the protractors.
            if (!Card.AutoAngle)
            {
                protractor.Angle = Card.ApproachAngle;
                protractorIvmMini.Angle = Card.ApproachAngle;
            }

            // Both protractors get the same angle and range, so this switch only changes which one
            // is shown.
            if (Card.IsXYZA) // Show Mini protractor for IVM
            {
                protractor.Visibility = Visibility.Collapsed;
                protractorIvmMini.Visibility = Visibility.Visible;
            }
            else
            {
                protractor.Visibility = Visibility.Visible;
                protractorIvmMini.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the Angle.
        /// </summary>
        public void SetAngle()
        {
            // non auto angle - default to 0;
            if (!Card.AutoAngle)
            {
                // Manual approach angle
                string x = textBox.Text;

                if (string.IsNullOrWhiteSpace(x))
                    x = "0";

                // Set value
                Card.ApproachAngle = Convert.ToDouble(x);

                // Change Protractor
                protractor.Angle = Card.ApproachAngle;

                // Change Protractor
                protractorIvmMini.Angle = Card.ApproachAngle;
            }
        }

        #endregion

        private void RefreshMinMaxAngles()
        {
            // IVM18 cards get a range of -60 to 60 and every other type gets -90 to 90. The
            // negative-angle toggles also call this method, but the range depends only on
            // Card.Type.
            if (Card.Type == CardType.IVM18)
            {
                protractor.MinimumAngle = -60;
                protractor.MaximumAngle = 60;

                protractorIvmMini.MinimumAngle = -60;
                protractorIvmMini.MaximumAngle = 60;
                return;
            }

            protractor.MinimumAngle = -90;
            protractor.MaximumAngle = 90;
            protractorIvmMini.MinimumAngle = -90;
            protractorIvmMini.MaximumAngle = 90;
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed character goes through ValidationFunctions.CheckIsInt before it reaches
            // the text box.
            UI_Classes.ValidationFunctions.CheckIsInt(e);
        }

        private void textBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Committing on focus loss updates Card without raising DataChanged.
            this.SetAngle();
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Return commits the angle and notifies listeners. Every key is then marked handled,
            // so KeyUp does not bubble past this control.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                this.SetAngle();
                if (DataChanged != null)
                    DataChanged(this, new EventArgs());
            }

            e.Handled = true;
        }

        private void btnAuto_Checked(object sender, RoutedEventArgs e)
        {
            // In auto mode the angle comes from Card, so both protractors follow ApproachAngle
            // through a binding and ignore clicks.
            Card.AutoAngle = true;
            // Manual approach angle
            stkManualAngle.Visibility = Visibility.Collapsed;


            // Regular Protractor
            protractor.SetBinding(Protractor.AngleProperty,
                new Binding("ApproachAngle")
                {
                    Source = Card,
                });

            protractor.IsReadOnly = true;

            // Mini Protractor
            protractorIvmMini.SetBinding(Protractor.AngleProperty,
                new Binding("ApproachAngle")
                {
                    Source = Card,
                });

            protractorIvmMini.IsReadOnly = true;
            protractorIvmMini.IsReadOnly = true;
        }

        private void btnAuto_Unchecked(object sender, RoutedEventArgs e)
        {
            // The text box is reloaded because auto mode may have changed ApproachAngle while the
            // manual panel was hidden.
            Card.AutoAngle = false;
            textBox.Text = Card.ApproachAngle.ToString();
            // Manual approach angle
            stkManualAngle.Visibility = Visibility.Visible;

            // Regular Protractor
            BindingOperations.ClearBinding(protractor, Protractor.AngleProperty);
            // Once the binding is cleared, the protractor keeps the card's current value as a
            // local value and becomes clickable again.
            protractor.Angle = Card.ApproachAngle;
            protractor.IsReadOnly = false;

            // Mini Protractor
            BindingOperations.ClearBinding(protractorIvmMini, Protractor.AngleProperty);
            protractorIvmMini.Angle = Card.ApproachAngle;
            protractorIvmMini.IsReadOnly = false;
        }

        /// <summary>
        /// Raised only by the Return key in the text box, after SetAngle has written the card.
        /// </summary>
        public event EventHandler<EventArgs> DataChanged;

        private void btnNegAngles_Checked(object sender, RoutedEventArgs e)
        {
            RefreshMinMaxAngles();
        }

        private void btnNegAngles_Unchecked(object sender, RoutedEventArgs e)
        {
            RefreshMinMaxAngles();
        }

        private void protractor_AngleClickChange(object sender, EventArgs e)
        {
            if (!Card.AutoAngle)
            {
                // Clicks change the card only in manual mode. For example, a click at 30 stores 30
                // and shows "30" in the text box.
                Card.ApproachAngle = protractor.Angle;
                this.textBox.Text = Card.ApproachAngle.ToString();
            }
        }

        private void protractorIvmMini_AngleClickChange(object sender, EventArgs e)
        {
            if (!Card.AutoAngle)
            {
                Card.ApproachAngle = protractorIvmMini.Angle;
                this.textBox.Text = Card.ApproachAngle.ToString();
            }
        }
    }
}
