/*
 * Binds a Motion2Card's settings to a WPF settings panel and writes them back to the card.
 * Connect2Card stores the card and calls SetUIValuesFromCard, which fills the text boxes, sliders,
 * check boxes and both type combos. SetUIForCardType then shows or collapses control groups for
 * the chosen type. When the user picks a type in cboxType or cboxStageType, the handlers load that
 * type's Defaults into the controls, but only while typeUserChanged is true. Apply copies the
 * combos' type and subtype onto the card, pauses its tick, and runs InternalApply for the card
 * and, when their separate buttons were visible, for its linked condenser or turret card.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using TelleBex.Backend;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.User_Controls.Settings {
	/// <summary>
	/// Interaction logic for uC_Motion2Card.xaml
	/// </summary>
	public partial class uC_Motion2Card : UserControl {

		#region Static Members
		/// <summary>
		/// The objective-change speeds offered by cmbSpeed, by index. SetUIValuesFromCondenserCard
		/// turns the card's speed into the index of the nearest entry, and
		/// ApplyObjectiveCalibration turns the selected index back into SPEEDS[index]. Index i of
		/// cmbSpeed therefore stands for SPEEDS[i] in both directions.
		/// </summary>
		private double[] SPEEDS = new double[] { 300d, 1000d };
		/// <summary>
		/// Bounds for a jog acceleration typed through lblJAcc. A typed value outside them is
		/// clamped to the nearer bound before it reaches sldJAcc.
		/// </summary>
		public const double ACC_MIN = 100d;
		public const double ACC_MAX = 100000d;

		/// <summary>
		/// Range that SliderSet clamps the card's JSpeed into when sldJSpeed is loaded. It is also
		/// the floor for a fast sensitivity typed through lblJSpeed.
		/// </summary>
		public const double JSPEED_MIN = 1d;
		public const double JSPEED_MAX = 1000d;

		/// <summary>
		/// Range that SliderSet clamps the card's JSSpeed into when sldJSSpeed is loaded. It is
		/// also the floor for a slow sensitivity typed through lblJSSpeed.
		/// </summary>
		public const double JSSPEED_MIN = 0.01d;
		public const double JSSPEED_MAX = 250d;

		/// <summary>
		/// Range used only when the card's JAcceleration is loaded into sldJAcc. Typed
		/// accelerations are clamped with ACC_MIN and ACC_MAX instead.
		/// </summary>
		public const double JACC_MIN = 100d;
		public const double JACC_MAX = 100000d;

		private const ushort PPL_MIN = 0;
		private const ushort PPL_MAX = 5;       
		#endregion
		#region Fields

		/// <summary>
		/// RefreshDevMode compares this with the uint from DevMode.DevM2(). Because it is -1, it
		/// can never equal that value, so the dev-mode group visibilities are set on every call.
		/// </summary>
		private long _DevMode = -1;
		/// <summary>
		/// The card this panel edits. It stays null until Connect2Card receives a Motion2Card, and
		/// only Apply checks it for null. Connect2Card must therefore run before any other method
		/// here touches the card.
		/// </summary>
		private Motion2Card DisplayCard;
        /// <summary>
        /// The Z focus calibration window this panel last opened. btnCalibrateZFocus_Click closes
        /// it, if it is still open, before it creates a new one.
        /// </summary>
        private Windows.WinZ2Calibrate winZCal;
        /// <summary>
        /// Set false while SetTypeCombo or SetStageTypeCombo select combo items from the card. The
        /// SelectionChanged handlers then skip Defaults, which would otherwise overwrite the values
        /// just loaded from the card.
        /// </summary>
        private bool typeUserChanged = true;

        /// <summary>
        /// Stores the description of the card when it was first loaded in so it can update Dashboards when a change occurs.
        /// </summary>
        private string _CurrentDesc;
		#endregion
		#region Properties
		/// <summary>
		/// Exposes the edited card as the base Card type. Returns null before Connect2Card has
		/// accepted a Motion2Card.
		/// </summary>
		public Card Card {
			get {
				return DisplayCard;
			}
		} 
		#endregion
		#region Events
		public event EventHandler<TypeChangedEventArgs> TypeChanged;

		/// <summary>
		/// Raised by both SeperateCondenser and SeperateSauronTurret. Its event args carry
		/// whichever linked card the user asked to separate, so one listener receives either kind.
		/// </summary>
		public event EventHandler<UI_Classes.CardChangedEventArgs> SeparateCondenser;
		#endregion
		#region Constructor
		public uC_Motion2Card() {
			InitializeComponent();
			_DevMode = -1;
		} 
		#endregion
		#region Setup
		/// <summary>
		/// Accepts only a Motion2Card. Any other card type, or null, is ignored, and DisplayCard
		/// and the controls keep what they had.
		/// </summary>
		public void Connect2Card(Card TheCard) {
			if (TheCard is Motion2Card) {
				DisplayCard = (Motion2Card)TheCard;

				SetUIValuesFromCard();
			}
		}
		/// <summary>
		/// Copies every card setting into the controls. Distances pass through
		/// UnitConvert.PrintMicronsToUnits, while counts and currents use plain ToString. The type
		/// combos are set before SetUIForCardType runs, because that method and the helpers it
		/// calls read GetTypeFromCombo rather than the card. If the combo still showed an older
		/// selection, the profile boxes and separate buttons would follow the wrong type.
		/// </summary>
		public void SetUIValuesFromCard() {
			// When PPL is a joystick mapping, the fast and slow sensitivity sliders and pplMap are
			// hidden. The deadzone, scale, reverse and joystick calibrate controls take their
			// place. A wheel mapping does the reverse.
			if (DisplayCard.PPLIsJoystick) {
				stkFastSensitivity.Visibility = Visibility.Collapsed;
				stkSlowSensitivity.Visibility = Visibility.Collapsed;
				pplMap.Visibility = Visibility.Collapsed;

				stkJoyDeadzone.Visibility = Visibility.Visible;
				stkJoyNormalScale.Visibility = Visibility.Visible;
				stkJoyPressedScale.Visibility = Visibility.Visible;

				btnCalibrateJoystick.Visibility = Visibility.Visible;

				stkJoyReverse.Visibility = Visibility.Visible;
			} else {
				stkFastSensitivity.Visibility = Visibility.Visible;
				stkSlowSensitivity.Visibility = Visibility.Visible;
				pplMap.Visibility = Visibility.Visible;

				stkJoyDeadzone.Visibility = Visibility.Collapsed;
				stkJoyNormalScale.Visibility = Visibility.Collapsed;
				stkJoyPressedScale.Visibility = Visibility.Collapsed;

				btnCalibrateJoystick.Visibility = Visibility.Collapsed;

				stkJoyReverse.Visibility = Visibility.Collapsed;
			}
            stbDesc.TextContent = DisplayCard.Description;

            // Both combos are set with typeUserChanged off, and _CurrentDesc is recorded, before
            // any later line reads GetTypeFromCombo.
            SetTypeCombo();
			SetStageTypeCombo();

			// In cmbProfile, index 0 stands for a trapezoid profile and index 1 for the other
			// profile. InternalApply reads the index back with the same meaning.
			if (DisplayCard.Trapezoid) {
				cmbProfile.SelectedIndex = 0;
			} else {
				cmbProfile.SelectedIndex = 1;
			}
			stbTop.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.TopSpeed);
			stbJerk.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.Jerk);
			stbFirst.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.First);
			stbAcc.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.Acceleration);
			// The separate Z motion values are loaded only for a stage. For other cards,
			// InternalApply writes the XY values into the Z fields instead.
			if (DisplayCard.IsStage) {
				stbTopZ.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.TopSpeedZ);
				stbJerkZ.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.JerkZ);
				stbFirstZ.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.FirstZ);
				stbAccZ.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.AccelerationZ);
			}
			SetUIForCardType((SubType_t)DisplayCard.Type);
			chkARX.IsChecked = DisplayCard.RDX;
			chkARY.IsChecked = DisplayCard.RDY;
			chkARZ.IsChecked = DisplayCard.RDZ;
			chkARA.IsChecked = DisplayCard.RDA;
			chkNegAngles.IsChecked = DisplayCard.NegAngles;
			chkXLR.IsChecked = DisplayCard.XLeftR;

			stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.JTopSpeed);
			// SliderSet keeps out-of-range card values inside the slider range. For example, a
			// stored JSSpeed of 300 shows as 250, and saving then writes 250.
			SliderSet(sldJSpeed, DisplayCard.JSpeed, JSPEED_MIN, JSPEED_MAX);
			SliderSet(sldJSSpeed, DisplayCard.JSSpeed, JSSPEED_MIN, JSSPEED_MAX);
			SliderSet(sldJAcc, DisplayCard.JAcceleration, JACC_MIN, JACC_MAX);
			
			// pplMap and chkRX to chkRZ both receive the same RX, RY and RZ flags. Which of the
			// two sets InternalApply reads back depends on PPLIsJoystick.
			pplMap.PPL = (byte)DisplayCard.PPL;
			pplMap.XReversed = DisplayCard.RX;
			pplMap.YReversed = DisplayCard.RY;
			pplMap.ZReversed = DisplayCard.RZ;

			// The three joystick sliders are clamped to the 0 to 1 range.
			SliderSet(sldJoyDeadzone, DisplayCard.JoystickDeadzone, 0d, 1d);
			SliderSet(sldJoyNormalScale, DisplayCard.JoystickNormalScale, 0d, 1d);
			SliderSet(sldJoyPressedScale, DisplayCard.JoystickPressedScale, 0d, 1d);

			chkRX.IsChecked = DisplayCard.RX;
			chkRY.IsChecked = DisplayCard.RY;
			chkRZ.IsChecked = DisplayCard.RZ;
			chkREVMU.IsChecked = DisplayCard.ReverseMultiUseWheel;

			// Each TTL sub-control loads from the whole card and later writes back to the card
			// passed to InternalApply.
			ttl1.Load(DisplayCard);
			ttl2.Load(DisplayCard);
			ttl3.Load(DisplayCard);

			// Both readers make DisplayCard find its linked cards again before reading their
			// fields, so the panel reflects the links as they are now.
			SetUIValuesFromCondenserCard();
            SetUIValuesFromSauronTurret();

            // Micro-steps, velocity buttons, currents, limits, tolerances and scales show as plain
            // numbers, not as converted distances.
            stbUSX.TextContent = DisplayCard.XUstep.ToString();
			stbUSY.TextContent = DisplayCard.YUstep.ToString();
			stbUSZ.TextContent = DisplayCard.ZUstep.ToString();
			stbUSA.TextContent = DisplayCard.AUstep.ToString();

			stbVFast.TextContent = DisplayCard.VelButtonXPFast.ToString();
			stbVSlow.TextContent = DisplayCard.VelButtonXPSlow.ToString();

			stbXRun.TextContent = DisplayCard.XRunCurrent.ToString();
			stbXStandby.TextContent = DisplayCard.XStandbyCurrent.ToString();
			stbYRun.TextContent = DisplayCard.YRunCurrent.ToString();
			stbYStandby.TextContent = DisplayCard.YStandbyCurrent.ToString();
			stbZRun.TextContent = DisplayCard.ZRunCurrent.ToString();
			stbZStandby.TextContent = DisplayCard.ZStandbyCurrent.ToString();
			stbARun.TextContent = DisplayCard.ARunCurrent.ToString();
			stbAStandby.TextContent = DisplayCard.AStandbyCurrent.ToString();
			stbReduce.TextContent = DisplayCard.Reduce.ToString();

			stbLowl.TextContent = DisplayCard.Lowl.ToString();
			stbHighl.TextContent = DisplayCard.Highl.ToString();
			stbIntol.TextContent = DisplayCard.InTolerance.ToString();
			stbOuttol.TextContent = DisplayCard.OutTolerance.ToString();
			chkLX.IsChecked = DisplayCard.LimPolX;
			chkLY.IsChecked = DisplayCard.LimPolY;
			chkLZ.IsChecked = DisplayCard.LimPolZ;

			chkRevMX.IsChecked = DisplayCard.RMX;
			chkRevMY.IsChecked = DisplayCard.RMY;
			chkRevMZ.IsChecked = DisplayCard.RMZ;
			chkRevMA.IsChecked = DisplayCard.RMA;

			stbScaleX.TextContent = DisplayCard.XScale.ToString();
			stbScaleY.TextContent = DisplayCard.YScale.ToString();
			stbScaleZ.TextContent = DisplayCard.ZScale.ToString();
			stbScaleA.TextContent = DisplayCard.AScale.ToString();
        }
        /// <summary>
        /// Has the card find its turret first, then shows the three position names, the turret
        /// speed and the slow objective-change settings the card reports.
        /// </summary>
        public void SetUIValuesFromSauronTurret() {
            DisplayCard.FindSauronTurret();
            stbSauronPos1Desc.TextContent = DisplayCard.Sauron1Desc;
            stbSauronPos2Desc.TextContent = DisplayCard.Sauron2Desc;
            stbSauronPos3Desc.TextContent = DisplayCard.Sauron3Desc;
            stbSauronSpeed.TextContent = DisplayCard.SauronSpeed.ToString();
            stbOBJSS.TextContent = DisplayCard.ObjectiveChangeSlowSpeed.ToString();
            stbOBJSD.TextContent = DisplayCard.ObjectiveChangeSlowDistance.ToString();
        }
		/// <summary>
		/// Has the card find its condenser, then loads the objective names, lift, speed and
		/// displacement. It ends by refreshing the separate buttons, because the condenser just
		/// found decides which button shows.
		/// </summary>
		public void SetUIValuesFromCondenserCard() {
			this.DisplayCard.FindCondensor();

			this.stbObjRearDesc.TextContent = this.DisplayCard.ObjRearDesc;
			this.stbObjFrontDesc.TextContent = this.DisplayCard.ObjFrontDesc;
			this.stbOBJL.TextContent = UnitConvert.PrintMicronsToUnits(this.DisplayCard.ObjLift);
			
			double speed = this.DisplayCard.ObjChangeSpeed;
			// Picks the SPEEDS entry nearest the stored speed. For example, 700 is 300 from 1000
			// and 400 from 300, so index 1 is selected. 650 ties at 350 from each; OrderBy is
			// stable, so 300 comes first and index 0 is selected. Any stored speed, including 0,
			// therefore selects a valid index.
			this.cmbSpeed.SelectedIndex = Array.IndexOf(SPEEDS, SPEEDS.OrderBy(s => Math.Abs(s - speed)).First());
			// For SISCAM_Aux the displacement is shown with its sign flipped, and
			// ApplyObjectiveCalibration flips it back before storing it. For example, a stored
			// -1200 shows as 1200 and is saved again as -1200.
			this.stbOBJFD.TextContent = UnitConvert.PrintMicronsToUnits(this.GetTypeFromCombo() == SubType_t.SISCAM_Aux ? -this.DisplayCard.ObjDisp : this.DisplayCard.ObjDisp);

			RefreshSeperateButtonVisiblity();
		}

        /// <summary>
        /// Shows at most one separate button. The condenser button wins when a condenser is found
        /// and the type is not SISCAM_Aux. The turret button shows only when that fails, a turret
        /// is found, and the type is neither MCM3000_STAGE nor SISCAM_MTL. Apply reads these
        /// visibilities to decide which linked card also gets the control values.
        /// </summary>
        private void RefreshSeperateButtonVisiblity() {
            if (this.DisplayCard.Condenser != null && this.GetTypeFromCombo() != SubType_t.SISCAM_Aux) {
                this.btnSeparateCondenser.Visibility = Visibility.Visible;
                this.btnSeparateSauronTurret.Visibility = Visibility.Collapsed;
            } else if (this.DisplayCard.SauronTurret != null && (this.GetTypeFromCombo() != SubType_t.MCM3000_STAGE && this.GetTypeFromCombo() != SubType_t.SISCAM_MTL)) {
                this.btnSeparateSauronTurret.Visibility = Visibility.Visible;
                this.btnSeparateCondenser.Visibility = Visibility.Collapsed;
            }
            else {
                this.btnSeparateCondenser.Visibility = Visibility.Collapsed;
                this.btnSeparateSauronTurret.Visibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Sets group visibilities for the given type. SetUIForProfile and
		/// RefreshSeperateButtonVisiblity read the combo instead of this argument, so the combo
		/// should already show the same type.
		/// </summary>
		private void SetUIForCardType(SubType_t type) {
			SetUIForProfile();

			// Only stage types get the Z focus calibration button.
			if (type.IsStage()) {
                this.btnCalibrateZFocus.Visibility = Visibility.Visible;
            } else {
                this.btnCalibrateZFocus.Visibility = Visibility.Collapsed;
            }
			
            // Manipulator types show the A-axis check box, the approach group, the negative-angle
            // option and the XLR option. All other types hide them.
            if (type.IsManipulator()) {
				this.chkARA.Visibility = Visibility.Visible;
				this.stkApproach.Visibility = Visibility.Visible;
				this.chkNegAngles.Visibility = Visibility.Visible;
				this.chkXLR.Visibility = Visibility.Visible;
			} else {
				this.chkARA.Visibility = Visibility.Collapsed;
				this.stkApproach.Visibility = Visibility.Collapsed;
				this.chkNegAngles.Visibility = Visibility.Collapsed;
				this.chkXLR.Visibility = Visibility.Collapsed;
			}

			// Only these three types show the stage-type combo. They show the objective expander
			// only when a condenser was found. Every other type hides both the combo and the
			// expander.
			switch (type) {
				case SubType_t.LinCam_MCM3000 :
				case SubType_t.SISCAM_MTL :
				case SubType_t.SISCAM_Aux :
					this.stkStageType.Visibility = Visibility.Visible;
                    if (this.DisplayCard.Condenser != null) {
						this.expObj.Visibility = Visibility.Visible;
					} else {
						this.expObj.Visibility = Visibility.Collapsed;
					}
					break;
                default :
					this.stkStageType.Visibility = Visibility.Collapsed;
                    this.expObj.Visibility = Visibility.Collapsed;
                    break;
            }

            // The turret expander and its slow-change boxes appear only for SISCAM_Aux with a
            // turret found. For other types the expander is collapsed, but stbOBJSS and stbOBJSD
            // keep whatever visibility they last had.
            if (type == SubType_t.SISCAM_Aux) {
                if (this.DisplayCard.SauronTurret != null) {
                    this.expSauron.Visibility = Visibility.Visible; 
                    this.stbOBJSS.Visibility = Visibility.Visible;
                    this.stbOBJSD.Visibility = Visibility.Visible;
                } else {
                    this.expSauron.Visibility = Visibility.Collapsed;
                    this.stbOBJSS.Visibility = Visibility.Collapsed;
                    this.stbOBJSD.Visibility = Visibility.Collapsed;
                }
            } else {
                this.expSauron.Visibility = Visibility.Collapsed;
            }

            // pplMap's LabelA is turned on only for the joystick and three-wheel Mini variants.
            if (type == SubType_t.MCM1000_Mini_Joystick || type == SubType_t.MCM1000_Mini_3_Wheel) {
				pplMap.LabelA = true;
			} else {
				pplMap.LabelA = false;
			}

            this.RefreshSeperateButtonVisiblity();
		}
		/// <summary>
		/// Each dev-mode group takes the visibility DevMode.GetDevM2Vis reports for its flag.
		/// </summary>
		public void RefreshDevMode() {
			uint now = DevMode.DevM2();
			if (now != _DevMode) {
				stkLimits.Visibility = DevMode.GetDevM2Vis(Dev_M2_Set.Limits);
				stkCurrents.Visibility = DevMode.GetDevM2Vis(Dev_M2_Set.Currents);
				stkUStep.Visibility = DevMode.GetDevM2Vis(Dev_M2_Set.Micro_Steps);
				stkVelButtons.Visibility = DevMode.GetDevM2Vis(Dev_M2_Set.VButtons);
				expTTL.Visibility = DevMode.GetDevM2Vis(Dev_M2_Set.TTLOptions);
			}

			// The advanced expander shows when DevM2 has any bit set other than the one worth 16.
			// For example, 0 or 16 hides it, while 17 or 32 shows it.
			if ((now & ~16UL) != 0) {
				expAdvanced.Visibility = Visibility.Visible;
			} else {
				expAdvanced.Visibility = Visibility.Collapsed;
			}
		}
		#endregion
		#region EventHandlers

		/// <summary>
		/// Maps cboxType's index to a type, and the order must mirror SetTypeCombo. The index is
		/// read through the Dispatcher, so Apply and ApplyObjectiveCalibration can call this from
		/// another thread. An index of -1, or any index past 21, falls back to
		/// MCM3000_LARGE_12_16_IM.
		/// </summary>
		public SubType_t GetTypeFromCombo() {
			int i = -1;
			this.Dispatcher.Invoke(() => { i = cboxType.SelectedIndex; });
			switch (i) {
				case 0 : return SubType_t.MCM3000_LARGE_12_16_IM;
				case 1 : return SubType_t.MCM3000_LARGE_12_16_IPA;
				case 2 : return SubType_t.MCM3000_LARGE_17_18_IM;
				case 3 : return SubType_t.MCM3000_LARGE_18_20_MPA;
				case 4 : return SubType_t.MCM3000_LARGE_18_20_IPA;
				case 5 : return SubType_t.MCM3000_LARGE_17_18_MPA;
				case 6 : return SubType_t.MCM3000_SMALL_IM;
				case 7 : return SubType_t.MCM3000_SMALL_MPA;
				case 8 : return SubType_t.MCM1000_Small;
				case 9 : return SubType_t.MCM1000_Mini;
				case 10: return SubType_t.MCM3000_STAGE;
				case 11: return SubType_t.LinLab_Small;
				case 12: return SubType_t.Miniature_Actuator;
				case 13: return SubType_t.MinScope;
				case 14: return SubType_t.Biologist;
				case 15: return SubType_t.MICRO_Biologist;
				case 16: return SubType_t.MCM1000_Mini_Joystick;
				case 17: return SubType_t.SISCAM_MTL;
				case 18: return SubType_t.MCM1000_Mini_3_Wheel;
				case 19: return SubType_t.SISCAM_Aux;
				case 20: return SubType_t.Linstar_2_5inch;
				case 21: return SubType_t.MCM3000_LARGE_18_20_IPAS;
				default: return SubType_t.MCM3000_LARGE_12_16_IM;
			}
		}
        /// <summary>
        /// Inverse of GetTypeFromCombo, run with typeUserChanged off so cboxType_SelectionChanged
        /// skips Defaults. A stored type with no case leaves the current selection unchanged.
        /// _CurrentDesc is then taken from the type the combo now shows, so
        /// cboxType_SelectionChanged can tell later whether the description box still holds a type
        /// name.
        /// </summary>
        private void SetTypeCombo() {
            typeUserChanged = false;
            switch ((SubType_t)DisplayCard.Type) {
                case SubType_t.MCM3000_LARGE_12_16_IM:
                    cboxType.SelectedIndex = 0;
                    break;
                case SubType_t.MCM3000_LARGE_12_16_IPA:
                    cboxType.SelectedIndex = 1;
                    break;
                case SubType_t.MCM3000_LARGE_17_18_IM:
                    cboxType.SelectedIndex = 2;
                    break;
                case SubType_t.MCM3000_LARGE_18_20_MPA:
                    cboxType.SelectedIndex = 3;
                    break;
                case SubType_t.MCM3000_LARGE_18_20_IPA:
                    cboxType.SelectedIndex = 4;
                    break;
                case SubType_t.MCM3000_LARGE_17_18_MPA:
                    cboxType.SelectedIndex = 5;
                    break;
                case SubType_t.MCM3000_SMALL_IM:
                    cboxType.SelectedIndex = 6;
                    break;
                case SubType_t.MCM3000_SMALL_MPA:
                    cboxType.SelectedIndex = 7;
                    break;
                case SubType_t.MCM1000_Small:
                    cboxType.SelectedIndex = 8;
                    break;
                case SubType_t.MCM1000_Mini:
                    cboxType.SelectedIndex = 9;
                    break;
                case SubType_t.MCM3000_STAGE:
                    cboxType.SelectedIndex = 10;
                    break;
                case SubType_t.LinLab_Small:
                    cboxType.SelectedIndex = 11;
                    break;
                case SubType_t.Miniature_Actuator:
                    cboxType.SelectedIndex = 12;
                    break;
                case SubType_t.MinScope:
                    cboxType.SelectedIndex = 13;
                    break;
                case SubType_t.Biologist:
                    cboxType.SelectedIndex = 14;
                    break;
                case SubType_t.MICRO_Biologist:
                    cboxType.SelectedIndex = 15;
                    break;
                case SubType_t.MCM1000_Mini_Joystick:
                    cboxType.SelectedIndex = 16;
                    break;
                case SubType_t.SISCAM_MTL:
                    cboxType.SelectedIndex = 17;
                    break;
                case SubType_t.MCM1000_Mini_3_Wheel:
                    cboxType.SelectedIndex = 18;
                    break;
                case SubType_t.SISCAM_Aux:
                    cboxType.SelectedIndex = 19;
                    break;
                case SubType_t.Linstar_2_5inch:
                    cboxType.SelectedIndex = 20;
                    break;
                case SubType_t.MCM3000_LARGE_18_20_IPAS:
                    cboxType.SelectedIndex = 21;
                    break;
                default:
                    break;
            }
            typeUserChanged = true;

            _CurrentDesc = GetTypeFromCombo().ToDescription().ToString();
        }

		/// <summary>
		/// Maps cboxStageType's index to a subtype. Unlike GetTypeFromCombo, it reads SelectedIndex
		/// directly rather than through the Dispatcher. An index of -1, or any unknown index, gives
		/// LinCam_MCM3000.
		/// </summary>
		public SubType_t GetStageTypeFromCombo() {
			switch (cboxStageType.SelectedIndex) {
				case 0 : return SubType_t.LinCam_MCM3000;
				case 1 : return SubType_t.LinLab_MCM3000;
				case 2 : return SubType_t.LinScan_MCM3000;
				case 3 : return SubType_t.Mini_Z_Motor;
				case 4 : return SubType_t.MCM1000_Small;
				case 5 : return SubType_t.MCM1000_Mini;
				case 6 : return SubType_t.Miniature_Actuator;
                case 7 : return SubType_t.SISCAM_Aux;
				default: return SubType_t.LinCam_MCM3000;
			}
		}
		/// <summary>
		/// Inverse of GetStageTypeFromCombo, run with typeUserChanged off so
		/// cboxSubType_SelectionChanged skips Defaults. An unknown subtype selects index 0, which
		/// reads back as LinCam_MCM3000, so Apply then stores that subtype.
		/// </summary>
		private void SetStageTypeCombo() {
			typeUserChanged = false;
			switch ((SubType_t)DisplayCard.SubType) {
                case SubType_t.LinCam_MCM3000 :
					cboxStageType.SelectedIndex = 0;
					break;
				case SubType_t.LinLab_MCM3000 :
					cboxStageType.SelectedIndex = 1;
					break;
				case SubType_t.LinScan_MCM3000 :
					cboxStageType.SelectedIndex = 2;
					break;
				case SubType_t.Mini_Z_Motor :
					cboxStageType.SelectedIndex = 3;
					break;
				case SubType_t.MCM1000_Small :
					cboxStageType.SelectedIndex = 4;
					break;
				case SubType_t.MCM1000_Mini :
					cboxStageType.SelectedIndex = 5;
					break;
				case SubType_t.Miniature_Actuator :
					cboxStageType.SelectedIndex = 6;
					break;
                case SubType_t.SISCAM_Aux:
                    cboxStageType.SelectedIndex = 7;
                    break;
				default:
					cboxStageType.SelectedIndex = 0;
					break;
			}
			typeUserChanged = true;
		}
		/// <summary>
		/// Clamps the value into min to max before assigning it to the slider. For example, 0.005
		/// with a min of 0.01 becomes 0.01, and 1.4 with a max of 1 becomes 1.
		/// </summary>
		private void SliderSet(Slider slder, double value, double min, double max) {
			if (value < min) {
				slder.Value = min;
				return;
			}
			if (value > max) {
				slder.Value = max;
				return;
			}
			slder.Value = value;
		}

		#region LabelSlider Events
		/// <summary>
		/// Lets the user type a fast sensitivity. It is applied only on an OK result, floored at
		/// JSPEED_MIN and capped at 25000. The slider's own Maximum then coerces it further, as WPF
		/// range controls do.
		/// </summary>
		private void lblJSpeed_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			Tuple<string, bool?> result = WindowControl.InputDialog(
				Application.Current.Resources["UCS_M2C_SetFastSens"].ToString(), 
				Application.Current.Resources["UCS_M2C_EnterSens"].ToString(), 
				sldJSpeed.Value.ToString("f0"), 
				InputDialog.InputType_t.NUMERIC);
			// Item2 is a nullable bool, so only an explicit true counts as OK. A cancel or a
			// closed dialog leaves the slider unchanged.
			if (result.Item2 == true) {
				double d = Convert.ToDouble(result.Item1);
				if (d > 25000d) {
					d = 25000d;
				} else if (d < JSPEED_MIN) {
					d = JSPEED_MIN;
				}
				this.sldJSpeed.Value = d;
			} 
		}
		/// <summary>
		/// Same flow as lblJSpeed for the slow sensitivity, which is shown with one decimal and
		/// floored at JSSPEED_MIN. For example, a typed 0.001 becomes 0.01.
		/// </summary>
		private void lblJSSpeed_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			Tuple<string, bool?> result = WindowControl.InputDialog(
				Application.Current.Resources["UCS_M2C_SetSlowSens"].ToString(), 
				Application.Current.Resources["UCS_M2C_EnterSens"].ToString(), 
				sldJSSpeed.Value.ToString("f1"), 
				InputDialog.InputType_t.NUMERIC);
			if (result.Item2 == true) {
				double d = Convert.ToDouble(result.Item1);
				if (d > 25000d) {
					d = 25000d;
				} else if (d < JSSPEED_MIN) {
					d = JSSPEED_MIN;
				}
				this.sldJSSpeed.Value = d;
			} 
		}
		/// <summary>
		/// Same flow for jog acceleration, clamped to ACC_MIN and ACC_MAX. For example, a typed 50
		/// becomes 100, and 200000 becomes 100000.
		/// </summary>
		private void lblJAcc_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			Tuple<string, bool?> result = WindowControl.InputDialog(
				Application.Current.Resources["UCS_M2C_SetAcc"].ToString(), 
				Application.Current.Resources["UCS_M2C_EnterAcc"].ToString(), 
				sldJAcc.Value.ToString("f0"), 
				InputDialog.InputType_t.NUMERIC);
			if (result.Item2 == true) {
				double d = Convert.ToDouble(result.Item1);
				if (d > ACC_MAX) {
					d = ACC_MAX;
				} else if (d < ACC_MIN) {
					d = ACC_MIN;
				}
				this.sldJAcc.Value = d;
			} 
		}
		#endregion LabelSlider Events

		/// <summary>
		/// A subtype picked by the user reloads Defaults, whose stage branches choose XY
		/// micro-steps and currents by subtype. Unlike a type pick, it leaves the visibilities as
		/// they are.
		/// </summary>
		private void cboxSubType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (typeUserChanged) {
				this.Defaults();
			}
		}
		/// <summary>
		/// A type the user picks brings its defaults and options, and its name where the description was the old type's name
		/// </summary>
		private void cboxType_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Acts only on a user pick. The description box is replaced only when it still holds
			// the previous type's name, so a description the user wrote survives. For example, if
			// the box equals _CurrentDesc it becomes the new type's name, while a custom "Left
			// arm" stays.
			if (typeUserChanged) {
				string desc = GetTypeFromCombo().ToDescription();
				if (stbDesc.StringValue == _CurrentDesc) {
					stbDesc.TextContent = desc;
				}
				_CurrentDesc = desc;
				SetUIForCardType(GetTypeFromCombo());
				this.Defaults();
			}
		}
		/// <summary>
		/// Re-runs the profile visibility rules whenever the combo wired to this handler changes.
		/// </summary>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			SetUIForProfile();
		}
		/// <summary>
		/// Returns early while any of the four First or Jerk boxes isn't created yet. Non-stage
		/// types lose every Z box. Profile index 1 hides First and Jerk. Index 0 shows First, and
		/// FirstZ on stages, but keeps both Jerk boxes hidden.
		/// </summary>
		private void SetUIForProfile() {
			if (stbFirst == null || stbJerk == null || stbFirstZ == null || stbJerkZ == null) { return; }
			if (!GetTypeFromCombo().IsStage()) {
				stbFirst.Visibility = Visibility.Collapsed;
				stbJerk.Visibility = Visibility.Collapsed;
				stbFirstZ.Visibility = Visibility.Collapsed;
				stbJerkZ.Visibility = Visibility.Collapsed;
				stbTopZ.Visibility = Visibility.Collapsed;
				stbAccZ.Visibility = Visibility.Collapsed;
			} else {
				stbTopZ.Visibility = Visibility.Visible;
				stbAccZ.Visibility = Visibility.Visible;
			}
			if (cmbProfile.SelectedIndex == 1) {
				stbFirst.Visibility = Visibility.Collapsed;
				stbJerk.Visibility = Visibility.Collapsed;
				stbFirstZ.Visibility = Visibility.Collapsed;
				stbJerkZ.Visibility = Visibility.Collapsed;
			} else if (cmbProfile.SelectedIndex == 0) {
				stbFirst.Visibility = Visibility.Visible;
				stbJerk.Visibility = Visibility.Collapsed;
                if (GetTypeFromCombo().IsStage()) {
					stbFirstZ.Visibility = Visibility.Visible;
					stbJerkZ.Visibility = Visibility.Collapsed;
				} else {
					stbFirstZ.Visibility = Visibility.Collapsed;
					stbJerkZ.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Hides the button so the card isn't separated twice, has the card find its condenser
		/// again, and raises SeparateCondenser with that card.
		/// </summary>
		private void SeperateCondenser() {
			this.btnSeparateCondenser.Visibility = Visibility.Collapsed;
			this.DisplayCard.FindCondensor();
			if (SeparateCondenser != null) {
				SeparateCondenser(this, new UI_Classes.CardChangedEventArgs(this.DisplayCard.Condenser));
			}
		}

        /// <summary>
        /// Works like SeperateCondenser, but passes the turret card through the same
        /// SeparateCondenser event.
        /// </summary>
        private void SeperateSauronTurret() {
            this.btnSeparateSauronTurret.Visibility = Visibility.Collapsed;
            this.DisplayCard.FindSauronTurret();
            if (SeparateCondenser != null) {
                SeparateCondenser(this, new UI_Classes.CardChangedEventArgs(this.DisplayCard.SauronTurret));
            }
        }

		private void btnSeparateCondenser_Click(object sender, RoutedEventArgs e) {
			this.SeperateCondenser();
		}

		private void btnSeparateSauronTurret_Click(object sender, RoutedEventArgs e) {
			this.SeperateSauronTurret();
		}
		
		/// <summary>
		/// Two-step objective calibration. The Z position at the first OK is the start and the Z
		/// position at the second OK is the end. Start minus end becomes the front displacement;
		/// for example, 5000 then 1800 gives 3200 microns. Cancelling either prompt leaves the box
		/// and the card unchanged.
		/// </summary>
		private void btnObjCalibrate_Click(object sender, RoutedEventArgs e) {
            Obvavia.LLII_Core.Core.Log("MOC Window Calibration Start");
			MessageBoxResult result = MessageBox.Show(Application.Current.Resources["UCS_MC_OBJCal_M1"].ToString(), Application.Current.Resources["UCS_MC_OBJCal_T1"].ToString(), MessageBoxButton.OKCancel);
			if (result == MessageBoxResult.OK) {
                Obvavia.LLII_Core.Core.Log("MOC Window Calibration 1");
                double euc_dist1 = DisplayCard.Position.Z; // Store starting point
				result = MessageBox.Show(Application.Current.Resources["UCS_MC_OBJCal_M2"].ToString(), Application.Current.Resources["UCS_MC_OBJCal_T2"].ToString(), MessageBoxButton.OKCancel);
				if (result == MessageBoxResult.OK) {
                    Obvavia.LLII_Core.Core.Log("MOC Window Calibration 2");
                    double euc_dist2 = DisplayCard.Position.Z; // Get end point
					this.stbOBJFD.TextContent = UnitConvert.PrintMicronsToUnits(euc_dist1 - euc_dist2);
					// Writes the new displacement to the card, together with the lift and speed
					// currently shown in the controls.
					this.ApplyObjectiveCalibration();
                }
			}
		}

		/// <summary>
		/// Closes a still-open calibration window through its own Dispatcher, then opens a new one
		/// bound to this card. Only one such window is tied to the panel at a time.
		/// </summary>
		private void btnCalibrateZFocus_Click(object sender, RoutedEventArgs e) {
            if (winZCal != null && !winZCal.WindowClosed()) {
                winZCal.Dispatcher.Invoke(() => {
                    winZCal.Close();
                });
            }
            winZCal = new TelleBex.Windows.WinZ2Calibrate();
            winZCal.Dispatcher.Invoke(() => {
                winZCal.Connect2Card(DisplayCard);
                winZCal.Show();
                winZCal.Activate();
            });
		}

		/// <summary>
		/// Walks the user through the +90, -90 and zero positions, calling CalibrateAngle after
		/// each OK. MCM3000_SMALL_MPA first needs the bracket prompt confirmed. Cancelling at any
		/// step stops there, and CalibrateAngle calls already made stay in effect.
		/// </summary>
		private void btnCalibrateAngleSensor_Click(object sender, RoutedEventArgs e) {
			int angle = 90;
			SubType_t t = this.GetTypeFromCombo();

			if (MessageBox.Show(Application.Current.Resources["UCS_M2C_ASCal_AreYouSure"].ToString(), Application.Current.Resources["UCS_M2C_ASCalibrating"].ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question) ==
				MessageBoxResult.Yes) {

				if (t == SubType_t.MCM3000_SMALL_MPA &&
					MessageBox.Show(Application.Current.Resources["UCS_M2C_ASCal_BracketMessage"].ToString(), Application.Current.Resources["UCS_M2C_ASCal_BracketTitle"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) {
					return;
				}

				if (MessageBox.Show(string.Format(Application.Current.Resources["UCS_M2C_ASCal_RotateTo"].ToString(), angle), Application.Current.Resources["UCS_M2C_ASCalibrating"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) ==
					MessageBoxResult.OK) {

					DisplayCard.CalibrateAngle(angle);

					if (MessageBox.Show(string.Format(Application.Current.Resources["UCS_M2C_ASCal_RotateTo"].ToString(), -angle), Application.Current.Resources["UCS_M2C_ASCalibrating"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) ==
						MessageBoxResult.OK) {

						DisplayCard.CalibrateAngle(-angle);

						if (MessageBox.Show(Application.Current.Resources["UCS_M2C_ASCal_RotateZero"].ToString(), Application.Current.Resources["UCS_M2C_ASCalibrating"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) ==
							MessageBoxResult.OK) {

							DisplayCard.CalibrateAngle();

							MessageBox.Show(Application.Current.Resources["UCS_M2C_ASCal_Successful"].ToString(), Application.Current.Resources["UCS_M2C_ASCalibrating"].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
						}
					}
				}
			}
		}
		#endregion
		#region Card Support

		/// <summary>
		/// Starts from the card's values, then reads lift, displacement and speed index from the
		/// controls on the UI thread and writes all three back. The displacement is negated for
		/// SISCAM_Aux to undo the flip applied when it was shown. cmbSpeed must have index 0 or 1
		/// selected, because SPEEDS is indexed directly.
		/// </summary>
		public void ApplyObjectiveCalibration() {
			double mylift = DisplayCard.ObjLift;
			double mydisp = DisplayCard.ObjDisp;
			double myspeed = DisplayCard.ObjChangeSpeed;
			this.Dispatcher.Invoke(()=> {
				mylift = stbOBJL.MicronValue;
				mydisp = stbOBJFD.MicronValue;
				myspeed = SPEEDS[cmbSpeed.SelectedIndex];
			});
			if (GetTypeFromCombo() == SubType_t.SISCAM_Aux) {
				mydisp = -mydisp;
			}
			DisplayCard.ObjLift = mylift;
			DisplayCard.ObjDisp = mydisp;
			DisplayCard.ObjChangeSpeed = myspeed;
		}
		/// <summary>
		/// Writes the control values onto card, which is DisplayCard or a linked condenser or
		/// turret card. Check box, slider and profile values are first copied into locals on the
		/// Dispatcher, while the text boxes are read directly. A text box whose Error flag is set
		/// leaves that card field untouched.
		/// </summary>
		private void InternalApply(Motion2Card card) {
			bool trap = DisplayCard.Trapezoid;
			float _jspeed = DisplayCard.JSpeed;
			float _jsspeed = DisplayCard.JSSpeed;
			double _jacc = DisplayCard.JAcceleration;
			bool _rdx = DisplayCard.RDX;
			bool _rdy = DisplayCard.RDY;
			bool _rdz = DisplayCard.RDZ;
			bool _rda = DisplayCard.RDA;
			bool _xlimpol = DisplayCard.LimPolX;
			bool _ylimpol = DisplayCard.LimPolY;
			bool _zlimpol = DisplayCard.LimPolZ;
			bool _autoAngle = DisplayCard.AutoAngle;
			bool stage = DisplayCard.IsStage;
			bool _xlr = DisplayCard.XLeftR;
			bool _negAngles = DisplayCard.NegAngles;
			bool _rmx = DisplayCard.RMX;
			bool _rmy = DisplayCard.RMY;
			bool _rmz = DisplayCard.RMZ;
			bool _rma = DisplayCard.RMA;

			bool _rx = DisplayCard.RX;
			bool _ry = DisplayCard.RY;
			bool _rz = DisplayCard.RZ;
			bool _rmu = DisplayCard.ReverseMultiUseWheel;
			double _deadzone = DisplayCard.JoystickDeadzone;
			double _normalScale = DisplayCard.JoystickNormalScale;
			double _pressedScale = DisplayCard.JoystickPressedScale;

			// Every check box is read with IsChecked.Value, so each one must hold true or false
			// here; a null state would throw.
			this.Dispatcher.Invoke(() => {
				trap = cmbProfile.SelectedIndex == 0 ? true : false;

				_jspeed = (float)sldJSpeed.Value;
				_jsspeed = (float)sldJSSpeed.Value;
				_jacc = sldJAcc.Value;

				_rdx = chkARX.IsChecked.Value;
				_rdy = chkARY.IsChecked.Value;
				_rdz = chkARZ.IsChecked.Value;
				_rda = chkARA.IsChecked.Value;
				_autoAngle = chkAutoAngle.IsChecked.Value;
				_xlimpol = chkLX.IsChecked.Value;
				_ylimpol = chkLY.IsChecked.Value;
				_zlimpol = chkLZ.IsChecked.Value;
				_negAngles = chkNegAngles.IsChecked.Value;
				_xlr = chkXLR.IsChecked.Value;
				_rmx = chkRevMX.IsChecked.Value;
				_rmy = chkRevMY.IsChecked.Value;
				_rmz = chkRevMZ.IsChecked.Value;
				_rma = chkRevMA.IsChecked.Value;

				_rx = chkRX.IsChecked.Value;
				_ry = chkRY.IsChecked.Value;
				_rz = chkRZ.IsChecked.Value;
				_rmu = chkREVMU.IsChecked.Value;
				_deadzone = sldJoyDeadzone.Value;
				_normalScale = sldJoyNormalScale.Value;
				_pressedScale = sldJoyPressedScale.Value;
			});

			// Micro-steps, scales, currents, limits and tolerances are unsigned 16-bit fields.
			// Each value must fit 0 to 65535, or Convert.ToUInt16 throws.
			if (!stbUSX.Error) {
				card.XUstep = Convert.ToUInt16(stbUSX.NumericValue);
			}
			if (!stbUSY.Error) {
				card.YUstep = Convert.ToUInt16(stbUSY.NumericValue);
			}
			if (!stbUSZ.Error) {
				card.ZUstep = Convert.ToUInt16(stbUSZ.NumericValue);
			}
			if (!stbUSA.Error) {
				card.AUstep = Convert.ToUInt16(stbUSA.NumericValue);
			}

			if (!stbScaleX.Error) {
				card.XScale = Convert.ToUInt16(stbScaleX.NumericValue);
			}
			if (!stbScaleY.Error) {
				card.YScale = Convert.ToUInt16(stbScaleY.NumericValue);
			}
			if (!stbScaleZ.Error) {
				card.ZScale = Convert.ToUInt16(stbScaleZ.NumericValue);
			}
			if (!stbScaleA.Error) {
				card.AScale = Convert.ToUInt16(stbScaleA.NumericValue);
			}

			// The velocity-button values go through setters and are written without an Error
			// check.
			card.SetVFast(Convert.ToInt32(stbVFast.NumericValue));
			card.SetVSlow(Convert.ToInt32(stbVSlow.NumericValue));


			if (!stbXRun.Error) {
				card.XRunCurrent = Convert.ToUInt16(stbXRun.NumericValue);
			}
			if (!stbXStandby.Error) {
				card.XStandbyCurrent = Convert.ToUInt16(stbXStandby.NumericValue);
			}
			if (!stbYRun.Error) {
				card.YRunCurrent = Convert.ToUInt16(stbYRun.NumericValue);
			}
			if (!stbYStandby.Error) {
				card.YStandbyCurrent = Convert.ToUInt16(stbYStandby.NumericValue);
			}
			if (!stbZRun.Error) {
				card.ZRunCurrent = Convert.ToUInt16(stbZRun.NumericValue);
			}
			if (!stbZStandby.Error) {
				card.ZStandbyCurrent = Convert.ToUInt16(stbZStandby.NumericValue);
			}
			if (!stbARun.Error) {
				card.ARunCurrent = Convert.ToUInt16(stbARun.NumericValue);
			}
			if (!stbAStandby.Error) {
				card.AStandbyCurrent = Convert.ToUInt16(stbAStandby.NumericValue);
			}

			if (!stbLowl.Error) {
				card.Lowl = Convert.ToUInt16(stbLowl.NumericValue);
			}
			if (!stbHighl.Error) {
				card.Highl = Convert.ToUInt16(stbHighl.NumericValue);
			}
			if (!stbIntol.Error) {
				card.InTolerance = Convert.ToUInt16(stbIntol.NumericValue);
			}
			if (!stbOuttol.Error) {
				card.OutTolerance = Convert.ToUInt16(stbOuttol.NumericValue);
			}

			// The description is copied exactly as typed, with no Error check.
			card.Description = stbDesc.StringValue;

			// For a non-stage card, the Z top speed copies the XY value, since the Z box is
			// hidden. For a stage, a valid Z box sets it separately. Acceleration, First and Jerk
			// below follow the same pattern.
			if (!stbTop.Error) {
				card.TopSpeed = stbTop.MicronValue;
				if (!stage) {
					card.TopSpeedZ = stbTop.MicronValue;
				}
			}
			if (stage && !stbTopZ.Error) {
				card.TopSpeedZ = stbTopZ.MicronValue;
			}

			if (!stbAcc.Error) {
				card.Acceleration = stbAcc.MicronValue;
				if (!stage) {
					card.AccelerationZ = stbAcc.MicronValue;
				}
			}
			if (stage && !stbAccZ.Error) {
				card.AccelerationZ = stbAccZ.MicronValue;
			}
			DisplayCard.Trapezoid = trap;
            if (!stbFirst.Error) {
				card.First = stbFirst.MicronValue;
                if (!stage) {
					card.FirstZ = stbFirst.MicronValue;
                }
            }
			if (stage && !stbFirstZ.Error) {
				card.FirstZ = stbFirstZ.MicronValue;
			}
			

			if (!stbJerk.Error) {
				// Jerk is stored in a byte, so values above 255 make Convert.ToByte throw.
				card.Jerk = Convert.ToByte(stbJerk.NumericValue);
                if (!stage) {
					card.JerkZ = Convert.ToByte(stbJerk.NumericValue);
                }
            }
			if (stage && !stbJerkZ.Error) {
				card.JerkZ = Convert.ToByte(stbJerkZ.NumericValue);
			}

			// Objective names are written only while their expander is visible. A blank or
			// whitespace entry falls back to the default name; for example, spaces in the rear box
			// store "Rear".
			if (expObj.Visibility == Visibility.Visible) {
				if (!stbObjRearDesc.Error) {
					if (String.IsNullOrWhiteSpace(stbObjRearDesc.StringValue)) {
						card.ObjRearDesc = "Rear";
					} else {
						card.ObjRearDesc = stbObjRearDesc.StringValue;
					}
				}
				if (!stbObjFrontDesc.Error) {
					if (String.IsNullOrWhiteSpace(stbObjFrontDesc.StringValue)) {
						card.ObjFrontDesc = "Front";
					} else {
						card.ObjFrontDesc = stbObjFrontDesc.StringValue;
					}
				}
			}
            // Turret names and settings are written only while the turret expander is visible.
            // Each blank box falls back to a fixed default: a name, the turret speed or a
            // slow-change value.
            if (expSauron.Visibility == Visibility.Visible) {
                if (!stbSauronPos1Desc.Error) {
                    if (String.IsNullOrWhiteSpace(stbSauronPos1Desc.StringValue)) {
                        card.Sauron1Desc = "Fluorescent 1";
                    } else {
                        card.Sauron1Desc = stbSauronPos1Desc.StringValue;
                    }
                }
                if (!stbSauronPos2Desc.Error) {
                    if (String.IsNullOrWhiteSpace(stbSauronPos2Desc.StringValue)) {
                        card.Sauron2Desc = "Fluorescent 2";
                    } else {
                        card.Sauron2Desc = stbSauronPos2Desc.StringValue;
                    }
                }
                if (!stbSauronPos3Desc.Error) {
                    if (String.IsNullOrWhiteSpace(stbSauronPos3Desc.StringValue)) {
                        card.Sauron3Desc = "Fluorescent 3";
                    } else {
                        card.Sauron3Desc = stbSauronPos3Desc.StringValue;
                    }
                }
                if (!stbSauronSpeed.Error) {
                    if (String.IsNullOrWhiteSpace(stbSauronSpeed.StringValue)) {
                        card.SauronSpeed = 20000000;
                    } else {
                        card.SauronSpeed = stbSauronSpeed.NumericValue;
                    }
                }
                if (!stbOBJSS.Error) {
                    if (String.IsNullOrWhiteSpace(stbOBJSS.StringValue)) {
                        card.ObjectiveChangeSlowSpeed = 30;
                    } else {
                        card.ObjectiveChangeSlowSpeed = stbOBJSS.NumericValue;
                    }
                }
                if (!stbOBJSD.Error) {
                    if (String.IsNullOrWhiteSpace(stbOBJSD.StringValue)) {
                        card.ObjectiveChangeSlowDistance = 35000;
                    } else {
                        card.ObjectiveChangeSlowDistance = (int)stbOBJSD.NumericValue;
                    }
                }
            }
			
			// The joystick top speed and jog acceleration go to both the XY and the Z fields.
			card.JTopSpeed = stbJTop.MicronValue;
			card.JTopSpeedZ = stbJTop.MicronValue;

			card.JSpeed = _jspeed;
			card.JSSpeed = _jsspeed;
			card.JAcceleration = _jacc;
			card.JAccelerationZ = _jacc;

			// PPL is written first. PPLIsJoystick then decides where the reverse flags come from:
			// the joystick check boxes and sliders, or pplMap's flags together with the multi-use
			// wheel flag.
			card.PPL = (ushort)pplMap.PPL;

			if (card.PPLIsJoystick) {
				card.RX = _rx;
				card.RY = _ry;
				card.RZ = _rz;

				card.JoystickDeadzone = _deadzone;
				card.JoystickNormalScale = _normalScale;
				card.JoystickPressedScale = _pressedScale;
			} else {
				card.RX = pplMap.XReversed;
				card.RY = pplMap.YReversed;
				card.RZ = pplMap.ZReversed;
				card.ReverseMultiUseWheel = _rmu;
			}
			card.NegAngles = _negAngles;
			card.XLeftR = _xlr;
			card.RDX = _rdx;
			card.RDY = _rdy;
			card.RDZ = _rdz;
			card.RDA = _rda;

			card.LimPolX = _xlimpol;
			card.LimPolY = _ylimpol;
			card.LimPolZ = _zlimpol;

			// Reduce is written without an Error check.
			card.Reduce = Convert.ToUInt16(stbReduce.NumericValue);

			// Ends the tick pause that Apply started. The motor-reverse flags and TTL settings are
			// written after this call.
			card.PauseTick(false);

			card.RMX = _rmx;
			card.RMY = _rmy;
			card.RMZ = _rmz;
			card.RMA = _rma;

			ttl1.Apply(card);
			ttl2.Apply(card);
			ttl3.Apply(card);

        }
        /// <summary>
        /// Returns the description followed by the port in parentheses, or "Card" when no card is
        /// connected. Combo and button state is read through the Dispatcher, so Apply also works
        /// from another thread. Type and subtype go onto the card before InternalApply, so any
        /// later code sees the new type.
        /// </summary>
        public string Apply() {
            if (DisplayCard != null) {
                ushort type = DisplayCard.Type;
                ushort subtype = DisplayCard.SubType;
                bool condenser = false, turret = false;
                this.Dispatcher.Invoke(() => {
                    type = (ushort)GetTypeFromCombo();
                    subtype = (ushort)GetStageTypeFromCombo();
                    condenser = this.btnSeparateCondenser.Visibility == Visibility.Visible;
                    turret = this.btnSeparateSauronTurret.Visibility == Visibility.Visible;
                });

                // The tick stays paused until InternalApply ends with PauseTick(false).
                DisplayCard.PauseTick(true);

                DisplayCard.Type = type;
                DisplayCard.SubType = subtype;
				this.InternalApply(this.DisplayCard);

				// The objective values are written to DisplayCard after InternalApply, using the
				// combo's type for the sign.
				ApplyObjectiveCalibration();

                // A linked card gets the same control values only when it is found again now as a
                // Motion2Card and its separate button was visible when Apply began.
                this.DisplayCard.FindCondensor();
                if (this.DisplayCard.Condenser is Motion2Card && condenser) {
                    InternalApply((Motion2Card)this.DisplayCard.Condenser);
                }
                this.DisplayCard.FindSauronTurret();
                if (this.DisplayCard.SauronTurret is Motion2Card && turret) {
                    InternalApply((Motion2Card)this.DisplayCard.SauronTurret);
                }

                return DisplayCard.Description + " (" + DisplayCard.Port + ")";
            } else {
                return "Card";
            }
        }
		/// <summary>
		/// Loads default values for the combo's type into the controls without touching the card;
		/// nothing is stored until Apply. Each type branch sets the slow jog speed, top speeds,
		/// micro-steps and a shared current pair. The stage-like branches then vary the XY
		/// micro-steps by subtype. The shared tail sets profile, limits, scales and check boxes for
		/// every type.
		/// </summary>
		public void Defaults() {
			// Run and standby currents shared by all four axes. For types that match no case, they
			// stay empty and the tail clears the boxes.
			string curr_xy_run = "";
			string curr_xy_standby = "";
			SubType_t t = this.GetTypeFromCombo();
			switch (t) {
				case SubType_t.MCM3000_LARGE_12_16_IM:
				case SubType_t.MCM3000_LARGE_12_16_IPA:
				case SubType_t.MCM3000_LARGE_17_18_IM:
				case SubType_t.MCM3000_LARGE_18_20_MPA:
				case SubType_t.MCM1000_Mini:
					sldJSSpeed.Value = 0.5;
					// Top speeds are given in microns and shown in the user's units.
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(3800);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(3800);
					curr_xy_run = "460";
					curr_xy_standby = "330";
					stbUSX.TextContent = "2000";
					stbUSY.TextContent = "2000";
					stbUSZ.TextContent = "2000";
					stbUSA.TextContent = "2000";
					break;
				case SubType_t.MCM3000_LARGE_18_20_IPA:
				case SubType_t.MCM3000_LARGE_17_18_MPA:
				case SubType_t.MCM3000_SMALL_IM:
				case SubType_t.MinScope:
				case SubType_t.MICRO_Biologist:
				case SubType_t.MCM1000_Mini_Joystick:
				case SubType_t.MCM1000_Mini_3_Wheel:
				case SubType_t.MCM3000_LARGE_18_20_IPAS:
					sldJSSpeed.Value = 0.1;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					curr_xy_run = "545";
					curr_xy_standby = "330";
					stbUSX.TextContent = "1600";
					stbUSY.TextContent = "1600";
					stbUSZ.TextContent = "1600";
					stbUSA.TextContent = "1600";
					break;
				case SubType_t.MCM3000_SMALL_MPA:
					sldJSSpeed.Value = 0.1;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					curr_xy_run = "545";
					curr_xy_standby = "450";
					stbUSX.TextContent = "1600";
					stbUSY.TextContent = "1600";
					stbUSZ.TextContent = "1600";
					stbUSA.TextContent = "1600";
					break;
				case SubType_t.MCM1000_Small:
					sldJSSpeed.Value = 0.1;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(4500);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(4500);
					curr_xy_run = "460";
					curr_xy_standby = "330";
					stbUSX.TextContent = "2540";
					stbUSY.TextContent = "2540";
					stbUSZ.TextContent = "2000";
					stbUSA.TextContent = "2000";
					break;
				case SubType_t.MCM3000_STAGE:
					sldJSSpeed.Value = 0.5;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					curr_xy_run = "460";
					curr_xy_standby = "330";
					stbUSZ.TextContent = "1600";
					stbUSA.TextContent = "1600";
					// For MCM3000_STAGE, the XY micro-steps depend on the stage subtype. LinLab,
					// LinScan and Mini get 2000. Small, LinCam, the actuator and SISCAM_MTL get
					// 2540. Mini_Z_Motor also fixes per-axis currents. A subtype with no case
					// keeps the XY boxes as they were.
					switch (this.GetStageTypeFromCombo()) {
						case SubType_t.LinLab_MCM3000 :
						case SubType_t.LinScan_MCM3000:
						case SubType_t.MCM1000_Mini :
							stbUSX.TextContent = "2000";
							stbUSY.TextContent = "2000";
							break;
						case SubType_t.Mini_Z_Motor :
							stbUSX.TextContent = "1600";
							stbUSY.TextContent = "1600";
							stbXRun.TextContent = "545";
							stbYRun.TextContent = "545";
							stbZRun.TextContent = "375";
							stbARun.TextContent = "375";
							// null tells the tail not to overwrite the per-axis run currents just
							// set.
							curr_xy_run = null;
							stbXStandby.TextContent = "330";
							stbYStandby.TextContent = "330";
							stbZStandby.TextContent = "235";
							stbAStandby.TextContent = "235";
							curr_xy_standby = null;
							break;
						case SubType_t.MCM1000_Small :
						case SubType_t.LinCam_MCM3000 :
						case SubType_t.Miniature_Actuator :
						case SubType_t.SISCAM_MTL :
							stbUSX.TextContent = "2540";
							stbUSY.TextContent = "2540";
							break;
    					default :
							break;
					}
					break;
				case SubType_t.SISCAM_MTL:
					sldJSSpeed.Value = 0.5;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2000);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2000);
					curr_xy_run = "624";
					curr_xy_standby = "450";
					stbUSZ.TextContent = "1200";
					stbUSA.TextContent = "1200";
					// Same subtype split as the MCM3000_STAGE branch, except that the SISCAM_Aux
					// subtype also gets 2540.
					switch (this.GetStageTypeFromCombo()) {
						case SubType_t.LinLab_MCM3000 :
						case SubType_t.LinScan_MCM3000:
						case SubType_t.MCM1000_Mini :
							stbUSX.TextContent = "2000";
							stbUSY.TextContent = "2000";
							break;
						case SubType_t.Mini_Z_Motor :
							stbUSX.TextContent = "1600";
							stbUSY.TextContent = "1600";
							stbXRun.TextContent = "545";
							stbYRun.TextContent = "545";
							stbZRun.TextContent = "375";
							stbARun.TextContent = "375";
							curr_xy_run = null;
							stbXStandby.TextContent = "330";
							stbYStandby.TextContent = "330";
							stbZStandby.TextContent = "235";
							stbAStandby.TextContent = "235";
							curr_xy_standby = null;
							break;
						case SubType_t.MCM1000_Small :
						case SubType_t.LinCam_MCM3000 :
						case SubType_t.Miniature_Actuator :
						case SubType_t.SISCAM_MTL :
						case SubType_t.SISCAM_Aux :
							stbUSX.TextContent = "2540";
							stbUSY.TextContent = "2540";
							break;
    					default :
							break;
					}
					break;
				case SubType_t.LinLab_Small:
				case SubType_t.Miniature_Actuator:
					sldJSSpeed.Value = 0.5;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					curr_xy_run = "460";
					curr_xy_standby = "330";
					stbUSX.TextContent = "2540";
					stbUSY.TextContent = "2540";
					stbUSZ.TextContent = "1600";
					stbUSA.TextContent = "1600";
					break;
                case SubType_t.SISCAM_Aux:
                    sldJSSpeed.Value = 0.5;
                    stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
                    stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
                    curr_xy_run = "624";
                    curr_xy_standby = "450";
                    stbUSZ.TextContent = "1200";
                    stbUSA.TextContent = "1200";
                    stbUSX.TextContent = "2540";
                    stbUSY.TextContent = "2540";
                    stbUSZ.TextContent = "1600";
                    stbUSA.TextContent = "1600";
                    stbSauronPos1Desc.TextContent = "Fluorescent 1";
                    stbSauronPos2Desc.TextContent = "Fluorescent 2";
                    stbSauronPos3Desc.TextContent = "Fluorescent 3";
                    stbSauronSpeed.TextContent = "1505500";
                    // SISCAM_Aux uses the same subtype split as SISCAM_MTL, after setting the
                    // turret names and speed.
                    switch (this.GetStageTypeFromCombo()) {
						case SubType_t.LinLab_MCM3000:
                        case SubType_t.LinScan_MCM3000:
                        case SubType_t.MCM1000_Mini :
                            stbUSX.TextContent = "2000";
                            stbUSY.TextContent = "2000";
                            break;
						case SubType_t.Mini_Z_Motor :
							stbUSX.TextContent = "1600";
							stbUSY.TextContent = "1600";
							stbXRun.TextContent = "545";
							stbYRun.TextContent = "545";
							stbZRun.TextContent = "375";
							stbARun.TextContent = "375";
							curr_xy_run = null;
							stbXStandby.TextContent = "330";
							stbYStandby.TextContent = "330";
							stbZStandby.TextContent = "235";
							stbAStandby.TextContent = "235";
							curr_xy_standby = null;
							break;
                        case SubType_t.MCM1000_Small :
                        case SubType_t.LinCam_MCM3000 :
                        case SubType_t.Miniature_Actuator :
                        case SubType_t.SISCAM_MTL :
                        case SubType_t.SISCAM_Aux :
                            stbUSX.TextContent = "2540";
                            stbUSY.TextContent = "2540";
                            break;
                        default :
                            break;
                    }
                    break;
				case SubType_t.Linstar_2_5inch:
					sldJSSpeed.Value = 0.5;
					stbTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					stbJTop.TextContent = UnitConvert.PrintMicronsToUnits(2300);
					curr_xy_run = "624";
					curr_xy_standby = "330";
					stbUSX.TextContent = "2540";
					stbUSY.TextContent = "2540";
					stbUSZ.TextContent = "1600";
					stbUSA.TextContent = "1600";
					stbSauronPos1Desc.TextContent = "Fluorescent 1";
					stbSauronPos2Desc.TextContent = "Fluorescent 2";
					stbSauronPos3Desc.TextContent = "Fluorescent 3";
					stbSauronSpeed.TextContent = "1505500";
					break;
				default:
					break;
			}

			// These values apply to every type. Profile index 1 means a freshly defaulted card is
			// saved with the non-trapezoid profile.
			stbOBJSS.TextContent = "30";
			stbOBJSD.TextContent = "35000";
			stbObjRearDesc.TextContent = "Rear";
			stbObjFrontDesc.TextContent = "Front";
			stbOBJL.TextContent = "10000";
			cmbSpeed.SelectedIndex = 0;

			stbFirst.TextContent = UnitConvert.PrintMicronsToUnits(50);
			stbJerk.TextContent = "10";
			stbAcc.TextContent = UnitConvert.PrintMicronsToUnits(19500);
			sldJAcc.Value = 19500;
			sldJSpeed.Value = 80;
			cmbProfile.SelectedIndex = 1;

			stbHighl.TextContent = "60000";
			stbLowl.TextContent = "10000";
			stbIntol.TextContent = "20";
			stbOuttol.TextContent = "100";
			// LinLab_Small gets 560 on X only; Y, Z and A take the branch value. For example, with
			// curr_xy_run at "460", X shows 560 and the others show 460.
			if (curr_xy_run != null) {
				if (t == SubType_t.LinLab_Small) {
					stbXRun.TextContent = "560";
				} else {
					stbXRun.TextContent = curr_xy_run;
				}
				stbYRun.TextContent = curr_xy_run;
				stbZRun.TextContent = curr_xy_run;
				stbARun.TextContent = curr_xy_run;
			}
			if (curr_xy_standby != null) {
				stbXStandby.TextContent = curr_xy_standby;
				stbYStandby.TextContent = curr_xy_standby;
				stbZStandby.TextContent = curr_xy_standby;
				stbAStandby.TextContent = curr_xy_standby;
			}

			pplMap.XReversed = true;
			pplMap.YReversed = true;
			pplMap.ZReversed = true;

			pplMap.PPL = 0;

			chkARX.IsChecked = false;
			chkARY.IsChecked = false;
			chkARZ.IsChecked = false;
			chkLX.IsChecked = false;
			chkLY.IsChecked = false;
			chkLZ.IsChecked = false;
			chkREVMU.IsChecked = false;
			chkRevMX.IsChecked = false;
			chkRevMY.IsChecked = false;
			chkRevMZ.IsChecked = false;
			chkRevMA.IsChecked = false;
			// Negative angles are only ever switched on here, for the three-wheel Mini. Every
			// other type keeps the box's current state.
			if (t == SubType_t.MCM1000_Mini_3_Wheel) {
				chkNegAngles.IsChecked = true;
			}

			stbScaleX.TextContent = "1";
			stbScaleY.TextContent = "1";
			stbScaleZ.TextContent = "1";
			stbScaleA.TextContent = "1";

			stbReduce.TextContent = "1000";

			ttl1.Default();
			ttl2.Default();
			ttl3.Default();
		}
		#endregion Card Support
		#region Settings Events

		private void lblJoyDeadzone_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		}
		private void lblJoyNormalScale_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		}
		private void lblJoyPressedScale_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		}

		/// <summary>
		/// Centre and range recording start after the first OK. Once range recording has started,
		/// CalibrateJoystickRange(false) always ends it, whatever the user answers at step 2 or
		/// step 3.
		/// </summary>
		private void btnCalibrateJoystick_Click(object sender, RoutedEventArgs e) {

			bool range = false;

			if (MessageBox.Show(Application.Current.Resources["UCS_M2C_JoyCalibrateStep1"].ToString(), Application.Current.Resources["UCS_M2C_JoyCalibrateTitleStep1"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
				DisplayCard.CalibrateJoystickCenter();
				DisplayCard.CalibrateJoystickRange(true);
				range = true;
				if (MessageBox.Show(Application.Current.Resources["UCS_M2C_JoyCalibrateStep2"].ToString(), Application.Current.Resources["UCS_M2C_JoyCalibrateTitleStep2"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK) {
					MessageBox.Show(Application.Current.Resources["UCS_M2C_JoyCalibrateStep3"].ToString(), Application.Current.Resources["UCS_M2C_JoyCalibrateTitleStep3"].ToString(), MessageBoxButton.OKCancel, MessageBoxImage.Question);
				}
			}
			if (range) {
				DisplayCard.CalibrateJoystickRange(false);
			}

		}

        /// <summary>
        /// Runs the card's turret calibration directly, with no prompt.
        /// </summary>
        private void btnSauronCalibrate_Click(object sender, RoutedEventArgs e) {
            DisplayCard.SauronCalibrate();
        }
		#endregion


	}
}
