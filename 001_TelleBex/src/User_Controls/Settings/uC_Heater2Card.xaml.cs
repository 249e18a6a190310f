/*
 * Shows one heater card's settings in a WPF panel and writes the edited values back to it.
 * Connect2Card keeps the card only if it is the heater card type, then DisplayFromCard fills every
 * control. Apply reads the controls on the UI dispatcher and stores them on the card. The type and
 * valve-mode combos are turned into card values by paired switch methods, and each pair must use
 * the same index order. Choosing another type loads default temperatures, gains and valve values,
 * but setting the combo from the card does not. RefreshDevMode shows or hides the advanced
 * sections based on a DevMode value.
 */
using LLCard = Obvavia.LLII_Core.Heater2Card;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TelleBex.Backend;
using TelleBex.UI_Classes;


namespace TelleBex.User_Controls.Settings {
    using Util = Obvavia.LLII_Core.Util; // inside the namespace: TelleBex.Util would hide it outside

    /// <summary>
    /// Interaction logic for uC_Heater2Card.xaml
    /// </summary>
    public partial class uC_Heater2Card : UserControl {
        /// <summary>
        /// Set only by Connect2Card. It stays null, or keeps the earlier card, when a card of
        /// another type is passed.
        /// </summary>
        private LLCard DisplayCard;
        /// <summary>
        /// RefreshDevMode compares this with DevMode.DevH2() to decide whether the three advanced
        /// sections get new visibilities.
        /// </summary>
        private uint _DevMode;
        /// <summary>
        /// SetTypeCombo sets this false while it changes the combo, so cboxType_SelectionChanged
        /// neither renames the description nor loads defaults.
        /// </summary>
        private bool typeUserChanged = true;
        /// <summary>
        /// Name of the type shown in the combo. If the description box still holds this exact text,
        /// a new type's name replaces it; text the user typed is kept.
        /// </summary>
        private string _CurrentDesc;

        public uC_Heater2Card() {
            InitializeComponent();
        }

        public Card Card {
            get {
                return DisplayCard;
            }
        }

        /// <summary>
        /// A card of any other type is ignored and nothing is redrawn.
        /// </summary>
        public void Connect2Card(Card TheCard) {
            if (TheCard is LLCard) {
                DisplayCard = (LLCard)TheCard;
                DisplayFromCard();
            }
        }

