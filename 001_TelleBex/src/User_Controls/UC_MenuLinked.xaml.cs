using System;
using System.Windows;
using System.Windows.Controls;
using TelleBex.Backend;
using static TelleBex.Backend.LL2Control;
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for UC_MenuLinked.xaml
    /// </summary>
    public partial class uC_MenuLinked : UserControl
    {
        // Settings is the program's settings here, not the namespace User_Controls.Settings.
        private static Backend.LL2Settings Settings { get { return Backend.LL2Control.Settings; } }
        private MenuFunctions CurrentFunctions;

        /// <summary>
        /// Last value of DevMode.DevMenu() that RefreshHidden applied. It starts at 0, so the first
        /// refresh changes visibility only when DevMenu() returns something other than 0.
        /// </summary>
        private uint _DevMode;

        public uC_MenuLinked()
        {
            // Must run before RefreshHidden, because the named menu items are created by
            // InitializeComponent and are null before it.
            InitializeComponent();
            RefreshHidden();
        }


        /// <summary>
        /// Sets the correct visibility for device type
        /// </summary>
        /// <param name="function">New Functions class of the current devices</param>
        public void DisplayFunctions(MenuFunctions function)
        {
            // Stored for every click handler. Each handler casts it with "as" and does nothing
            // when the type does not match. Until this method is first called the field is null,
            // so device-specific clicks are ignored.
            CurrentFunctions = function;
            
            //hide all menus
            mnuMoveV1.Visibility = Visibility.Collapsed;
            mnuSetupV1.Visibility = Visibility.Collapsed;
            mnuMoveV2.Visibility = Visibility.Collapsed;
            mnuSetupV2.Visibility = Visibility.Collapsed;
            mnuHeater.Visibility = Visibility.Collapsed;
            mnuSetupH.Visibility = Visibility.Collapsed;
            mnuPerf.Visibility = Visibility.Collapsed;
            mnuStAmp.Visibility = Visibility.Collapsed;
            mnuHeaterV2.Visibility = Visibility.Collapsed;
            mnuSetupHV2.Visibility = Visibility.Collapsed;

            //show the correct menus
            if (CurrentFunctions is MotionFunctions)
            {
                mnuMoveV1.Visibility = Visibility.Visible;
                mnuSetupV1.Visibility = Visibility.Visible;
                // Runs only for v1 devices. The per-item visibility below depends on what the
                // device reports, not just its type.
                TypeVisibilityMotionV1();
            }
            else if (CurrentFunctions is Motion2Functions)
            {
                mnuMoveV2.Visibility = Visibility.Visible;
                mnuSetupV2.Visibility = Visibility.Visible;
                // Runs only for v2 devices. The v2 items have their own names and checks, separate
                // from the v1 ones.
                TypeVisibilityMotionV2();
            }
            else if (CurrentFunctions is HeaterFunctions)
            {
                mnuHeater.Visibility = Visibility.Visible;
                mnuSetupH.Visibility = Visibility.Visible;
            }
            else if (CurrentFunctions is PerfusionFunctions) mnuPerf.Visibility = Visibility.Visible;
            else if (CurrentFunctions is StAmpFunctions) mnuStAmp.Visibility = Visibility.Visible;
            else if (CurrentFunctions is Heater2Functions)
            {
                mnuHeaterV2.Visibility = Visibility.Visible;
                mnuSetupHV2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Checks what v1 MotionFunctions are enabled on this system and sets the visibility appropriately
        /// </summary>
        private void TypeVisibilityMotionV1()
        {
            // Safe to call for any device type: it returns without touching the v1 items unless
            // the current device is a MotionFunctions.
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            mnuStepIn.Visibility = MenuFunctions.bool2Vis(f.StepInVisibility());
            mnuStepOut.Visibility = MenuFunctions.bool2Vis(f.StepOutVisibility());
            mnuCreeper.Visibility = MenuFunctions.bool2Vis(f.CreeperVisibility());
            // Auto angle and set angle share one capability check, so they always appear or hide
            // together.
            mnuAAA.Visibility = MenuFunctions.bool2Vis(f.AngleVisibility());
            mnuSetAA.Visibility = MenuFunctions.bool2Vis(f.AngleVisibility());
        }

        /// <summary>
        /// Checks what v2 Motion2Functions are enabled on this system and sets the visibility appropriately
        /// </summary>
        private void TypeVisibilityMotionV2()
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            mnuStepInV2.Visibility = MenuFunctions.bool2Vis(f.StepInVisibility());
            mnuStepOutV2.Visibility = MenuFunctions.bool2Vis(f.StepOutVisibility());
            // As in v1, the auto-angle and set-angle items share one check and always appear or
            // hide together.
            mnuAAAV2.Visibility = MenuFunctions.bool2Vis(f.AngleVisibility());
            mnuSetAAV2.Visibility = MenuFunctions.bool2Vis(f.AngleVisibility());
            mnuCalibFocusV2.Visibility = MenuFunctions.bool2Vis(f.CalibrateFocusVisibility());
            mnuMOCV2.Visibility = MenuFunctions.bool2Vis(f.CondenserVisibility());
        }

        /// <summary>
        /// Event handler for the Stop Event
        /// </summary>
        private void MenuItemStop_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.Stop();
        }

        /// <summary>
        /// Event handler for the HomeIn Event
        /// </summary>
        private void MenuItemHomeIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.HomeIn();
        }

        /// <summary>
        /// Event handler for the HomeOut Event
        /// </summary>
        private void MenuItemHomeOut_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.HomeOut();
        }

        /// <summary>
        /// Event handler for the StepIn Event
        /// </summary>
        private void MenuItemStepIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.StepIn();
        }

        /// <summary>
        /// Event handler for the StepOut Event
        /// </summary>
        private void MenuItemStepOut_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.StepOut();
        }

        /// <summary>
        /// Event handler for the M+ Event
        /// </summary>
        private void MenuItemMPlus_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.MPlus();
        }

        /// <summary>
        /// Event handler for the MR Event
        /// </summary>
        private void MenuItemMR_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.MR();
        }

        /// <summary>
        /// Event handler for the MC Event
        /// </summary>
        private void MenuItemMC_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.MC();
        }

        /// <summary>
        /// Event handler for the StoredPoints Event
        /// </summary>
        private void MenuItemStoredPoints_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.StoredPoints();
        }

        /// <summary>
        /// Event handler for the Creeper Event
        /// </summary>
        private void MenuItemCreeper_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.Creeper();
        }

        /// <summary>
        /// Event handler for the Goto Event
        /// </summary>
        private void MenuItemGoto_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.Goto();
        }

        /// <summary>
        /// Event handler for the Jog Event
        /// </summary>
        private void MenuItemJog_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.Jog();
        }

        /// <summary>
        /// Event handler for the Tap Event
        /// </summary>
        private void MenuItemJoy_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.Joy();
        }

        /// <summary>
        /// Event handler for the Home In Offset Event
        /// </summary>
        private void MenuItemSetHomeInOff_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.SetDynamicHomeInOffset();
        }

        /// <summary>
        /// Event handler for the Set Home Out Position Event
        /// </summary>
        private void MenuItemSetHomeOutPos_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.SetHomeOutPosition();
        }

        /// <summary>
        /// Event handler for the Fix Home In Event
        /// </summary>
        private void MenuItemFixedHomeIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.SetFixedHomeIn();
        }

        /// <summary>
        /// Event handler for the Dynamic Home In Event
        /// </summary>
        private void MenuItemDynHomeIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.SetDynamicHomeIn();
        }

        /// <summary>
        /// Event handler for the Set Step Size Event
        /// </summary>
        private void MenuItemStepSize_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.SetStepSize();
        }

        /// <summary>
        /// Event handler for the Follow Event
        /// </summary>
        private void MenuItemFollow_Click(object sender, RoutedEventArgs e)
        {
            // Static call that does not read CurrentFunctions, so it runs whatever device is
            // shown, or none.
            MenuFunctions.Follow();
        }

        /// <summary>
        /// Event handler for the Auto Angle Event
        /// </summary>
        private void MenuItemAAA_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.AutoAngle();
        }

        /// <summary>
        /// Event handler for the Set Angle Event
        /// </summary>
        private void MenuItemSetAA_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as MotionFunctions;
            if (f == null) return;

            f.SetAngle();
        }

        /// <summary>
        /// Re-evaluates the v1 item visibility on every open, so it follows the device's current
        /// state rather than its state when DisplayFunctions ran.
        /// </summary>
        private void MenuItemSetup_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            TypeVisibilityMotionV1();
        }

        /// <summary>
        /// Refreshes the visibility options for menu items which will only be visible depending on the device type or current status
        /// </summary>
        private void RefreshHS1()
        {
            var f = CurrentFunctions as MotionFunctions;
            // Exits when the device is not a v1 motion device or has no card. Card() is called
            // again below rather than held, so each read goes through the accessor.
            if (f?.Card() == null) return;

            if (f.Card().FixedHomeIn)
            {
                // BeginInvoke queues the change and returns at once, so the items switch after the
                // current handler finishes. Each mode shows only the two items that lead to the
                // other mode. Fixed home-in offers "set home-in position" and "dynamic home-in".
                // Dynamic home-in offers "fixed home-in" and "dynamic offset".
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    mnuHS1_FixedHomeIn.Visibility = Visibility.Collapsed;
                    mnuHS1_SetHomeInPos.Visibility = Visibility.Visible;
                    mnuHS1_DynOffset.Visibility = Visibility.Collapsed;
                    mnuHS1_DynHomeIn.Visibility = Visibility.Visible;
                }));
                // Return after queuing the fixed-mode layout so the dynamic-mode layout below is
                // not queued as well. Both would run, and the later one would win.
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                mnuHS1_FixedHomeIn.Visibility = Visibility.Visible;
                mnuHS1_SetHomeInPos.Visibility = Visibility.Collapsed;
                mnuHS1_DynHomeIn.Visibility = Visibility.Collapsed;
                mnuHS1_DynOffset.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Refreshes the v1 home-in items from the card each time the submenu opens.
        /// </summary>
        private void mnuHomeSettingsV1_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshHS1();
        }

        /// <summary>
        /// Event handler for the v2 Stop Event
        /// </summary>
        private void MenuItemM2Stop_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Stop();
        }

        /// <summary>
        /// Event handler for the v2 HomeIn Event
        /// </summary>
        private void MenuItemM2HomeIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.HomeIn();
        }

        /// <summary>
        /// Event handler for the v2 HomeOut Event
        /// </summary>
        private void MenuItemM2HomeOut_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.HomeOut();
        }

        /// <summary>
        /// Event handler for the v2 StepIn Event
        /// </summary>
        private void MenuItemM2StepIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.StepIn();
        }

        /// <summary>
        /// Event handler for the v2 StepOut Event
        /// </summary>
        private void MenuItemM2StepOut_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.StepOut();
        }

        /// <summary>
        /// Event handler for the v2 Approach Event
        /// </summary>
        private void MenuItemM2Approach_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Approach();
        }

        /// <summary>
        /// Event handler for the v2 Objective Event
        /// </summary>
        private void MenuItemM2Obj_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.ChangeObjective();
        }

        /// <summary>
        /// Event handler for the v2 M+ Event
        /// </summary>
        private void MenuItemM2MPlus_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.MPlus();
        }

        /// <summary>
        /// Event handler for the v2 MR Event
        /// </summary>
        private void MenuItemM2MR_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.MR();
        }

        /// <summary>
        /// Event handler for the v2 MRB Event
        /// </summary>
        private void MenuItemM2MRB_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.MRB();
        }

        /// <summary>
        /// Event handler for the v2 MC Event
        /// </summary>
        private void MenuItemM2MC_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.MC();
        }

        /// <summary>
        /// Event handler for the StoredPoints Event
        /// </summary>
        private void MenuItemM2StoredPoints_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.StoredPoints();
        }

        /// <summary>
        /// Event handler for the Creeper Event
        /// </summary>
        private void MenuItemM2Creeper_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Creeper();
        }

        /// <summary>
        /// Event handler for the Goto Event
        /// </summary>
        private void MenuItemM2Goto_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Goto();
        }

        /// <summary>
        /// Event handler for the Jog Event
        /// </summary>
        private void MenuItemM2Jog_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Jog();
        }

        /// <summary>
        /// Event handler for the Joy Event
        /// </summary>
        private void MenuItemM2Joy_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Joy();
        }

        /// <summary>
        /// Event handler for the Limits Event
        /// </summary>
        private void MenuItemM2Limits_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.Limits();
        }

        /// <summary>
        /// Event handler for the Temperatures Event
        /// </summary>
        private void MenuItemM2Temperatures_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.TemperaturesGraph();
        }

        private void mnuMoveV2_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f != null)
            {
                // UpdatePPLPresent is called first, so the approach and objective visibility below
                // is read after that update.
                f.UpdatePPLPresent();

                mnuApproachV2.Visibility = MenuFunctions.bool2Vis(f.ApproachVisibility());
                // The check mark mirrors the device's approach state each time the submenu opens.
                mnuApproachV2.IsChecked = f.IsApproachEnabled();

                mnuObjV2.Visibility = MenuFunctions.bool2Vis(f.ObjectiveVisibility());
            }

            // Runs for every device type, even when the cast above fails, so dev-only items stay
            // current.
            RefreshHidden();
        }

        /// <summary>
        /// Event handler for the Home In Offset Event
        /// </summary>
        private void MenuItemM2SetHomeInOff_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.SetDynamicHomeInOffset();
            // Refreshed after the change so the home-settings submenu shows the options for the
            // new home-in mode. The v1 handlers do not do this; their submenu refreshes only when
            // opened.
            RefreshHS2();
        }

        /// <summary>
        /// Event handler for the Set Home Out Position Event
        /// </summary>
        private void MenuItemM2SetHomeOutPos_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.SetHomeOutPosition();
            RefreshHS2();
        }

        /// <summary>
        /// Event handler for the Fix Home In Event
        /// </summary>
        private void MenuItemM2FixedHomeIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.SetFixedHomeIn();
            RefreshHS2();
        }

        /// <summary>
        /// Event handler for the Dynamic Home In Event
        /// </summary>
        private void MenuItemM2DynHomeIn_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.SetDynamicHomeIn();
            RefreshHS2();
        }

        /// <summary>
        /// Event handler for the Set Step Size Event
        /// </summary>
        private void MenuItemM2StepSize_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.SetStepSize();
        }

        /// <summary>
        /// Event handler for the Auto Angle Event
        /// </summary>
        private void MenuItemM2AAA_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.AutoAngle();
            // Refreshed after the call so the check mark follows the card's AutoAngle flag.
            RefreshAAV2();
        }

        /// <summary>
        /// Event handler for the Set Angle Event
        /// </summary>
        private void MenuItemM2SetAA_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.SetAngle();
        }

        /// <summary>
        /// Event handler for the Calibrate Angle Event
        /// </summary>
        private void MenuItemCAV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.CalibrateAngle();
        }

        /// <summary>
        /// Event handler for the Calibrate Focus Event
        /// </summary>
        private void MenuItemM2CalibrateFocus_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.CalibrateFocus();
        }

        /// <summary>
        /// Event handler for the Condenser Event
        /// </summary>
        private void MenuItemM2MOC_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f == null) return;

            f.MOC();
        }


        /// <summary>
        /// Sets the auto-angle check mark from the card. Nothing changes when the device is not a
        /// v2 motion device.
        /// </summary>
        private void RefreshAAV2()
        {
            var f = CurrentFunctions as Motion2Functions;
            if (f != null)
                mnuAAAV2.IsChecked = f.Card().AutoAngle;
        }

        /// <summary>
        /// Refreshes the auto-angle check mark each time the v2 setup submenu opens.
        /// </summary>
        private void MenuItemSetupV2_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshAAV2();
        }

        /// <summary>
        /// Refreshes the visibility options for menu items which will only be visible depending on the device type or current status
        /// </summary>
        private void RefreshHS2()
        {
            var f = CurrentFunctions as Motion2Functions;
            // Same rule as RefreshHS1 for the v2 items: exit when the device is not a
            // Motion2Functions or has no card.
            if (f?.Card() == null) return;

            if (f.Card().FixedHomeIn)
            {
                // Queued on the dispatcher. The click handlers call this right after changing the
                // home-in mode, so the queued layout reflects the mode read here, just after the
                // change.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    mnuHS2_FixedHomeIn.Visibility = Visibility.Collapsed;
                    mnuHS2_SetHomeInPos.Visibility = Visibility.Visible;
                    mnuHS2_DynOffset.Visibility = Visibility.Collapsed;
                    mnuHS2_DynHomeIn.Visibility = Visibility.Visible;
                }));
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                mnuHS2_FixedHomeIn.Visibility = Visibility.Visible;
                mnuHS2_SetHomeInPos.Visibility = Visibility.Collapsed;
                mnuHS2_DynHomeIn.Visibility = Visibility.Collapsed;
                mnuHS2_DynOffset.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Refreshes the v2 home-in items from the card each time the submenu opens.
        /// </summary>
        private void mnuHomeSettings_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshHS2();
        }

        /// <summary>
        /// Refreshes the options for and opens the Heater TI/TD window
        /// </summary>
        private void MenuItemEnHeater_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
            {
                f.EnableDisable();
                // Refreshed after the toggle so the header shows the opposite of the new state:
                // "disable" while enabled, "enable" while disabled.
                RefreshEnHeater();
            }
        }

        /// <summary>
        /// Event handler for the Graph Event
        /// </summary>
        private void MenuItemGraph_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.Graph();
        }

        /// <summary>
        /// Event handler for the Export Event
        /// </summary>
        private void MenuItemExport_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.Export();
        }

        /// <summary>
        /// Refreshes the heater option names to reflect the chosen heater type
        /// </summary>
        private void RefreshEnHeater()
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
            {
                // Header text comes from the application resource dictionary by key, so it follows
                // the loaded language resources.
                if (f.Card().Enabled)
                    mnuEnHeater.Header = Application.Current.Resources["UC_ML_DisableHeater"];
                else
                    mnuEnHeater.Header = Application.Current.Resources["UC_ML_EnableHeater"];
            }
        }

        /// <summary>
        /// Refreshes the enable/disable header each time the heater submenu opens.
        /// </summary>
        private void MenuItemHeater_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshEnHeater();
        }

        /// <summary>
        /// Event handler for the Gains Event
        /// </summary>
        private void MenuItemGains_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.Gains();
        }

        /// <summary>
        /// Event handler for the Heater Delay Event
        /// </summary>
        private void MenuItemHeatingDelay_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.HeaterDelay();
        }

        /// <summary>
        /// Event handler for the Target Temperature Event
        /// </summary>
        private void MenuItemTT_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.TargetTemperature();
        }

        /// <summary>
        /// Event handler for the Maximum Temperature Event
        /// </summary>
        private void MenuItemMaxHT_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.MaxHeaterTemperature();
        }

        /// <summary>
        /// Event handler for the Calibrate Event
        /// </summary>
        private void MenuItemCalibrate_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.Calibrate();
        }
        
        /// <summary>
        /// Event handler for the Reset Calibration Event
        /// </summary>
        private void MenuItemResetCalibration_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.ResetCalibtration();
        }

        /// <summary>
        /// Event handler for the Rename Event
        /// </summary>
        private void MenuItemHRename_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as HeaterFunctions;
            if (f != null)
                f.Rename();
        }

        /// <summary>
        /// Event handler for the Pump Speed Event
        /// </summary>
        private void MenuItemPumpSpeed_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
                f.PumpSpeed();
        }

        /// <summary>
        /// Event handler for the Protocol Event
        /// </summary>
        private void MenuItemProtocol_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
                f.Protocol();
        }

        /// <summary>
        /// Event handler for the Pipe1 Event
        /// </summary>
        private void MenuItemP1_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Pipe(1);
                // Refreshed after the call so the check mark follows the card's Pipe value rather
                // than the item clicked.
                RefreshPipes();
            }
        }

        /// <summary>
        /// Event handler for the Pipe2 Event
        /// </summary>
        private void MenuItemP2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Pipe(2);
                RefreshPipes();
            }
        }

        /// <summary>
        /// Event handler for the Pipe3 Event
        /// </summary>
        private void MenuItemP3_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Pipe(3);
                RefreshPipes();
            }
        }

        /// <summary>
        /// Event handler for the Pipe4 Event
        /// </summary>
        private void MenuItemP4_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Pipe(4);
                RefreshPipes();
            }
        }

        /// <summary>
        /// Event handler for the Pipe5 Event
        /// </summary>
        private void MenuItemP5_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Pipe(5);
                RefreshPipes();
            }
        }

        /// <summary>
        /// Event handler for the B1 Event
        /// </summary>
        private void MenuItemB1_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Banks(1);
                // Refreshed from the card after the call, so the check mark shows what the card
                // reports.
                RefreshBanks();
            }
        }

        /// <summary>
        /// Event handler for the B2 Event
        /// </summary>
        private void MenuItemB2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Banks(2);
                RefreshBanks();
            }
        }

        /// <summary>
        /// Event handler for the B4 Event
        /// </summary>
        private void MenuItemB4_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                f.Banks(4);
                RefreshBanks();
            }
        }

        /// <summary>
        /// Event handler for the Stored Speeds Event
        /// </summary>
        private void MenuItemStoredSpeeds_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
                f.StoredSpeeds();
        }

        /// <summary>
        /// Event handler for the Rename Event
        /// </summary>
        private void MenuItemPRename_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
                f.Rename();
        }

        /// <summary>
        /// Event handler for the Pipes sub menu
        /// </summary>
        private void RefreshPipes()
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                // Clear all five first so at most one pipe is ever checked. A Pipe value outside
                // 1–5 leaves none checked.
                mnuP1.IsChecked = false;
                mnuP2.IsChecked = false;
                mnuP3.IsChecked = false;
                mnuP4.IsChecked = false;
                mnuP5.IsChecked = false;
                switch (f.Card().Pipe)
                {
                    case 1:
                        mnuP1.IsChecked = true;
                        break;
                    case 2:
                        mnuP2.IsChecked = true;
                        break;
                    case 3:
                        mnuP3.IsChecked = true;
                        break;
                    case 4:
                        mnuP4.IsChecked = true;
                        break;
                    case 5:
                        mnuP5.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Event handler for the Banks sub menu
        /// </summary>
        private void RefreshBanks()
        {
            var f = CurrentFunctions as PerfusionFunctions;
            if (f != null)
            {
                // Banks takes only the values 1, 2 and 4 here. Any other value, including 3,
                // leaves no bank checked.
                mnuB1.IsChecked = false;
                mnuB2.IsChecked = false;
                mnuB4.IsChecked = false;
                switch (f.Card().Banks)
                {
                    case 1:
                        mnuB1.IsChecked = true;
                        break;
                    case 2:
                        mnuB2.IsChecked = true;
                        break;
                    case 4:
                        mnuB4.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Event handler for the Pipes sub menu
        /// </summary>
        private void MenuItemPipe_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshPipes();
        }

        /// <summary>
        /// Event handler for the Banks sub menu
        /// </summary>
        private void MenuItemBanks_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshBanks();
        }

        /// <summary>
        /// Event handler for the Station 0 Event
        /// </summary>
        private void MenuItemA0_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as StAmpFunctions;
            if (f != null)
            {
                f.Station(0);
                // Refreshed from the card after the call, so the check mark follows the reported
                // station.
                RefreshStAmpStation();
            }
        }

        /// <summary>
        /// Event handler for the Station 1 Event
        /// </summary>
        private void MenuItemA1_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as StAmpFunctions;
            if (f != null)
            {
                f.Station(1);
                RefreshStAmpStation();
            }
        }

        /// <summary>
        /// Event handler for the Station 2 Event
        /// </summary>
        private void MenuItemA2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as StAmpFunctions;
            if (f != null)
            {
                f.Station(2);
                RefreshStAmpStation();
            }
        }

        /// <summary>
        /// Event handler for the Station 3 Event
        /// </summary>
        private void MenuItemA3_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as StAmpFunctions;
            if (f != null)
            {
                f.Station(3);
                RefreshStAmpStation();
            }
        }

        /// <summary>
        /// Event handler for the Empty Station Event
        /// </summary>
        private void MenuItemAE_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as StAmpFunctions;
            if (f != null)
            {
                // Station 4 is the empty station. It maps to mnuAmpE in RefreshStAmpStation.
                f.Station(4);
                RefreshStAmpStation();
            }
        }

        /// <summary>
        /// Refreshes the displayed status of the Station buttons
        /// </summary>
        private void RefreshStAmpStation()
        {
            var f = CurrentFunctions as StAmpFunctions;
            if (f != null)
            {
                // Clear all five first so at most one station is checked. A Station value outside
                // 0–4 leaves none checked.
                mnuAmp0.IsChecked = false;
                mnuAmp1.IsChecked = false;
                mnuAmp2.IsChecked = false;
                mnuAmp3.IsChecked = false;
                mnuAmpE.IsChecked = false;
                switch (f.Card().Station)
                {
                    case 0:
                        mnuAmp0.IsChecked = true;
                        break;
                    case 1:
                        mnuAmp1.IsChecked = true;
                        break;
                    case 2:
                        mnuAmp2.IsChecked = true;
                        break;
                    case 3:
                        mnuAmp3.IsChecked = true;
                        break;
                    case 4:
                        mnuAmpE.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Refreshes the station check marks from the card each time the submenu opens.
        /// </summary>
        private void MenuItemStation_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            RefreshStAmpStation();
        }

        /// <summary>
        /// Event handler for the Export Event
        /// </summary>
        private void MenuItemExportV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Heater2Functions;
            if (f != null)
                f.Export();
        }

        /// <summary>
        /// Event handler for the Target Temperature Event
        /// </summary>
        private void MenuItemTTV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Heater2Functions;
            if (f != null)
                f.TargetTemperature();
        }

        /// <summary>
        /// Event handler for the Bath Offset Event
        /// </summary>
        private void MenuItemBathOffV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Heater2Functions;
            if (f != null)
                f.BathOffset();
        }

        /// <summary>
        /// Event handler for the Reset Bath Offset Event
        /// </summary>
        private void MenuItemBathOffResetV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Heater2Functions;
            if (f != null)
                f.ResetBathOffset();
        }

        /// <summary>
        /// Event handler for the Heater Offset Event
        /// </summary>
        private void MenuItemHeaterOffV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Heater2Functions;
            if (f != null)
                f.HeaterOffset();
        }

        /// <summary>
        /// Event handler for the Reset Heater Offset Event
        /// </summary>
        private void MenuItemHeaterOffResetV2_Click(object sender, RoutedEventArgs e)
        {
            var f = CurrentFunctions as Heater2Functions;
            if (f != null)
                f.ResetHeaterOffset();
        }

        /// <summary>
        /// Event handler for the Status Visibility Event
        /// </summary>
        private void MenuItemStatusBar_Click(object sender, RoutedEventArgs e)
        {
            // Flips the stored setting, then mirrors the new value into the check mark. The same
            // pattern is used by the zero-buttons and keep-on-top items.
            Settings.StatusBar = !Settings.StatusBar;
            mnuStatus.IsChecked = Settings.StatusBar;
        }

        /// <summary>
        /// Event handler for the Zero Buttons Visibility Event
        /// </summary>
        private void MenuItemZeroButtons_Click(object sender, RoutedEventArgs e)
        {
            Settings.MotionZero = !Settings.MotionZero;
            mnuZeroButtons.IsChecked = Settings.MotionZero;
        }

        /// <summary>
        /// Event handler for the KeepOnTop Toggle Event
        /// </summary>
        private void MenuItemKeepOnTop_Click(object sender, RoutedEventArgs e)
        {
            Settings.KeepOnTop = !Settings.KeepOnTop;
            mnuKeepOnTop.IsChecked = Settings.KeepOnTop;
        }

        private void MenuItemView_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            // Re-read on every open, so the three check marks always match the stored settings
            // when the menu shows.
            mnuStatus.IsChecked = Settings.StatusBar;
            mnuZeroButtons.IsChecked = Settings.MotionZero;
            mnuKeepOnTop.IsChecked = Settings.KeepOnTop;
        }

        private void SetHUnits(HeaterUnits units)
        {
            // Clear all three first so only the chosen unit is checked.
            mnuHUC.IsChecked = false;
            mnuHUF.IsChecked = false;
            mnuHUK.IsChecked = false;
            switch (units)
            {
                case HeaterUnits.Celsius:
                    mnuHUC.IsChecked = true;
                    // The unit is written in three places: the check mark, the stored settings and
                    // Core.SetHeaterUnits.
                    Settings.HeaterUnits = HeaterUnits.Celsius;
                    Core.SetHeaterUnits(HeaterUnits.Celsius);
                    break;
                case HeaterUnits.Fahrenheit:
                    mnuHUF.IsChecked = true;
                    Settings.HeaterUnits = HeaterUnits.Fahrenheit;
                    Core.SetHeaterUnits(HeaterUnits.Fahrenheit);
                    break;
                case HeaterUnits.Kelvin:
                    mnuHUK.IsChecked = true;
                    Settings.HeaterUnits = HeaterUnits.Kelvin;
                    Core.SetHeaterUnits(HeaterUnits.Kelvin);
                    break;
            }

            // Core.HUnits is copied from Settings after the switch. For a value outside the three
            // cases, Settings keeps its previous unit, Core.HUnits is set back to it, and no item
            // is checked.
            Core.HUnits = Settings.HeaterUnits;
        }

        private void RefreshHUnits()
        {
            mnuHUC.IsChecked = false;
            mnuHUF.IsChecked = false;
            mnuHUK.IsChecked = false;
            // Reads Core.HUnits, which SetHUnits keeps equal to Settings.HeaterUnits.
            switch (Core.HUnits)
            {
                case HeaterUnits.Celsius:
                    mnuHUC.IsChecked = true;
                    break;
                case HeaterUnits.Fahrenheit:
                    mnuHUF.IsChecked = true;
                    break;
                case HeaterUnits.Kelvin:
                    mnuHUK.IsChecked = true;
                    break;
            }
        }

        private void SetMUnits(MotionUnits units)
        {
            // The whole body is queued on the dispatcher, not run inline. The check marks,
            // Settings.MotionUnits, Core.SetMotionUnits and Core.MUnits all change only after the
            // click handler has returned. Code that reads Settings.MotionUnits right after calling
            // this still sees the old unit.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                mnuMUum.IsChecked = false;
                mnuMUmm.IsChecked = false;
                // units is captured by the queued lambda, so the value passed in is the one
                // applied when it runs.
                switch (units)
                {
                    case MotionUnits.um:
                        mnuMUum.IsChecked = true;
                        Settings.MotionUnits = MotionUnits.um;
                        Core.SetMotionUnits(MotionUnits.um);
                        break;
                    case MotionUnits.mm:
                        mnuMUmm.IsChecked = true;
                        Settings.MotionUnits = MotionUnits.mm;
                        Core.SetMotionUnits(MotionUnits.mm);
                        break;
                }

                // Copied from Settings after the switch. A value outside um and mm leaves both
                // Settings and Core.MUnits at the previous unit, with neither item checked.
                Core.MUnits = Settings.MotionUnits;
            }));
        }

        private void RefreshMUnits()
        {
            mnuMUum.IsChecked = false;
            mnuMUmm.IsChecked = false;
            // Reads Settings.MotionUnits. SetMUnits updates it only when its queued action runs.
            switch (Settings.MotionUnits)
            {
                case MotionUnits.um:
                    mnuMUum.IsChecked = true;
                    break;
                case MotionUnits.mm:
                    mnuMUmm.IsChecked = true;
                    break;
            }
        }

        private void MenuItemHUC_Click(object sender, RoutedEventArgs e)
        {
            SetHUnits(HeaterUnits.Celsius);
        }

        private void MenuItemHUF_Click(object sender, RoutedEventArgs e)
        {
            SetHUnits(HeaterUnits.Fahrenheit);
        }

        private void MenuItemHUK_Click(object sender, RoutedEventArgs e)
        {
            SetHUnits(HeaterUnits.Kelvin);
        }

        private void MenuItemMUU_Click(object sender, RoutedEventArgs e)
        {
            SetMUnits(MotionUnits.um);
        }

        private void MenuItemMUM_Click(object sender, RoutedEventArgs e)
        {
            SetMUnits(MotionUnits.mm);
        }

        /// <summary>
        /// Event handler for the Terminal Event
        /// </summary>
        private void MenuItemTerminal_Click(object sender, RoutedEventArgs e)
        {
            // Static call, independent of the current device. Its menu item is shown or hidden by
            // RefreshHidden via Dev_Menu.Terminal.
            MenuFunctions.Terminal();
        }

        /// <summary>
        /// Event handler for the Force Event
        /// </summary>
        private void MenuItemForce_Click(object sender, RoutedEventArgs e)
        {
            MenuFunctions.Force();
        }

        /// <summary>
        /// Event handler for the Debug Event
        /// </summary>
        private void MenuItemDebug_Click(object sender, RoutedEventArgs e)
        {
            MenuFunctions.Debug();
        }

        /// <summary>
        /// Event handler for the LogFile Event
        /// </summary>
        private void MenuItemLogFilePath_Click(object sender, RoutedEventArgs e)
        {
            MenuFunctions.LogPaths();
        }

        /// <summary>
        /// Event handler for the Settings Event
        /// </summary>
        private void MenuItemSettings_Click(object sender, RoutedEventArgs e)
        {
            MenuFunctions.Settings();
        }

        /// <summary>
        /// Event handler for the XBox Controller Event
        /// </summary>
        private void MenuItemXBoxController_Click(object sender, RoutedEventArgs e)
        {
            MenuFunctions.XBoxController();
        }

        /// <summary>
        /// Event handler for the Connect Event
        /// </summary>
        private void MenuItemConnect_Click(object sender, RoutedEventArgs e)
        {
            MenuFunctions.Connect();
        }
        

        /// <summary>
        /// Event handler for the hUnits sub menu
        /// </summary>
        private void MenuItemHUnits_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            // Refreshes the heater-unit check marks from Core.HUnits each time the submenu opens.
            RefreshHUnits();
        }

        /// <summary>
        /// Event handler for the mUnits sub menu
        /// </summary>
        private void MenuItemMUnits_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            // Refreshes the motion-unit check marks from Settings.MotionUnits each time the
            // submenu opens.
            RefreshMUnits();
        }

        /// <summary>
        /// Method to hide submenu's within the settings menu
        /// </summary>
        private void MenuItemSettings_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            // Bit test on Core.HasFlags(). Either of the two lowest bits (0x01, 0x02) shows the
            // motion-units submenu. Either of 0x04 or 0x08 shows the heater-units submenu. For
            // example, a value of 0x05 shows both, 0x02 shows only motion units, and 0 collapses
            // both.
            var devices = Core.HasFlags();

            if ((devices & 0x01) > 0 || ((devices & 0x02) > 0))
                mnuMUnits.Visibility = Visibility.Visible;
            else
                mnuMUnits.Visibility = Visibility.Collapsed;

            if ((devices & 0x04) > 0 || ((devices & 0x08) > 0))
                mnuHUnits.Visibility = Visibility.Visible;
            else
                mnuHUnits.Visibility = Visibility.Collapsed;

            // Dev-only items in this menu are refreshed on every open, so a dev-mode change takes
            // effect without reloading the control.
            RefreshHidden();
        }

        /// <summary>
        /// Method to hide submenu's which are only required in dev mode
        /// </summary>
        public void RefreshHidden()
        {
            // Applies the dev-only visibilities only when DevMode.DevMenu() returns a value
            // different from the one last applied, so repeated submenu openings cost one call and
            // one compare. _DevMode starts at 0. If the first call also returns 0, the items below
            // are never assigned and keep the visibility given in XAML.
            uint check = DevMode.DevMenu();
            if (_DevMode != check)
            {
                _DevMode = check;
                // Each dev-only item gets its visibility from its own Dev_Menu entry, so they can
                // be shown or hidden one by one.
                mnuTerminal.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Terminal);
                mnuForce.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Force_Prog);
                mnuDebugOutput.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Debug_Output);
                mnuLimitsGraph.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Limits_Graph);
                mnuTemperaturesGraph.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Temp_Graph);
                mnuCrash.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Crash);
                mnuLogFilePath.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Log_Path);
                mnuXBoxController.Visibility = DevMode.GetDevMenuVis(Dev_Menu.XBox);
                mnuConnect.Visibility = DevMode.GetDevMenuVis(Dev_Menu.Connect);
            }
        }

        private void MenuItemSettings_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Event Handler for the Help Menu Submenu's
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuHelp_Click(object sender, RoutedEventArgs e)
        {
            // The topic is chosen by the runtime type of CurrentFunctions. With no device, or an
            // unlisted type, no help topic is shown.
            if (CurrentFunctions is MotionFunctions)
                HelpProvider.ShowHelpTopic("MotionDevices");

            if (CurrentFunctions is Motion2Functions)
            {
                // v2 motion, StAmp and v2 heater devices all open the same help topic.
                HelpProvider.ShowHelpTopic("InstallingLinLab2");
                return;
            }

            if (CurrentFunctions is HeaterFunctions)
            {
                HelpProvider.ShowHelpTopic("HeaterDevices");
                return;
            }

            if (CurrentFunctions is PerfusionFunctions)
            {
                HelpProvider.ShowHelpTopic("PerfusionDevices");
                return;
            }

            if (CurrentFunctions is StAmpFunctions)
            {
                HelpProvider.ShowHelpTopic("InstallingLinLab2");
                return;
            }

            if (CurrentFunctions is Heater2Functions)
            {
                HelpProvider.ShowHelpTopic("InstallingLinLab2");
                return;
            }
        }

        private void MenuItemReleaseNotes(object sender, RoutedEventArgs e)
        {
            MenuFunctions.ReleaseNotes();
        }

        private void MenuItemAbout(object sender, RoutedEventArgs e)
        {
            MenuFunctions.About();
        }

        /// <summary>
        /// Event Handler for the Help Menu Crash
        /// </summary>
        private void MenuItemCrash(object sender, RoutedEventArgs e)
        {
            MenuFunctions.Crash();
        }


        private void MenuItemHelp_SubMenuOpened(object sender, RoutedEventArgs e)
        {
            // Refreshed here too, because the crash item in the help menu is dev-only.
            RefreshHidden();
        }
    }
}
