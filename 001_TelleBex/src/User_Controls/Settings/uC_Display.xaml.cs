/*
 * Shows and applies display preferences: the status bar flag, motion units (microns or
 * millimetres), heater temperature units and the heater graph scroll value. On load it copies the
 * stored values from LL2Control.Settings into the controls, and it shows or collapses the unit and
 * graph sections according to which motion and heater card types Core reports. The radio handlers
 * then keep two private fields in step with the user's choice. Apply writes those fields back to
 * the settings and to Core. Values read straight from controls (the status checkbox and the scroll
 * box) go through BeginInvoke, so those writes are queued and may land after Apply returns.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using static TelleBex.Backend.LL2Control;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_Display.xaml
    /// </summary>
    public partial class uC_Display : UserControl
    {
        /// <summary>
        /// Heater unit chosen by the rbCelcius, rbFahrenheit and rbKelvin handlers; ApplyHeater is
        /// the only method that passes it to the settings and Core.
        /// </summary>
        HeaterUnits _Units;
        /// <summary>
        /// True means microns and false means millimetres; it starts true, so ApplyMotion sends
        /// microns if no motion radio button has been checked.
        /// </summary>
        bool _Microns = true;

        public uC_Display()
        {
            InitializeComponent();
        }
        public void Apply()
        {
            Dispatcher.BeginInvoke(new Action(() => { 
                TelleBex.Backend.LL2Control.Settings.StatusBar = (bool)cbxStatus.IsChecked;
            }));
            // Motion and heater units are applied on the calling thread, and each step does
            // nothing unless Core has one of its two card types.
            ApplyMotion();
            ApplyHeater();
        }
        public void ApplyMotion()
        {
            bool cmdm1 = Core.Has(typeof(MotionCard));
            bool cmdm2 = Core.Has(typeof(Motion2Card));
            // With neither motion card type present, the stored motion unit and Core's unit are
            // left as they were.
            if (cmdm1 || cmdm2)
            {
                // The stored setting, Core.SetMotionUnits and Core.MUnits are all given the same
                // unit so the three agree.
                if (_Microns)
                {
                    TelleBex.Backend.LL2Control.Settings.MotionUnits = MotionUnits.Microns;
                    Core.SetMotionUnits(MotionUnits.Microns);
                }
                else
                {
                    TelleBex.Backend.LL2Control.Settings.MotionUnits = MotionUnits.MilliMeter;
                    Core.SetMotionUnits(MotionUnits.MilliMeter);
                }
                Core.MUnits = TelleBex.Backend.LL2Control.Settings.MotionUnits;
            }
        }
        public void ApplyHeater()
        {
            bool cmdh1 = Core.Has(typeof(HeaterCard));
            bool cmdh2 = Core.Has(typeof(Heater2Card));
            if (cmdh1 || cmdh2)
            {
                // The text is read on the UI thread; text that does not parse as a ushort (empty,
                // negative or above 65535) leaves the stored scroll value unchanged.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ushort scroll;
                    if (ushort.TryParse(txtScroll.Text, out scroll))
                        TelleBex.Backend.LL2Control.Settings.HeaterGraphScroll = scroll;
                }));
                TelleBex.Backend.LL2Control.Settings.HeaterUnits = _Units;
                Core.SetHeaterUnits(_Units);
                // Core.HUnits is copied from the setting just written, so it matches the unit
                // passed to SetHeaterUnits.
                Core.HUnits = TelleBex.Backend.LL2Control.Settings.HeaterUnits;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Backend settings are not read while the control is shown in the designer.
            if (DesignerProperties.GetIsInDesignMode(this) == true)
                return;

            bool cmdm1 = Core.Has(typeof(MotionCard));
            bool cmdm2 = Core.Has(typeof(Motion2Card));
            bool cmdh1 = Core.Has(typeof(HeaterCard)) || true;
            bool cmdh2 = Core.Has(typeof(Heater2Card));

            if (cmdm1 || cmdm2 || cmdh1 || cmdh2)
            {
                if (cmdm1 || cmdm2) // one of the 2 motion options
                {
                    // Only the two listed units change the radio buttons; any other stored value
                    // leaves them as the markup set them.
                    switch (TelleBex.Backend.LL2Control.Settings.MotionUnits)
                    {
                        case MotionUnits.Microns:
                            rbMicrons.IsChecked = true;
                            rbMM.IsChecked = false;
                            break;
                        case MotionUnits.MilliMeter:
                            rbMicrons.IsChecked = false;
                            rbMM.IsChecked = true;
                            break;
                    }
                    stkMUnits.Visibility = Visibility.Visible;
                }
                else
                {
                    stkMUnits.Visibility = Visibility.Collapsed;
                }
                if (cmdh1 || cmdh2)
                {
                    // Only the three listed units change the radio buttons; any other value leaves
                    // them untouched.
                    switch (TelleBex.Backend.LL2Control.Settings.HeaterUnits)
                    {
                        case HeaterUnits.Celcius:
                            rbCelcius.IsChecked = true;
                            rbFahrenheit.IsChecked = false;
                            rbKelvin.IsChecked = false;
                            break;
                        case HeaterUnits.Fahrenheit:
                            rbCelcius.IsChecked = false;
                            rbFahrenheit.IsChecked = true;
                            rbKelvin.IsChecked = false;
                            break;
                        case HeaterUnits.Kelvin:
                            rbCelcius.IsChecked = false;
                            rbFahrenheit.IsChecked = false;
                            rbKelvin.IsChecked = true;
                            break;
                    }
                    txtScroll.Text = TelleBex.Backend.LL2Control.Settings.HeaterGraphScroll.ToString();
                    
                    expGraphOptions.Visibility = Visibility.Visible;
                    stkHUnits.Visibility = Visibility.Visible;
                    stkGraph.Visibility = Visibility.Visible;
                }
                else
                {
                    expGraphOptions.Visibility = Visibility.Collapsed;
                    stkHUnits.Visibility = Visibility.Collapsed;
                    stkGraph.Visibility = Visibility.Collapsed;
                }
                // The unit expander is shown whenever any of the tested card flags is set;
                // otherwise the whole section is collapsed.
                expUnitOptions.Visibility = Visibility.Visible;
            }
            else
                expUnitOptions.Visibility = Visibility.Collapsed;

            // The status bar checkbox is filled whatever cards are present.
            cbxStatus.IsChecked = TelleBex.Backend.LL2Control.Settings.StatusBar;
        }
        private void txtScroll_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Checks the scroll box against 0 to 10000 and uses the UCS_Disp_ScrollTime resource
            // as the box's name in any error message.
            isInRangeInt(sender, e, (Application.Current.Resources["UCS_Disp_ScrollTime"] as string), 0, 10000);
        }
        /// <summary>
        /// The text is parsed as an int. A value in range restores the normal style and returns
        /// true. A value out of range, such as 12000 with Max 10000, gets the red style and an
        /// ErrorBetween message and returns false. Unparsable text, such as an empty box, gets the
        /// red style and an ErrorInt message and returns false.
        /// </summary>
        private bool isInRangeInt(object sender, KeyboardFocusChangedEventArgs e, string Box, int Min, int Max)
        {
            int result;
            if (int.TryParse((sender as TextBox).Text, out result))
            {
                if (result < Min || result > Max)
                {
                    (sender as TextBox).Style = Resources["TextBoxRedStyle"] as Style;
                    WindowControl.ErrorMessage(string.Format((string)Application.Current.Resources["ErrorBetween"], Box, Min, Max), (string)Application.Current.Resources["InvalidRange"]);
                    return false;
                }
                (sender as TextBox).Style = Resources["TextBoxStyle"] as Style;
                return true;
            }
            (sender as TextBox).Style = Resources["TextBoxRedStyle"] as Style;
            WindowControl.ErrorMessage(string.Format((string)Application.Current.Resources["ErrorInt"], Box), (string)Application.Current.Resources["InvalidInput"]);
            return false;
        }
        private void TextBoxUInt_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed characters are screened by ValidationFunctions.CheckIsInt, which gets the
            // event args.
            ValidationFunctions.CheckIsInt(e);
        }

        /// <summary>
        /// The Checked handlers only record the choice; nothing reaches the settings or Core until
        /// Apply runs.
        /// </summary>
        private void rbMicrons_Checked(object sender, RoutedEventArgs e)
        { _Microns = true; }

        private void rbMM_Checked(object sender, RoutedEventArgs e)
        { _Microns = false; }

        private void rbCelcius_Checked(object sender, RoutedEventArgs e)
        { _Units = HeaterUnits.Celcius; }

        private void rbFahrenheit_Checked(object sender, RoutedEventArgs e)
        { _Units = HeaterUnits.Fahrenheit; }

        private void rbKelvin_Checked(object sender, RoutedEventArgs e)
        { _Units = HeaterUnits.Kelvin; }
    }
}