        public void DisplayFromCard() {
            if (DisplayCard == null)
                return;

            // Temperatures are kept in Celsius on the card and printed here in the user's units.
            stbDesc.TextContent = DisplayCard.Description.ToString();
            // SetTypeCombo also sets _CurrentDesc. Because typeUserChanged is false during the
            // call, the values filled in below are not replaced by defaults.
            SetTypeCombo();
            stbTarget.TextContent = Util.UnitConvert.PrintCelsiusToUnits(DisplayCard.TargetTemperature);
            stbHeaterMax.TextContent = Util.UnitConvert.PrintCelsiusToUnits(DisplayCard.MaxHeaterTemp);
            stbMaxDif.TextContent = Util.UnitConvert.PrintCelsiusToUnits(DisplayCard.MaxTempDif);
            sldP.Value = DisplayCard.Gains.P;
            sldI.Value = DisplayCard.Gains.I;
            sldD.Value = DisplayCard.Gains.D;
            txtVLow.Text = DisplayCard.VLow.ToString();
            txtVHigh.Text = DisplayCard.VHigh.ToString();
            txtVTime.Text = DisplayCard.VTime.ToString();
            chkVTTL.IsChecked = DisplayCard.VTTL;
            SetValveOnStateCombo();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the lambda on the UI thread and waits for it, so Apply can also
        /// be called from another thread. If a text box does not parse, the exception leaves the
        /// lambda before any card field is written.
        /// </summary>
        public string Apply() {
            ushort type=DisplayCard.Type;
            string desc=DisplayCard.Description;
            PID2 gains=DisplayCard.Gains;
            double vlow=DisplayCard.VLow;
            double vhigh=DisplayCard.VHigh;
            uint vtime=DisplayCard.VTime;
            bool vttl=DisplayCard.VTTL;
            int vmode=0;

            this.Dispatcher.Invoke(() => {
                type = Convert.ToUInt16(GetTypeFromCombo());
                desc = stbDesc.TextContent;
                gains.P = (float)sldP.Value;
                gains.I = (float)sldI.Value;
                gains.D = (float)sldD.Value;
                vlow=Convert.ToDouble(txtVLow.Text);
                vhigh=Convert.ToDouble(txtVHigh.Text);
                vtime=Convert.ToUInt32(txtVTime.Text);
                vttl=chkVTTL.IsChecked.GetValueOrDefault();
                vmode=cboxVMode.SelectedIndex;
            });

            // The card is written only after every conversion above has succeeded.
            DisplayCard.Type = type;
            DisplayCard.Description = desc;
            DisplayCard.TargetTemperature = stbTarget.CelsiusValue;
            DisplayCard.MaxHeaterTemp = stbHeaterMax.CelsiusValue;
            DisplayCard.MaxTempDif = stbMaxDif.CelsiusValue;
            DisplayCard.Gains = gains;
            DisplayCard.VLow = vlow;
            DisplayCard.VHigh = vhigh;
            DisplayCard.VTime = vtime;
            DisplayCard.VTTL = vttl;
            // The combo index read above sets both VMode and VOnState.
            ApplyValveOnStateCombo(vmode);
            // Returns the new description followed by the card's port in parentheses.
            return String.Format("{0} ({1})",
                DisplayCard.Description, DisplayCard.Port);
        }

        /// <summary>
        /// A card type that has no case here leaves the combo's selection unchanged.
        /// </summary>
        private void SetTypeCombo() {
            typeUserChanged = false;
            
            switch (DisplayCard.Type) {
            case (ushort)SubType_t.C_HEATER_SGL:
                cboxType.SelectedIndex = 0;
                break;
            case (ushort)SubType_t.C_HEATER_RSTAT:
                cboxType.SelectedIndex = 1;
                break;
            case (ushort)SubType_t.C_HEATER_DUAL:
                cboxType.SelectedIndex = 2;
                break;
            case (ushort)SubType_t.C_HEATER_OPEN_V:
                cboxType.SelectedIndex = 3;
                break;
            case (ushort)SubType_t.C_HEATER_CLAMP_V:
                cboxType.SelectedIndex = 4;
                break;
            }
            typeUserChanged = true;
            
            // If nothing is selected (index -1), GetTypeFromCombo falls back to the single heater,
            // so _CurrentDesc takes that type's name.
            _CurrentDesc = GetTypeFromCombo().ToDescription().ToString();
        }

        /// <summary>
        /// Indices 0 to 4 must match the order used in SetTypeCombo. Any other index, including -1,
        /// gives the single heater.
        /// </summary>
        private SubType_t GetTypeFromCombo() {
            switch (cboxType.SelectedIndex) {
            case 0:
                return SubType_t.C_HEATER_SGL;
            case 1:
                return SubType_t.C_HEATER_RSTAT;
            case 2:
                return SubType_t.C_HEATER_DUAL;
            case 3:
                return SubType_t.C_HEATER_OPEN_V;
            case 4:
                return SubType_t.C_HEATER_CLAMP_V;
            default:
                return SubType_t.C_HEATER_SGL;
            }
        }

        /// <summary>
        /// A type the user picks brings its defaults, and its name where the description was the old type's name
        /// </summary>
        private void cboxType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Example: the user switches single to dual. A description still equal to the single
            // type's name becomes the dual type's name, while a custom name stays. Defaults then
            // overwrites the temperatures, gains and valve fields.
            if (typeUserChanged) {
                string desc = GetTypeFromCombo().ToDescription();
                if (stbDesc.StringValue == _CurrentDesc)
                    stbDesc.TextContent = desc;
                _CurrentDesc = desc;
                Defaults();
            }
        }

