/*
 * Shows one motion card's settings in a panel and writes edits back to the card. Connect2Card
 * accepts only a MotionCard and then fills the controls from it, ending with the objective and
 * condenser fields. Apply reads every control inside a dispatcher call, writes the values to the
 * card and, while the separate-condenser button is visible and a condenser is found, copies the
 * same motion values to the condenser before applying objective calibration. The typeUserChanged
 * flag is shared by the combo setters and the selection handlers, so that loading a card's type
 * does not trigger the defaults reset that a user's own choice causes.
 */
#region Using

using System;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using Obvavia.LLII_Core;
using System.ComponentModel;
using System.Windows.Input;
using Obvavia.LLII_Core.Util;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using MaterialDesignThemes.Wpf;
using TelleBex.User_Controls.Misc;
using TelleBex.Backend;
#endregion

namespace TelleBex.User_Controls.Settings
{
    public partial class uC_MotionCard : UserControl
    {
        /// <summary>
        /// Bounds that lblTop_PreviewMouseLeftButtonUp clamps typed input to: 60000 becomes 50000
        /// and 500 becomes 1000.
        /// </summary>
        private const int TOP_MIN = 1000;
        private const int TOP_MAX = 50000;
        private const int START_MIN = 1000;
        private const int START_MAX = 10000;

        /// <summary>
        /// Bounds for the acceleration dialog, e.g. a typed 5 becomes 10 and 2000 becomes 1000.
        /// </summary>
        private const ushort ACC_MIN = 10;
        private const ushort ACC_MAX = 1000;

        /// <summary>
        /// JSPEED, JSSPEED and JACC bounds are the clamps for the lblJSpeed, lblJSSpeed and lblJAcc
        /// dialogs.
        /// </summary>
        private const ushort JSPEED_MIN = 1;
        private const ushort JSPEED_MAX = 250;
        private const ushort JSSPEED_MIN = 1;
        private const ushort JSSPEED_MAX = 50;
        private const ushort JACC_MIN = 10;
        private const ushort JACC_MAX = 1000;

        private const byte CURRENT_STANDBY_MIN = 0;
        private const byte CURRENT_STANDBY_MAX = 255;

        private const byte CURRENT_RUN_MIN = 0;
        private const byte CURRENT_RUN_MAX = 255;

        private const int ZSCALE_MIN = 1;
        private const int ZSCALE_MAX = 10;
        private const ushort MODE_MIN = 0;
        private const ushort MODE_MAX = 2;

        /// <summary>
        /// The card being edited. Only Connect2Card sets it, so it stays null until a MotionCard is
        /// connected. Apply checks for null, but the other methods use it directly and need a
        /// connected card first.
        /// </summary>
        Obvavia.LLII_Core.MotionCard DisplayCard;

        private const ushort LOWL_MIN = 0;
        private const ushort LOWL_MAX = 20000;
        private const ushort HIGHL_MIN = 40000;
        private const ushort HIGHL_MAX = 65000;

        private const ushort PPL_MIN = 0;
        private const ushort PPL_MAX = 5;


        private const double UUX_MIN = -100.00;
        private const double UUX_MAX = 100.00;
        private const double UUY_MIN = -100.00;
        private const double UUY_MAX = 100.00;
        private const double UUZ_MIN = -100.00;
        private const double UUZ_MAX = 100.00;
        private const double OBJS_MIN = 1;

        /// <summary>
        /// Upper clamp for the objective-change speed dialog. Defaults also assigns this value to
        /// sldTop for several card types, which gives them a top speed of 30000.
        /// </summary>
        private const double OBJS_MAX = 30000;

        /// <summary>
        /// Dev-mode value that RefreshDevMode compares the current one against. As a field it
        /// starts at 0, so any nonzero mode counts as different.
        /// </summary>
        private uint _DevMode;


        /// <summary>
        /// The one Z-focus calibration window; btnCalibrateZFocus_Click closes an open one before
        /// creating the next.
        /// </summary>
        private TelleBex.Windows.WinZCalibrate winZCal;
        /// <summary>
        /// True except while SetTypeCombo or SetStageTypeCombo are setting the combos. The
        /// selection handlers only reset values while it is true.
        /// </summary>
        bool typeUserChanged = true;

        /// <summary>
        /// Description of the type selected in cboxType. A type change replaces stbDesc only when
        /// the text still equals this, so a description the user typed survives.
        /// </summary>
        private string _CurrentDesc;
     
        public uC_MotionCard()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Exposes the edited card as its base type; null until Connect2Card has received a
        /// MotionCard.
        /// </summary>
        public Obvavia.LLII_Core.Card Card
        {
            get { return DisplayCard; }
        }

        /// <summary>
        /// Any other Card kind is ignored, which leaves both DisplayCard and the controls
        /// unchanged.
        /// </summary>
        public void Connect2Card(Obvavia.LLII_Core.Card TheCard)
        {
            if (TheCard is Obvavia.LLII_Core.MotionCard)
            {
                DisplayCard = (Obvavia.LLII_Core.MotionCard)TheCard;
                SetUIValuesFromCard();
            }
        }

