using System;
using System.Windows;
using System.Windows.Controls;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The DRO side of the whole thing - handles the 'processing' of values that are being shown in the UC
    /// on the screen.
    /// </summary>
    public partial class uC_HeaterDRO : UserControl
    {
        public uC_HeaterDRO()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Card shown in this User Control
        /// </summary>
        private HeaterCard DisplayCard;

        /// <summary>
        /// A boolean to SWITCH the processing of new values off / on when we want.
        /// </summary>
        private bool _Pause = false;

        /// <summary>
        /// If we want to STOP processing the Tick - based on OTHER UI elements
        /// </summary>
        /// <param name="stop"></param>
        public void StopTick(bool stop)
        {
            // While paused, incoming values are dropped rather than deferred, and the display
            // catches up on the next event after the pause ends.
            if (stop)
                _Pause = true;
            else
                _Pause = false;
        }

        /// <summary>
        /// Connecting up this object to a Card to ensure we get the 'right' values etc
        /// </summary>
        /// <param name="TheCard"></param>
        public void Connect2Card(Card TheCard)
        {
            // Any Card that is not a HeaterCard is ignored. DisplayCard and the event subscription
            // stay as they were.
            if (TheCard is HeaterCard)
            {
                DisplayCard = TheCard as HeaterCard;

                //Connect the Graph
                graph.Connect2Card(DisplayCard);

                //Update the display whenever the Card has new values
                DisplayCard.NewValues += this.NewValues;
            }
        }

        /// <summary>
        /// We are NOT using a Timer to interrogate the Card every x milliseconds.
        /// The Card throws out an event when it has values and we update the UI.
        /// </summary>
        public void NewValues(object sender, EventArgs e)
        {
            //Process if we are NOT paused
            if (_Pause)
                return;

            // The card raises NewValues itself, so the label updates are queued on the control's
            // Dispatcher. They run later, on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //Basically I want to update my DRO bit here
                if (this.DisplayCard.BathConnected)
                    this.lblBathVal.Content = string.Format("{0:00.0} " + Obvavia.LLII_Core.Core.HeaterUnits(), UnitConvert.CelciusToUnits(this.DisplayCard.BathTemp));
                else
                    this.lblBathVal.Content = "NC";

                // The "00.0" format pads to two integer digits and one decimal, e.g. 5.2 shows as
                // "05.2" and 37.46 as "37.5", followed by the configured heater units. The target
                // is always shown, but bath and heater show "NC" when disconnected.
                this.lblTargetVal.Content = string.Format("{0:00.0} " + Obvavia.LLII_Core.Core.HeaterUnits(), UnitConvert.CelciusToUnits(this.DisplayCard.TargetTemperature));
                if (this.DisplayCard.HeaterConnected)
                {
                    this.lblHeaterVal.Content = string.Format("{0:00.0} " + Obvavia.LLII_Core.Core.HeaterUnits(), UnitConvert.CelciusToUnits(this.DisplayCard.HeaterTemp));
                }
                else
                    this.lblHeaterVal.Content = "NC";

                // The button text follows the card's Enabled state on every update, so it corrects
                // itself if that state changes elsewhere.
                if (this.DisplayCard.Enabled)
                {
                    this.btnHeater.Content = Application.Current.Resources["UC_HD_DisableHeater"].ToString();
                }
                else
                {
                    this.btnHeater.Content = Application.Current.Resources["UC_HD_EnableHeater"].ToString();
                }

                //Dry Sensor
                if (this.DisplayCard.DryWarn)
                {
                    // The dry warning takes precedence. The flow warning only shows when the
                    // sensor is not dry, and otherwise the label is hidden.
                    this.lblWarning.Content = Application.Current.Resources["UC_HD_Dry"].ToString();
                    this.lblWarning.Visibility = System.Windows.Visibility.Visible;                            
                }
                else if (this.DisplayCard.FlowWarn)
                {
                    this.lblWarning.Content = Application.Current.Resources["UC_HD_FlowStopped"].ToString();
                    this.lblWarning.Visibility = System.Windows.Visibility.Visible;                           
                }
                else
                {
                    this.lblWarning.Visibility = System.Windows.Visibility.Hidden;
                }
            }));
        }

        /// <summary>
        /// Toggling the heater on and off
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHeater_Click(object sender, RoutedEventArgs e)
        {
            //We need to toggle the state of the heater, whether it is on or off
            if (this.DisplayCard.Enabled)
            {
                Core.Log("Heater - Disable Heater");
                // The button text is set straight away, so it is correct before the next NewValues
                // update arrives.
                this.DisplayCard.Enabled = false;
                this.btnHeater.Content = Application.Current.Resources["UC_HD_EnableHeater"].ToString();
            }
            else
            {
                Core.Log("Heater - Enable Heater");
                this.DisplayCard.Enabled = true;
                this.btnHeater.Content = Application.Current.Resources["UC_HD_DisableHeater"].ToString();
            }
        }
    }
}
