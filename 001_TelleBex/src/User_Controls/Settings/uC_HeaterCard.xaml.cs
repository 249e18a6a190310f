/*
 * Edits the settings of one HeaterCard. Connect2Card binds a card and fills the description, type
 * combo, temperature and delay boxes and six gain sliders from it. The user changes these
 * controls, and Apply reads them back and writes them into the card. Picking a new type in the
 * combo loads default temperatures and gains, and the typeUserChanged flag stops that from
 * happening while the combo is set from code. The calibrate buttons write the card's scale at
 * once, after a confirmation. The gain labels open a numeric dialog for typing an exact slider
 * value, which is clamped to 0..200.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace TelleBex.User_Controls.Settings
{
    /// <summary>
    /// Interaction logic for uC_HeaterCard.xaml
    /// </summary>
    public partial class uC_HeaterCard : UserControl
    {
        /// <summary>
        /// The card being edited. Only Connect2Card sets it, so DisplayFromCard, Apply and the
        /// calibrate buttons need a HeaterCard connected first or they dereference null.
        /// </summary>
        HeaterCard DisplayCard;

        /// <summary>
        /// Cleared only while SetTypeCombo sets SelectedIndex, so cboxType_SelectionChanged can
        /// tell a pick made by code from one made by the user.
        /// </summary>
        private bool typeUserChanged = true;

        /// <summary>
        /// Name (ToDescription) of the type last shown or picked. cboxType_SelectionChanged
        /// compares the description box against it to see whether that box still holds the default
        /// name.
        /// </summary>
        private string _CurrentDesc;

        private const double TARGET_MIN = 25;
        private const double TARGET_MAX = 45;
        private const double HMAX_MIN = 25;
        private const double HMAX_MAX = 65;
        private const double DELAY_MIN = 0;
        private const double DELAY_MAX = 20;
        /// <summary>
        /// Limits used by the gain label handlers to clamp typed values. Every gain range here is
        /// 0..200.
        /// </summary>
        private const int HPROP_MIN = 0;
        private const int HPROP_MAX = 200;
        private const int HDIF_MIN = 0;
        private const int HDIF_MAX = 200;
        private const int HINT_MIN = 0;
        private const int HINT_MAX = 200;
        private const int BPROP_MIN = 0;
        private const int BPROP_MAX = 200;
        private const int BDIF_MIN = 0;
        private const int BDIF_MAX = 200;
        private const int BINT_MIN = 0;
        private const int BINT_MAX = 200;


        public uC_HeaterCard()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any card that is not a HeaterCard is ignored, and whatever card was bound before stays
        /// bound.
        /// </summary>
        public void Connect2Card(Card TheCard)
        {
            if (TheCard is HeaterCard)
            {
                DisplayCard = (HeaterCard)TheCard;
                DisplayFromCard();
            }
        }

        /// <summary>
        /// Lets uC_HeaterCards find the tab showing a given card by comparing references.
        /// </summary>
        public Card Card { get { return DisplayCard; } }

        #region Display from Card
        /// <summary>
        /// Temperatures are stored in Celsius and converted to the current display units, while the
        /// tube delay is shown as stored. Setting the combo here can raise SelectionChanged, which
        /// is why SetTypeCombo guards it.
        /// </summary>
        public void DisplayFromCard()
        {
            //display all card information
            stbDesc.TextContent = DisplayCard.Description;
            //type
            SetTypeCombo();
            //temp
            stbTarget.TextContent = UnitConvert.PrintCelsiusToUnits(DisplayCard.TargetTemperature);
            stbHeaterMax.TextContent = UnitConvert.PrintCelsiusToUnits(DisplayCard.MaxTemperature);
            stbDelay.TextContent = DisplayCard.TubeDelay.ToString();
            //allow formatted slider settings
            sldHP.Value = DisplayCard.HeaterGain.Proportional;
            sldHD.Value = DisplayCard.HeaterGain.Differential;
            sldHI.Value = DisplayCard.HeaterGain.Integral;
            sldBP.Value = DisplayCard.BathGain.Proportional;
            sldBD.Value = DisplayCard.BathGain.Differential;
            sldBI.Value = DisplayCard.BathGain.Integral;
        }

        /// <summary>
        /// The flag is off while the index is set, so the handler does not call Defaults and
        /// overwrite the values just loaded from the card. A type outside these four cases leaves
        /// the selection as it was, but its name is still recorded.
        /// </summary>
        private void SetTypeCombo()
        {
            typeUserChanged = false;
            switch ((SubType_t)DisplayCard.Type)
            {
                case Obvavia.LLII_Core.SubType_t.Heater500: cboxType.SelectedIndex = 0; break;
                case Obvavia.LLII_Core.SubType_t.Heater1000: cboxType.SelectedIndex = 1; break;
                case Obvavia.LLII_Core.SubType_t.Heater1500: cboxType.SelectedIndex = 2; break;
                case Obvavia.LLII_Core.SubType_t.Heater2000: cboxType.SelectedIndex = 3; break;
            }
            typeUserChanged = true;
            _CurrentDesc = ((SubType_t)DisplayCard.Type).ToDescription().ToString();
        }
        /// <summary>
        /// Inverse of SetTypeCombo. Any other index, such as -1 when nothing is selected, falls
        /// back to Heater1000.
        /// </summary>
        private SubType_t GetTypeFromCombo()
        {
            switch (cboxType.SelectedIndex)
            {
                case 0: return Obvavia.LLII_Core.SubType_t.Heater500;
                case 1: return Obvavia.LLII_Core.SubType_t.Heater1000;
                case 2: return Obvavia.LLII_Core.SubType_t.Heater1500;
                case 3: return Obvavia.LLII_Core.SubType_t.Heater2000;
            }
            return Obvavia.LLII_Core.SubType_t.Heater1000;
        }

        /// <summary>
        /// A type the user picks brings its defaults, and its name where the description was the old type's name
        /// </summary>
        private void cboxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs only for user picks. Programmatic changes from SetTypeCombo pass through with
            // no effect.
            if (typeUserChanged)
            {
                string desc = GetTypeFromCombo().ToDescription();
                // The description is replaced only if it still equals the previous type's name, so
                // a description the user typed is kept. _CurrentDesc then tracks the new name
                // either way.
                if (stbDesc.StringValue == _CurrentDesc)
                    stbDesc.TextContent = desc;
                _CurrentDesc = desc;
                // Resets target, max temperature and all six gains, but not the delay or
                // description. Nothing reaches the card until Apply.
                Defaults();
            }
        }
        #endregion

        /// <summary>
        /// 33 °C and 60 °C are converted into the current display units. Only the controls change,
        /// not the card.
        /// </summary>
        public void Defaults()
        {
            stbTarget.TextContent =      UnitConvert.CelciusToUnits(33).ToString();
            stbHeaterMax.TextContent =   UnitConvert.CelciusToUnits(60).ToString();
            sldHP.Value = 25;
            sldHD.Value = 0;
            sldHI.Value = 100;
            sldBP.Value = 50;
            sldBD.Value = 0;
            sldBI.Value = 50;
        }

        #region Apply
        /// <summary>
        /// Called from a worker task by uC_HeaterCards.Apply, so control values are read inside
        /// Dispatcher.Invoke. The locals start as the card's current values and are overwritten
        /// there. The returned "Description (Port)" string becomes the tab header.
        /// </summary>
        public string Apply()
        {
            ushort type = DisplayCard.Type;
            string desc = DisplayCard.Description;
            double tube = DisplayCard.TubeDelay;
            PID_t hgains = DisplayCard.HeaterGain;
            PID_t bgains = DisplayCard.BathGain;

            Dispatcher.Invoke(() =>
            {
                type = Convert.ToUInt16(GetTypeFromCombo());
                desc = stbDesc.TextContent;
                tube = Convert.ToDouble(stbDelay.TextContent);
                // Convert.ToInt32 rounds to the nearest integer with ties to even, for example
                // 24.5 → 24 and 25.5 → 26.
                hgains.Proportional  = Convert.ToInt32(sldHP.Value);
                hgains.Differential  = Convert.ToInt32(sldHD.Value);
                hgains.Integral      = Convert.ToInt32(sldHI.Value);
                bgains.Proportional = Convert.ToInt32(sldBP.Value);
                bgains.Differential = Convert.ToInt32(sldBD.Value);
                bgains.Integral     = Convert.ToInt32(sldBI.Value);
            });

            // Every card field is written only after all controls were read, so a read that throws
            // changes nothing on the card.
            DisplayCard.Type            = type;
            DisplayCard.Description     = desc;
            DisplayCard.TargetTemperature = stbTarget.CelsiusValue;
            DisplayCard.MaxTemperature = stbHeaterMax.CelsiusValue;
            DisplayCard.TubeDelay       = tube;
            DisplayCard.HeaterGain      = hgains;
            DisplayCard.BathGain        = bgains;

            return string.Format("{0} ({1})", DisplayCard.Description, DisplayCard.Port);
        }
        #endregion

        /// <summary>
        /// After a Yes, the user enters the measured temperature in Core.HeaterUnits(). It is
        /// converted to Celsius and stored directly as the card's Scale, without waiting for Apply.
        /// If the dialog does not return true, nothing changes.
        /// </summary>
        private void btnCalibrate_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.Resources["UCS_HC_AreYouSureRecal"].ToString(),
                                Application.Current.Resources["UCS_HC_AreYouSure"].ToString(),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    var temp = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_Calibrate"].ToString(),
                                                            string.Format(Application.Current.Resources["UCS_HC_CalEnterTemp"].ToString(), Core.HeaterUnits()),
                                                            "", InputDialog.InputType_t.NUMERIC);

                    // Item2 is the dialog result, and only an explicit true applies the value.
                    if (temp.Item2.HasValue && temp.Item2.Value)
                    {
                        DisplayCard.Scale = UnitConvert.ToCelcius(Convert.ToDouble(temp.Item1));
                    }
                }
                catch (FormatException)
                {
                    WindowControl.ErrorMessage(Application.Current.Resources["ErrorValidNumber"].ToString(),
                                                Application.Current.Resources["InvalidInput"].ToString());
                }
                catch (OverflowException)
                {
                    // Raised for a number beyond double's range, so the message shows
                    // double.MaxValue as the limit.
                    WindowControl.ErrorMessage(string.Format(Application.Current.Resources["ErrorLessThan"].ToString(), double.MaxValue),
                                                Application.Current.Resources["InvalidInput"].ToString());
                }
            }
        }

        /// <summary>
        /// After a Yes, SetResetScale is applied to the card at once, not at Apply.
        /// </summary>
        private void btnResetCalibrate_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.Resources["UCS_HC_AreYouSureReset"].ToString(),
                                Application.Current.Resources["UCS_HC_AreYouSure"].ToString(),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                DisplayCard.SetResetScale();
            }
        }

        #region Formatted Sliders
        /// <summary>
        /// Opens a numeric dialog prefilled with the slider value. On OK, a number that parses is
        /// clamped into range (250 → 200, -5 → 0) and put on the slider. Text that does not parse
        /// is silently ignored, and Cancel changes nothing.
        /// </summary>
        private void lblHP_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var response = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_SetHP"].ToString(),
                                                            Application.Current.Resources["EnterGain"].ToString(), sldHP.Value.ToString(),
                                                            InputDialog.InputType_t.NUMERIC);
            if (response.Item2.HasValue && response.Item2 == true)
            {
                double value;
                if (!double.TryParse(response.Item1, out value))
                    return;
                if (value > HPROP_MAX)
                    value = HPROP_MAX;
                else if (value < HPROP_MIN)
                    value = HPROP_MIN;
                sldHP.Value = value;
            }
        }

        /// <summary>
        /// Same flow as the HP label, clamped to HDIF_MIN..HDIF_MAX.
        /// </summary>
        private void lblHD_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var response = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_SetHD"].ToString(),
                                                            Application.Current.Resources["EnterGain"].ToString(), sldHD.Value.ToString(),
                                                            InputDialog.InputType_t.NUMERIC);
            if (response.Item2.HasValue && response.Item2 == true)
            {
                double value;
                if (!double.TryParse(response.Item1, out value))
                    return;
                if (value > HDIF_MAX)
                    value = HDIF_MAX;
                else if (value < HDIF_MIN)
                    value = HDIF_MIN;
                sldHD.Value = value;
            }
        }

        /// <summary>
        /// Same flow, clamped with the HPROP limits, which are also 0..200.
        /// </summary>
        private void lblHI_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var response = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_SetHI"].ToString(),
                                                            Application.Current.Resources["EnterGain"].ToString(), sldHI.Value.ToString(),
                                                            InputDialog.InputType_t.NUMERIC);
            if (response.Item2.HasValue && response.Item2 == true)
            {
                double value;
                if (!double.TryParse(response.Item1, out value))
                    return;
                if (value > HPROP_MAX)
                    value = HPROP_MAX;
                else if (value < HPROP_MIN)
                    value = HPROP_MIN;
                sldHI.Value = value;
            }
        }

        /// <summary>
        /// Same flow for the bath proportional slider, with a different prompt resource than the
        /// heater gains.
        /// </summary>
        private void lblBP_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var response = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_SetBP"].ToString(),
                                                            Application.Current.Resources["UCS_HC_EnterGain"].ToString(), sldBP.Value.ToString(),
                                                            InputDialog.InputType_t.NUMERIC);
            if (response.Item2.HasValue && response.Item2 == true)
            {
                double value;
                if (!double.TryParse(response.Item1, out value))
                    return;
                if (value > BPROP_MAX)
                    value = BPROP_MAX;
                else if (value < BPROP_MIN)
                    value = BPROP_MIN;
                sldBP.Value = value;
            }
        }

        /// <summary>
        /// Same flow, clamped to BDIF_MIN..BDIF_MAX.
        /// </summary>
        private void lblBD_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var response = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_SetBD"].ToString(),
                                                            Application.Current.Resources["UCS_HC_EnterGain"].ToString(), sldBD.Value.ToString(),
                                                            InputDialog.InputType_t.NUMERIC);
            if (response.Item2.HasValue && response.Item2 == true)
            {
                double value;
                if (!double.TryParse(response.Item1, out value))
                    return;
                if (value > BDIF_MAX)
                    value = BDIF_MAX;
                else if (value < BDIF_MIN)
                    value = BDIF_MIN;
                sldBD.Value = value;
            }
        }

        /// <summary>
        /// Same flow, clamped with the BPROP limits, which are also 0..200.
        /// </summary>
        private void lblBI_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var response = WindowControl.InputDialog(Application.Current.Resources["UCS_HC_SetBI"].ToString(),
                                                            Application.Current.Resources["UCS_HC_EnterGain"].ToString(), sldBI.Value.ToString(),
                                                            InputDialog.InputType_t.NUMERIC);
            if (response.Item2.HasValue && response.Item2 == true)
            {
                double value;
                if (!double.TryParse(response.Item1, out value))
                    return;
                if (value > BPROP_MAX)
                    value = BPROP_MAX;
                else if (value < BPROP_MIN)
                    value = BPROP_MIN;
                sldBI.Value = value;
            }
        }
        #endregion
    }
}