        /// <summary>
        /// Index 0 means none, 1 means standard, and 2 to 5 mean TTL level with VOnState 1 to 4.
        /// TTL with any other VOnState shows 0. A VMode with no case here leaves the selection as
        /// it is.
        /// </summary>
        private void SetValveOnStateCombo() {
            switch (DisplayCard.VMode) {
            case ValveMode.MODE_NONE:
                cboxVMode.SelectedIndex = 0;
                break;
            case ValveMode.MODE_STANDARD:
                cboxVMode.SelectedIndex = 1;
                break;
            case ValveMode.MODE_TTL_LEVEL:
                switch(DisplayCard.VOnState) {
                case 1:
                    cboxVMode.SelectedIndex = 2;
                    break;
                case 2:
                    cboxVMode.SelectedIndex = 3;
                    break;
                case 3:
                    cboxVMode.SelectedIndex = 4;
                    break;
                case 4:
                    cboxVMode.SelectedIndex = 5;
                    break;
                default:
                    cboxVMode.SelectedIndex = 0;
                    break;
                }
                break;
            }
        }

        /// <summary>
        /// Inverse of SetValveOnStateCombo. Index -1 or above 5 leaves the card's VMode and
        /// VOnState unchanged.
        /// </summary>
        private void ApplyValveOnStateCombo(int mode) {
            switch (mode) {
            case 0:
                DisplayCard.VMode = ValveMode.MODE_NONE;
                DisplayCard.VOnState = 0;
                break;
            case 1:
                DisplayCard.VMode = ValveMode.MODE_STANDARD;
                DisplayCard.VOnState = 0;
                break;
            case 2:
                DisplayCard.VMode = ValveMode.MODE_TTL_LEVEL;
                DisplayCard.VOnState = 1;
                break;
            case 3:
                DisplayCard.VMode = ValveMode.MODE_TTL_LEVEL;
                DisplayCard.VOnState = 2;
                break;
            case 4:
                DisplayCard.VMode = ValveMode.MODE_TTL_LEVEL;
                DisplayCard.VOnState = 3;
                break;
            case 5:
                DisplayCard.VMode = ValveMode.MODE_TTL_LEVEL;
                DisplayCard.VOnState = 4;
                break;
            }

        }

