using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// The DRO of a second generation heater: the bath, target and heater temperatures, the enable button,
    /// the dry warning and the graph.
    /// </summary>
    public partial class uC_Heater2DRO : UserControl
    {
        public uC_Heater2DRO()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Card shown in this User Control
        /// </summary>
        private Heater2Card DisplayCard;

        private Heater2Functions _Functions;

        /// <summary>
        /// Connecting up this object to a Card to ensure we get the 'right' values etc
        /// </summary>
        /// <param name="TheCard"></param>
        public void Connect2Card(Card TheCard)
        {
            if (TheCard is Heater2Card)
            {
                DisplayCard = TheCard as Heater2Card;

                //Connect the Graph
                graph.Connect2Card(DisplayCard);

                //Update the display whenever the Card has new values
                DisplayCard.NewValues += this.NewValues;
            }
        }

        /// <summary>
        /// The menu's functions for the card: a click on the target temperature sets it
        /// </summary>
        public void Connect2Functions(Heater2Functions func)
        {
            _Functions = func;
        }

        /// <summary>
        /// The Card throws out an event when it has values and we update the UI.
        /// </summary>
        public void NewValues(object sender, Heater2NewValueEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.DisplayCard.BathConnected)
                    this.lblBathVal.Content = string.Format("{0:00.0} " + Core.HeaterUnits(), UnitConvert.CelciusToUnits(this.DisplayCard.BathTemp));
                else
                    this.lblBathVal.Content = "NC";

                this.lblTargetVal.Content = string.Format("{0:00.0} " + Core.HeaterUnits(), UnitConvert.CelciusToUnits(this.DisplayCard.TargetTemperature));

                if (this.DisplayCard.HeaterConnected)
                    this.lblHeaterVal.Content = string.Format("{0:00.0} " + Core.HeaterUnits(), UnitConvert.CelciusToUnits(this.DisplayCard.HeaterTemp));
                else
                    this.lblHeaterVal.Content = "NC";

                this.btnHeater.Content = Application.Current.Resources[this.DisplayCard.Enabled ? "UC_HD_DisableHeater" : "UC_HD_EnableHeater"].ToString();

                //Dry Sensor
                if (this.DisplayCard.Dry != 0)
                {
                    this.lblWarning.Content = Application.Current.Resources["UC_HD_Dry"].ToString();
                    this.lblWarning.Visibility = Visibility.Visible;
                }
                else
                {
                    this.lblWarning.Visibility = Visibility.Hidden;
                }
            }));
        }

        /// <summary>
        /// Toggling the heater on and off
        /// </summary>
        private void btnHeater_Click(object sender, RoutedEventArgs e)
        {
            Core.Log(this.DisplayCard.Enabled ? "Heater2 - Disable Heater" : "Heater2 - Enable Heater");
            this.DisplayCard.Enabled = !this.DisplayCard.Enabled;
            this.btnHeater.Content = Application.Current.Resources[this.DisplayCard.Enabled ? "UC_HD_DisableHeater" : "UC_HD_EnableHeater"].ToString();
        }

        private void lblTargetVal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _Functions?.TargetTemperature();
        }
    }
}