        /// <summary>
        /// Copies the card into the controls. The type combos are set first through their setters,
        /// which clear typeUserChanged; otherwise their selection handlers would run Defaults and
        /// could replace the description loaded just above.
        /// </summary>
        public void SetUIValuesFromCard()
        {
            stbDesc.TextContent = DisplayCard.Description;
            SetTypeCombo();
            SetStageTypeCombo();
            lblVersion.Content = DisplayCard.Version.ToString();

            sldTop.Value = DisplayCard.TopSpeed;

            stbFirst.TextContent = DisplayCard.First.ToString();
            sldAcc.Value = DisplayCard.Acceleration;

            // Shows or hides the Z-scale and approach panels for the card's stored type.
            SetUIForCardType((SubType_t)DisplayCard.Type);

            stbZScale.TextContent = DisplayCard.ZScale.ToString();

            stbUUX.TextContent = DisplayCard.UUX.ToString();
            // The sign of each user-unit value drives its checkbox: a positive value checks it,
            // zero or negative unchecks it. For example, UUX -5.12 leaves chkARX unchecked.
            if (DisplayCard.UUX > 0)
                chkARX.IsChecked = true;
            else
                chkARX.IsChecked = false;

            stbUUY.TextContent = DisplayCard.UUY.ToString();
            if (DisplayCard.UUY > 0)
                chkARY.IsChecked = true;
            else
                chkARY.IsChecked = false;

            stbUUZ.TextContent = DisplayCard.UUZ.ToString();
            if (DisplayCard.UUZ > 0)
                chkARZ.IsChecked = true;
            else
                chkARZ.IsChecked = false;
            chkAutoAngle.IsChecked = DisplayCard.AutoAngle;

            stbRun.TextContent = DisplayCard.Current.Run.ToString();
            stbStandby.TextContent = DisplayCard.Current.Standby.ToString();

            stbLowl.TextContent = DisplayCard.Lowl.ToString();
            stbHighl.TextContent = DisplayCard.Highl.ToString();

            sldJSpeed.Value = DisplayCard.JSpeed;
            sldJSSpeed.Value = DisplayCard.JSSpeed;
            sldJAcc.Value = DisplayCard.JAcc;

            // PPL is narrowed to a byte for the map control, and Apply widens it back to ushort.
            pplMap.PPL = (byte)DisplayCard.PPL;
            pplMap.XReversed = DisplayCard.RX;
            pplMap.YReversed = DisplayCard.RY;
            pplMap.ZReversed = DisplayCard.RZ; 
            // The four known TTLA strings map to indexes 0 to 3. Any other string selects index 4
            // and goes into txtOther, e.g. "HOME" gives index 4 with txtOther "HOME". Apply maps
            // these back the same way.
            switch (DisplayCard.TTLA)
            {
                case "GOTO":
                    cboTTL.SelectedIndex = 0;
                    break;
                case "STEP":
                    cboTTL.SelectedIndex = 1;
                    break;
                case "STOP":
                    cboTTL.SelectedIndex = 2;
                    break;
                case "SAVE":
                    cboTTL.SelectedIndex = 3;
                    break;
                default:
                    cboTTL.SelectedIndex = 4;
                    txtOther.Text = DisplayCard.TTLA;
                    break;
            }
            // The objective and condenser fields are loaded last, after the main values.
            SetUIValuesFromCondenserCard();
        }