        /// <summary>
        /// The three sections are updated only when the value differs from _DevMode. The advanced
        /// expander is shown for any nonzero value and collapsed for zero.
        /// </summary>
        public void RefreshDevMode() {
            uint data = DevMode.DevH2();
            if (data != _DevMode) {
                stkMaxC.Visibility = DevMode.GetDevH2Vis(Dev_H2_Set.Max_Current);
                stkPID.Visibility = DevMode.GetDevH2Vis(Dev_H2_Set.PID_Tick);
                stkDevValve.Visibility = DevMode.GetDevH2Vis(Dev_H2_Set.Valves);
            }

            if (data != 0)
                expAdvanced.Visibility = Visibility.Visible;
            else
                expAdvanced.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Loads 33, 65 and 40 °C, converted to display units, as the target, heater maximum and
        /// maximum difference. Gains depend on the selected type; for example, the clamp type gets
        /// P 13, I 0.09, D 5. With no selection, the single-heater gains 30, 0.07, 5 apply.
        /// </summary>
        public void Defaults() {
            stbTarget.TextContent = Util.UnitConvert.CelciusToUnits(33).ToString();
            stbHeaterMax.TextContent = Util.UnitConvert.CelciusToUnits(65).ToString();
            stbMaxDif.TextContent = Util.UnitConvert.CelciusToUnits(40).ToString();
            switch (GetTypeFromCombo()) {
            case SubType_t.C_HEATER_SGL:
            case SubType_t.C_HEATER_RSTAT:
            case SubType_t.C_HEATER_DUAL:
                sldP.Value = 30;
                sldI.Value = 0.07;
                sldD.Value = 5;
                break;
            case SubType_t.C_HEATER_OPEN_V:
                sldP.Value = 8;
                sldI.Value = 0.07;
                sldD.Value = 5;
                break;
            case SubType_t.C_HEATER_CLAMP_V:
                sldP.Value = 13;
                sldI.Value = 0.09;
                sldD.Value = 5;
                break;
            }
            txtVLow.Text = ((float)9).ToString();
            txtVHigh.Text = ((float)12).ToString();
            txtVTime.Text = "1000";
        }

        /// <summary>
        /// The dialog is prefilled with the current bath temperature. Only a true second item from
        /// the dialog triggers calibration, with the entered number narrowed to float.
        /// </summary>
        private void btnBathOffset_Click(object sender, RoutedEventArgs e) {
            try {
                Tuple<string, bool?> dialog = WindowControl.InputDialog(
                    Application.Current.Resources["UCS_H2C_SetBathOffset"].ToString(),
                    String.Format(Application.Current.Resources["UCS_H2C_EnterBathOffset"].ToString(), Obvavia.LLII_Core.Core.HeaterUnits()),
                    DisplayCard.BathTemp.ToString(),
                    InputDialog.InputType_t.NUMERIC);

                // Item2 is null when the dialog gives no answer, and GetValueOrDefault then treats
                // that as a cancel.
                if (dialog.Item2.GetValueOrDefault())
                    DisplayCard.CalibrateBathOffset((float)Convert.ToDouble(dialog.Item1));
            }
            catch (FormatException) {
                // Text that is not a number ends here, and the card is not changed.
                WindowControl.ErrorMessage(Application.Current.Resources["ErrorValidNumber"].ToString(), Application.Current.Resources["InvalidInput"].ToString());
            }
            catch (OverflowException) {
                // The message quotes double.MaxValue as the limit.
                WindowControl.ErrorMessage(String.Format(
                    Application.Current.Resources["ErrorLessThan"].ToString(),
                    double.MaxValue), Application.Current.Resources["InvalidInput"].ToString());
            }
        }

        /// <summary>
        /// The bath offset is zeroed only after the user confirms with Yes.
        /// </summary>
        private void btnResetBathOffset_Click(object sender, RoutedEventArgs e) {
            MessageBoxResult result = MessageBox.Show(
                Application.Current.Resources["UCS_H2C_AreYouSureReset"].ToString(),
                Application.Current.Resources["UCS_H2C_AreYouSure"].ToString(),
                MessageBoxButton.YesNo, MessageBoxImage.None);

            if (result == MessageBoxResult.Yes)
                DisplayCard.BathOffset = 0;
        }


        /// <summary>
        /// Lets only integer characters into fields that Apply parses as unsigned integers.
        /// </summary>
        private void TextBoxUInt_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            ValidationFunctions.CheckIsInt(e);
        }

        private void TextBoxDouble_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            ValidationFunctions.CheckIsNumeric(e);

            // Blocks a second decimal point. When the box already has a period and the typed text
            // is ".", marking the event handled stops that input.
            if ((ValidationFunctions.NumberOfPeriods((sender as TextBox).Text) != 0) && (e.Text == "."))
                e.Handled = true;
        }

        /// <summary>
        /// These handlers do nothing. Focus loss and label clicks trigger no validation or action
        /// in this class.
        /// </summary>
        private void txtTarget_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void txtHeaterMax_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void txtMaxDif_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void lblP_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        }

        private void lblI_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        }

        private void lblD_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
        }

        private void txtVLow_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void txtVHigh_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void txtVTime_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void txtMaxC_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }

        private void txtPIDTick_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
        }
    }
}