        /// <summary>
        /// FindCondensor runs first so that Condenser is current before the button's visibility
        /// depends on it. Lift and focus displacement are stored in microns and are printed in
        /// display units.
        /// </summary>
        public void SetUIValuesFromCondenserCard()
        {
            DisplayCard.FindCondensor();
            sldObjs.Value = DisplayCard.ObjChangeSpeed;
            stbOBJL.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.ObjLift1);
            stbOBJFD.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.ObjFocusDisp);
            if (DisplayCard.Condenser != null)
                btnSeparateCondenser.Visibility = Visibility.Visible;
            else
                btnSeparateCondenser.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Two independent groups of types. A type may fall in neither group; ASI_Stage, for
        /// example, hides both the Z-scale and the approach panels.
        /// </summary>
        private void SetUIForCardType(SubType_t type)
        {
            if (type == SubType_t.NullMotionCard ||
                 type == SubType_t.LUDL_MAC5000 ||
                 type == SubType_t.PrioSMC ||
                 type == SubType_t.NikonRev1 ||
                 type == SubType_t.NikonRev5 ||
                 type == SubType_t.YangTiger ||
                 type == SubType_t.LUDL_5MCZ ||
                 type == SubType_t.YangZZ_ZFocus ||
                 type == SubType_t.DaheMotorizedSlider ||
                 type == SubType_t.ASI_XFocus
                )
            {
                stpnlZScale.Visibility = Visibility.Visible;
                btnCalibrateZFocus.Visibility = Visibility.Visible;
            }
            else
            {
                stpnlZScale.Visibility = Visibility.Collapsed;
                btnCalibrateZFocus.Visibility = Visibility.Collapsed;
            }

            // The approach panel is shown only for these types.
            if (type == SubType_t.NikonRev3 || type == SubType_t.ASI_ObjectiveTurret || type == SubType_t.YangZZ_ObjRevolver || type == SubType_t.RZICube || type == SubType_t.YangZZ_ObjRevolverDual)
            {
                stkApproach.Visibility = Visibility.Visible;
            }
            else
            {
                stkApproach.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The per-section visibility is recomputed only when the current mode differs from
        /// _DevMode. The advanced panel shows for any nonzero mode and hides for 0.
        /// </summary>
        public void RefreshDevMode()
        {
            uint uuDevMode = DevMode.DevM1();
            if (uuDevMode != _DevMode)
            {
                stkLimits.Visibility = DevMode.GetDevM1Vis(Dev_M1_Set.Limits);
                stkCurrents.Visibility = DevMode.GetDevM1Vis(Dev_M1_Set.Currents);
                stkFirst.Visibility = DevMode.GetDevM1Vis(Dev_M1_Set.First);
                stkUU.Visibility = DevMode.GetDevM1Vis(Dev_M1_Set.User_Units);
            }
            if (uuDevMode == 0)
            {
                stkAdvanced.Visibility = Visibility.Collapsed;
                return;
            }
            stkAdvanced.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Maps the combo position to a type. The read goes through Dispatcher.Invoke so callers on
        /// other threads can use it; from the UI thread it runs directly. Index -1 (no selection)
        /// or anything past 14 gives NullMotionCard. This order must match SetTypeCombo case for
        /// case.
        /// </summary>
        public SubType_t GetTypeFromCombo()
        {
            int index = -1;
            this.Dispatcher.Invoke(new Action(() =>
            {
                index = cboxType.SelectedIndex;
            }));
            switch (index)
            {
                case 0:
                    return SubType_t.NullMotionCard;
                case 1:
                    return SubType_t.LUDL_MAC5000;
                case 2:
                    return SubType_t.PrioSMC;
                case 3:
                    return SubType_t.NikonRev1;
                case 4:
                    return SubType_t.NikonRev3;
                case 5:
                    return SubType_t.NikonRev5;
                case 6:
                    return SubType_t.YangTiger;
                case 7:
                    return SubType_t.YangZZ_ObjRevolver;
                case 8:
                    return SubType_t.LUDL_5MCZ;
                case 9:
                    return SubType_t.YangZZ_ZFocus;
                case 10:
                    return SubType_t.ASI_Stage;
                case 11:
                    return SubType_t.Condensor;
                case 12:
                    return SubType_t.DaheMotorizedSlider;
                case 13:
                    return SubType_t.MCL_NanoF;
                case 14:
                    return SubType_t.RZICube;
                default:
                    return SubType_t.NullMotionCard;
            }
        }

        /// <summary>
        /// Inverse of GetTypeFromCombo. A stored type with no case here leaves the current
        /// selection as it was, and _CurrentDesc then takes that selection's description.
        /// </summary>
        private void SetTypeCombo()
        {
            // Stops cboxType_SelectionChanged from running Defaults and rewriting the description
            // while a loaded card's type is being shown.
            typeUserChanged = false;
            switch ((SubType_t)DisplayCard.Type)
            {
                case SubType_t.NullMotionCard:
                    cboxType.SelectedIndex = 0;
                    break;
                case SubType_t.LUDL_MAC5000:
                    cboxType.SelectedIndex = 1;
                    break;
                case SubType_t.PrioSMC:
                    cboxType.SelectedIndex = 2;
                    break;
                case SubType_t.NikonRev1:
                    cboxType.SelectedIndex = 3;
                    break;
                case SubType_t.NikonRev3:
                    cboxType.SelectedIndex = 4;
                    break;
                case SubType_t.NikonRev5:
                    cboxType.SelectedIndex = 5;
                    break;
                case SubType_t.YangTiger:
                    cboxType.SelectedIndex = 6;
                    break;
                case SubType_t.YangZZ_ObjRevolver:
                    cboxType.SelectedIndex = 7;
                    break;
                case SubType_t.LUDL_5MCZ:
                    cboxType.SelectedIndex = 8;
                    break;
                case SubType_t.YangZZ_ZFocus:
                    cboxType.SelectedIndex = 9;
                    break;
                case SubType_t.ASI_Stage:
                    cboxType.SelectedIndex = 10;
                    break;
                case SubType_t.Condensor:
                    cboxType.SelectedIndex = 11;
                    break;
                case SubType_t.DaheMotorizedSlider:
                    cboxType.SelectedIndex = 12;
                    break;
                case SubType_t.MCL_NanoF:
                    cboxType.SelectedIndex = 13;
                    break;
                case SubType_t.RZICube:
                    cboxType.SelectedIndex = 14;
                    break;
            }
            // Restored before _CurrentDesc is set, so later user selections are handled again.
            typeUserChanged = true;
            // Records the name that stbDesc is compared with on the next type change.
            _CurrentDesc = GetTypeFromCombo().ToDescription().ToString();
        }

        /// <summary>
        /// Reads SelectedIndex without a dispatcher call, so it must run on the UI thread; Apply
        /// and Defaults call it there. No selection falls back to ASI_Stage.
        /// </summary>
        public SubType_t GetStageTypeFromCombo()
        {
            switch (cboxStageType.SelectedIndex)
            {
                case 0:
                    return SubType_t.ASI_Stage;
                case 1:
                    return SubType_t.LUDL_MAC5000;
                case 2:
                    return SubType_t.PrioSMC;
                case 3:
                    return SubType_t.LUDL_5MCZ;
                case 4:
                    return SubType_t.YangZZ_ZFocus;
                case 5:
                    return SubType_t.DaheMotorizedSlider;
                default:
                    return SubType_t.ASI_Stage;
            }
        }

        /// <summary>
        /// Sets the stage combo from the card's SubType. Any subtype not listed selects index 0,
        /// which is ASI_Stage.
        /// </summary>
        private void SetStageTypeCombo()
        {
            typeUserChanged = false;
            
            switch ((SubType_t)DisplayCard.SubType)
            {
                case SubType_t.ASI_Stage:
                    cboxStageType.SelectedIndex = 0;
                    break;
                case SubType_t.LUDL_MAC5000:
                    cboxStageType.SelectedIndex = 1;
                    break;
                case SubType_t.PrioSMC:
                    cboxStageType.SelectedIndex = 2;
                    break;
                case SubType_t.LUDL_5MCZ:
                    cboxStageType.SelectedIndex = 3;
                    break;
                case SubType_t.YangZZ_ZFocus:
                    cboxStageType.SelectedIndex = 4;
                    break;
                case SubType_t.DaheMotorizedSlider:
                    cboxStageType.SelectedIndex = 5;
                    break;
                default:
                    cboxStageType.SelectedIndex = 0;
                    break;
            }
            typeUserChanged = true;
        }

        public event EventHandler<TypeChangedEventArgs> TypeChanged;

        /// <summary>
        /// The stage-type choice is offered only when the main type is ASI_Stage.
        /// </summary>
        private void StageTypeVisibility()
        {
            if (GetTypeFromCombo() == SubType_t.ASI_Stage)
                stkStageType.Visibility = Visibility.Visible;
            else
                stkStageType.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Starts each local from the card's current value, then overwrites all of them inside one
        /// dispatcher call, so the controls are read on the UI thread and the card is written
        /// afterwards on the caller's thread. Returns "Description (Port)" for a connected card, or
        /// "Card" when none is connected.
        /// </summary>
        public string Apply()
        {
            if (DisplayCard != null)
            {
                ushort type = DisplayCard.Type;
                ushort subtype = DisplayCard.SubType;
                string desc = DisplayCard.Description;
                ushort top = DisplayCard.TopSpeed;
                ushort first = DisplayCard.First;
                ushort acc = DisplayCard.Acceleration;
                ushort zs = DisplayCard.ZScale;
                double uux = DisplayCard.UUX;
                double uuy = DisplayCard.UUY;
                double uuz = DisplayCard.UUZ;
                Current_Type current = DisplayCard.Current;
                ushort highl = DisplayCard.Highl;
                ushort lowl = DisplayCard.Lowl;
                ushort jspeed = DisplayCard.JSpeed;
                ushort jsspeed = DisplayCard.JSSpeed;
                ushort jacc = DisplayCard.JAcc;
                string ttla = DisplayCard.TTLA;
                bool separate = false;

                this.Dispatcher.Invoke(new Action(() =>
                {
                    type = (ushort)GetTypeFromCombo();
                    subtype = (ushort)GetStageTypeFromCombo();
                    desc = stbDesc.TextContent;
                    // Slider values are truncated by the cast, e.g. 1234.7 becomes 1234.
                    top = (ushort)sldTop.Value;
                    first = stbFirst.Micron16;
                    acc = (ushort)sldAcc.Value;
                    // Convert.ToUInt16 throws FormatException on non-numeric text and
                    // OverflowException above 65535, and no card value has been written when it
                    // does.
                    zs = System.Convert.ToUInt16(stbZScale.TextContent);
                    uux = stbUUX.MicronValue;
                    uuy = stbUUY.MicronValue;
                    uuz = stbUUZ.MicronValue;
                    // The run and standby currents must each parse as 0 to 255, or Convert.ToByte
                    // throws before the card is changed.
                    current = new Current_Type(System.Convert.ToByte(stbRun.TextContent), System.Convert.ToByte(stbStandby.TextContent));
                    lowl = stbLowl.Micron16;
                    highl = stbHighl.Micron16;
                    jspeed = (ushort)sldJSpeed.Value;
                    jsspeed = (ushort)sldJSSpeed.Value;
                    jacc = (ushort)sldJAcc.Value;
                    // Inverse of the TTLA switch in SetUIValuesFromCard; index 4 or no selection
                    // takes the free text in txtOther.
                    if (cboTTL.SelectedIndex == 0)
                        ttla = "GOTO";
                    else if (cboTTL.SelectedIndex == 1)
                        ttla = "STEP";
                    else if (cboTTL.SelectedIndex == 2)
                        ttla = "STOP";
                    else if (cboTTL.SelectedIndex == 3)
                        ttla = "SAVE";
                    else
                        ttla = txtOther.Text;
                    // The button is visible only after a condenser was found and before
                    // SeperateCondenser hides it, so a separated condenser stops receiving copies.
                    separate = btnSeparateCondenser.Visibility == Visibility.Visible;
                }));

                DisplayCard.Type = type;
                DisplayCard.SubType = subtype;
                DisplayCard.Description = desc;
                DisplayCard.TopSpeed = top;
                DisplayCard.First = first;
                DisplayCard.Acceleration = acc;
                DisplayCard.ZScale = zs;
                DisplayCard.UUX = uux;
                DisplayCard.UUY = uuy;
                DisplayCard.UUZ = uuz;
                DisplayCard.Current = current;
                DisplayCard.Lowl = lowl;
                DisplayCard.Highl = highl;
                DisplayCard.JSpeed = jspeed;
                DisplayCard.JSSpeed = jsspeed;
                DisplayCard.JAcc = jacc;
                // PPL and the reverse flags come straight from pplMap rather than from the
                // dispatcher snapshot.
                DisplayCard.PPL = (ushort)pplMap.PPL;
                DisplayCard.RX = pplMap.XReversed;
                DisplayCard.RY = pplMap.YReversed;
                DisplayCard.RZ = pplMap.ZReversed; 
                DisplayCard.TTLA = ttla;

                // The condenser is looked up again before copying. It gets the Condensor type and
                // this card's motion values, but keeps its own Description and SubType.
                DisplayCard.FindCondensor();
                MotionCard condensor = DisplayCard.Condenser as MotionCard;
                if (condensor != null && separate)
                {
                    condensor.Type = (ushort)SubType_t.Condensor;
                    condensor.TopSpeed = top;
                    condensor.First = first;
                    condensor.Acceleration = acc;
                    condensor.ZScale = zs;
                    condensor.UUX = uux;
                    condensor.UUY = uuy;
                    condensor.UUZ = uuz;
                    condensor.Current = current;
                    condensor.Lowl = lowl;
                    condensor.Highl = highl;
                    condensor.JSpeed = jspeed;
                    condensor.JSSpeed = jsspeed;
                    condensor.JAcc = jacc;
                    condensor.PPL = (ushort)pplMap.PPL;
                    condensor.RX = pplMap.XReversed;
                    condensor.RY = pplMap.YReversed;
                    condensor.RZ = pplMap.ZReversed; 
                    condensor.TTLA = ttla;
                }
                // Runs after the main values are written, so its sign check sees the new UUZ.
                ApplyObjectiveCalibration();
                return string.Format("{0} ({1})", DisplayCard.Description, DisplayCard.Port);
            }
            return "Card";
        }

        /// <summary>
        /// Writes the objective change speed and passes lift and focus displacement to the card.
        /// The lift is negated when UUZ is positive, e.g. UUZ 6.4 with lift 500 sends -500. Apply
        /// and btnObjCalibrate_Click both call this.
        /// </summary>
        public void ApplyObjectiveCalibration()
        {
            double lift = DisplayCard.ObjLift1;
            double fd = DisplayCard.ObjFocusDisp;
            double speed = DisplayCard.ObjChangeSpeed;
            this.Dispatcher.Invoke(new Action(() =>
            {
                lift = stbOBJL.MicronValue;
                fd = stbOBJFD.MicronValue;
                if (DisplayCard.UUZ > 0)
                    lift *= -1;
                speed = sldObjs.Value;
            }));
            DisplayCard.ObjChangeSpeed = speed;
            DisplayCard.SetObjectiveCalibration(lift, fd);
        }

        /// <summary>
        /// Resets the controls for the selected type but does not write to the card until Apply.
        /// The AR checkboxes are cleared first. Each type the combo can return has a case, and the
        /// values shared by all types are set after the switch.
        /// </summary>
        public void Defaults()
        {
            chkARX.IsChecked = false;
            chkARY.IsChecked = false;
            chkARZ.IsChecked = false;
            SubType_t type = GetTypeFromCombo();
            switch (type)
            {

                case SubType_t.NullMotionCard:
                case SubType_t.LUDL_MAC5000:
                case SubType_t.PrioSMC:
                case SubType_t.NikonRev1:
                case SubType_t.YangZZ_ZFocus:

                    sldTop.Value = (double)40000;
                    stbRun.TextContent = "200";
                    stbStandby.TextContent = "100";
                    stbUUX.TextContent = ((float)-5.12).ToString();
                    stbUUY.TextContent = ((float)-5.12).ToString();
                    stbUUZ.TextContent = ((float)-5.12).ToString();
                    sldJSpeed.Value = (double)100;

                    break;
                case SubType_t.NikonRev3:
                case SubType_t.NikonRev5:
                case SubType_t.YangTiger:
                case SubType_t.RZICube:
                    sldTop.Value = OBJS_MAX;
                    stbRun.TextContent = "230";
                    stbStandby.TextContent = "175";
                    stbUUX.TextContent = ((float)-6.4f).ToString();
                    stbUUY.TextContent = ((float)-6.4f).ToString();
                    stbUUZ.TextContent = ((float)-6.4f).ToString();
                    sldJSpeed.Value = (double)100;
                    break;
                case SubType_t.YangZZ_ObjRevolver:
                    sldTop.Value = OBJS_MAX;
                    stbRun.TextContent = "230";
                    stbStandby.TextContent = "220";
                    stbUUX.TextContent = ((float)-6.4f).ToString();
                    stbUUY.TextContent = ((float)-6.4f).ToString();
                    stbUUZ.TextContent = ((float)-6.4f).ToString();
                    sldJSpeed.Value = (double)100;
                    break;
                case SubType_t.LUDL_5MCZ:
                    sldTop.Value = (double)40000;
                    stbRun.TextContent = "200";
                    stbStandby.TextContent = "125";
                    stbUUX.TextContent = ((float)-4.032).ToString();
                    stbUUY.TextContent = ((float)-4.032).ToString();
                    stbUUZ.TextContent = ((float)-5.12).ToString();
                    sldJSpeed.Value = (double)100;
                    break;
                // For a stage type, UUZ is fixed and UUX/UUY depend on the stage subtype. Each of
                // the six subtypes GetStageTypeFromCombo returns is in one of the two lists, e.g.
                // PrioSMC gives -5.12 and ASI_Stage gives -4.032.
                case SubType_t.ASI_Stage:
                case SubType_t.DaheMotorizedSlider:
                    {
                        sldTop.Value = (double)20000;
                        stbRun.TextContent = "200";
                        stbStandby.TextContent = "125";
                        stbUUZ.TextContent = ((float)-6.4f).ToString();
                        sldJSpeed.Value = (double)20;
                        SubType_t subType = GetStageTypeFromCombo();
                        if (subType == SubType_t.LUDL_MAC5000 || subType == SubType_t.PrioSMC || subType == SubType_t.YangZZ_ZFocus)
                        {
                            stbUUX.TextContent = ((float)-5.12).ToString();
                            stbUUY.TextContent = ((float)-5.12).ToString();
                        }
                        else if (subType == SubType_t.LUDL_5MCZ || subType == SubType_t.ASI_Stage || subType == SubType_t.DaheMotorizedSlider)
                        {
                            stbUUX.TextContent = ((float)-4.032).ToString();
                            stbUUY.TextContent = ((float)-4.032).ToString();
                        }
                        break;
                    }
                // The condenser is the one type whose default Z value is positive, with chkARZ
                // checked to match.
                case SubType_t.Condensor:
                    sldTop.Value = (double)20000;
                    stbRun.TextContent = "200";
                    stbStandby.TextContent = "125";
                    stbUUX.TextContent = ((float)-4.032).ToString();
                    stbUUY.TextContent = ((float)-4.032).ToString();
                    stbUUZ.TextContent = 6.4f.ToString();
                    chkARZ.IsChecked = true;
                    sldJSpeed.Value = (double)20;
                    break;
                case SubType_t.MCL_NanoF:
                    sldTop.Value = OBJS_MAX;
                    stbRun.TextContent = "230";
                    stbStandby.TextContent = "175";
                    stbUUX.TextContent = ((float)-6.4f).ToString();
                    stbUUY.TextContent = ((float)-6.4f).ToString();
                    stbUUZ.TextContent = ((float)-6.4f).ToString();
                    sldJSpeed.Value = (double)20;
                    break;
            }
            
            // Values shared by every type. TTL goes back to GOTO, and pplMap gets all three axes
            // reversed with PPL 0.
            stbLowl.TextContent = "10000";
            stbHighl.TextContent = "60000";
            stbFirst.TextContent = "5000";
            txtOther.Text = "GOTO";
            cboTTL.SelectedIndex = 0;
            sldAcc.Value = (double)500;
            sldObjs.Value = (double)10000;
            sldJAcc.Value = (double)500;
            sldJSSpeed.Value = (double)2;
            stbZScale.TextContent = "1";
            pplMap.XReversed = true; 
            pplMap.YReversed = true;
            pplMap.ZReversed = true; 
            pplMap.PPL = 0;
        }
        private void lblTop_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tuple<string, bool?> result;
            result = WindowControl.InputDialog((string)Application.Current.Resources["UCS_MC_SetTopSpeed"], (string)Application.Current.Resources["UCS_MC_EnterTop"], sldTop.Value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (result.Item2 == true)
            {
                double val = Convert.ToDouble(result.Item1);
                if (val > TOP_MAX)
                    val = TOP_MAX;
                else if (val < TOP_MIN)
                    val = TOP_MIN;
                sldTop.Value = val;
            }
        }

        /// <summary>
        /// Same pattern for acceleration, clamped to 10 to 1000.
        /// </summary>
        private void lblAcc_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tuple<string, bool?> result;
            result = WindowControl.InputDialog((string)Application.Current.Resources["UCS_MC_SetAcc"], (string)Application.Current.Resources["UCS_MC_EnterAcc"], sldAcc.Value.ToString(), InputDialog.InputType_t.NUMERIC);

            if (result.Item2 == true)
            {
                double val = Convert.ToDouble(result.Item1);
                if (val > ACC_MAX)
                    val = ACC_MAX;
                else if (val < ACC_MIN)
                    val = ACC_MIN;
                sldAcc.Value = val;
            }
        }


        /// <summary>
        /// Same pattern for JSpeed, clamped to 1 to 250.
        /// </summary>
        private void lblJSpeed_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tuple<string, bool?> result;
            result = WindowControl.InputDialog((string)Application.Current.Resources["UCS_MC_SetFastSens"], (string)Application.Current.Resources["UCS_MC_EnterSens"], sldJSpeed.Value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (result.Item2 == true)
            {
                double val = Convert.ToDouble(result.Item1);
                if (val > JSPEED_MAX)
                    val = JSPEED_MAX;
                else if (val < JSPEED_MIN)
                    val = JSPEED_MIN;
                sldJSpeed.Value = val;
            }
        }

        /// <summary>
        /// Same pattern for JSSpeed, clamped to 1 to 50.
        /// </summary>
        private void lblJSSpeed_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tuple<string, bool?> result;
            result = WindowControl.InputDialog((string)Application.Current.Resources["UCS_MC_SetSlowSens"], (string)Application.Current.Resources["UCS_MC_EnterSens"], sldJSSpeed.Value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (result.Item2 == true)
            {
                double val = Convert.ToDouble(result.Item1);
                if (val > JSSPEED_MAX)
                    val = JSSPEED_MAX;
                else if (val < JSSPEED_MIN)
                    val = JSSPEED_MIN;
                sldJSSpeed.Value = val;
            }
        }

        /// <summary>
        /// Same pattern for JAcc, reusing the acceleration prompts and clamped to 10 to 1000.
        /// </summary>
        private void lblJAcc_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tuple<string, bool?> result;
            result = WindowControl.InputDialog((string)Application.Current.Resources["UCS_MC_SetAcc"], (string)Application.Current.Resources["UCS_MC_EnterAcc"], sldJAcc.Value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (result.Item2 == true)
            {
                double val = Convert.ToDouble(result.Item1);
                if (val > JACC_MAX)
                    val = JACC_MAX;
                else if (val < JACC_MIN)
                    val = JACC_MIN;
                sldJAcc.Value = val;
            }
        }

        /// <summary>
        /// Same pattern for objective change speed, clamped to 1 to 30000.
        /// </summary>
        private void lblObjs_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tuple<string, bool?> result;
            result = WindowControl.InputDialog((string)Application.Current.Resources["UCS_MC_SetObjSpeed"], (string)Application.Current.Resources["UCS_MC_EnterObjSpeed"], sldObjs.Value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (result.Item2 == true)
            {
                double val = Convert.ToDouble(result.Item1);
                if (val > OBJS_MAX)
                    val = OBJS_MAX;
                else if (val < OBJS_MIN)
                    val = OBJS_MIN;
                sldObjs.Value = val;
            }
        }


        private void cbxARX_Checked(object sender, RoutedEventArgs e)
        {
            stbUUX.TextContent = Math.Abs(Convert.ToDouble(stbUUX.TextContent)).ToString();            
        }

        private void cbxARX_Unchecked(object sender, RoutedEventArgs e)
        {
            stbUUX.TextContent = (-Math.Abs(Convert.ToDouble(stbUUX.TextContent))).ToString();            
        }


        /// <summary>
        /// Same sign rule for Y.
        /// </summary>
        private void cbxARY_Checked(object sender, RoutedEventArgs e)
        {
            stbUUY.TextContent = Math.Abs(Convert.ToDouble(stbUUY.TextContent)).ToString();            
        }

        private void cbxARY_Unchecked(object sender, RoutedEventArgs e)
        {
            stbUUY.TextContent = (-Math.Abs(Convert.ToDouble(stbUUY.TextContent))).ToString();            
        }


        /// <summary>
        /// Same sign rule for Z.
        /// </summary>
        private void cbxARZ_Checked(object sender, RoutedEventArgs e)
        {
            stbUUZ.TextContent = Math.Abs(Convert.ToDouble(stbUUZ.TextContent)).ToString();            
        }

        private void cbxARZ_Unchecked(object sender, RoutedEventArgs e)
        {
            stbUUZ.TextContent = (-Math.Abs(Convert.ToDouble(stbUUZ.TextContent))).ToString();            
        }

        /// <summary>
        /// Index 4 is the free-text choice, so txtOther shows only then. The null check covers
        /// selection changes that arrive before txtOther exists.
        /// </summary>
        private void cboTTL_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (txtOther == null)
                return;
            if (cboTTL.SelectedIndex == 4)
            {
                txtOther.Visibility = Visibility.Visible;
                return;
            }
            txtOther.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// A stage subtype the user picks reloads the defaults, which use it for the UUX/UUY
        /// values; a change made by SetStageTypeCombo does not.
        /// </summary>
        private void cboxSubType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (typeUserChanged)
            {
                Defaults();
            }
        }

        /// <summary>
        /// A type the user picks brings its defaults and options, and its name where the description was the old type's name
        /// </summary>
        private void cboxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Panel visibility is updated before Defaults runs. For ASI_Stage, Defaults reads the
            // stage combo that StageTypeVisibility has just made visible.
            if (typeUserChanged)
            {
                string desc = GetTypeFromCombo().ToDescription();
                // For example, if the description still reads the old type's name, it becomes the
                // new type's name; a custom description is kept, but _CurrentDesc still moves to
                // the new name.
                if (stbDesc.StringValue == _CurrentDesc)
                    stbDesc.TextContent = desc;
                _CurrentDesc = desc;
                SetUIForCardType(GetTypeFromCombo());
                StageTypeVisibility();
                Defaults();
            }
        }

        /// <summary>
        /// Two-step wizard. The Z position is read when each prompt is confirmed, and the first
        /// minus the second becomes the focus displacement, e.g. 1200 then 1000 gives "200", which
        /// is applied at once. Cancel at either prompt changes nothing.
        /// </summary>
        private void btnObjCalibrate_Click(object sender, RoutedEventArgs e)
        {

            Core.Log("MOC Window Calibration Start");
            MessageBoxResult result = MessageBox.Show(
                (string)Application.Current.Resources["UCS_MC_OBJCal_M1"],
                (string)Application.Current.Resources["UCS_MC_OBJCal_T1"],
                MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                Core.Log("MOC Window Calibration 1");
                double pos = DisplayCard.Position.Z;
                result = MessageBox.Show(
                    (string)Application.Current.Resources["UCS_MC_OBJCal_M2"],
                    (string)Application.Current.Resources["UCS_MC_OBJCal_T2"],
                    MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    Core.Log("MOC Window Calibration 2");
                    double pos2 = DisplayCard.Position.Z;
                    stbOBJFD.TextContent = (pos - pos2).ToString();
                    ApplyObjectiveCalibration();
                }
            }

        }

        /// <summary>
        /// Any still-open calibration window is closed on its own dispatcher, then a new one is
        /// connected to this card and brought to the front.
        /// </summary>
        private void btnCalibrateZFocus_Click(object sender, RoutedEventArgs e)
        {
            if ((winZCal != null) && (!winZCal.WindowClosed()))
                winZCal.Dispatcher.Invoke(new Action(() =>
                {
                    winZCal.Close();
                }));
                
            winZCal = new Windows.WinZCalibrate();
            winZCal.Dispatcher.Invoke(new Action(() =>
            {
                winZCal.Connect2Card(DisplayCard);
                winZCal.Show();
                winZCal.Activate();
            }));
        }

        /// <summary>
        /// CalibrateAngle runs only after OK, and the completion message appears after it returns.
        /// </summary>
        private void btnCalibrateAngleSensor_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show((string)Application.Current.Resources["UCS_MC_ACalWiz_M1"],
                (string)Application.Current.Resources["UCS_MC_ACalWiz_T"], MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                DisplayCard.CalibrateAngle();
                MessageBox.Show((string)Application.Current.Resources["UCS_MC_ACalWiz_F"],
                (string)Application.Current.Resources["UCS_MC_ACalWiz_T"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Raised with the condenser card so that a listener can present it on its own.
        /// </summary>
        public event EventHandler<UI_Classes.CardChangedEventArgs> SeparateCondenser;

        /// <summary>
        /// The button is hidden asynchronously so that later Apply calls stop copying motion values
        /// to the condenser. The condenser is then looked up again, and the event carries it, which
        /// is null when none is found.
        /// </summary>
        private void SeperateCondenser()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                btnSeparateCondenser.Visibility = Visibility.Collapsed;
            }));
            DisplayCard.FindCondensor();
            if (SeparateCondenser != null)
                SeparateCondenser(this, new UI_Classes.CardChangedEventArgs(DisplayCard.Condenser));
        }

        private void btnSeparateCondenser_Click(object sender, RoutedEventArgs e)
        {
            SeperateCondenser();
        }

    }
}
