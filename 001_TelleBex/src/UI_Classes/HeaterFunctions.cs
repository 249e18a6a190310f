/*
 * Turns menu and toolbar commands for one HeaterCard into dialogs, windows and writes to the
 * card's properties. Value actions ask through the shared NumberDialog or a yes/no MessageBox and
 * change the card only on confirmation. Temperatures are shown in the user's heater units and
 * stored in Celsius, while the tube delay is in seconds. Graph and Gains each keep one window per
 * instance: it is reused while open, recreated once closed, and connected to the card before it is
 * shown. Export writes the card's history to CSV, converting raw readings to display units.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

using System;
using System.IO;
using System.Text;
using System.Windows;


namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The menu and toolbar actions of a first-generation heater card.
    /// </summary>
    public class HeaterFunctions : MenuFunctions
    {
        /// <summary>
        /// The constructor sets this once and rejects null.
        /// </summary>
        HeaterCard DisplayCard;
        /// <summary>
        /// Kept so that repeated clicks bring the same graph window forward instead of opening
        /// another.
        /// </summary>
        WinGraph winGraph;
        WinGains winGains;

        public HeaterFunctions(HeaterCard TheCard)
        {
            if (TheCard == null)
            {
                throw new ArgumentNullException("HeaterCard cannot be null");
            }
            DisplayCard = TheCard;
        }

        public HeaterCard Card()
        {
            return DisplayCard;
        }

        public override Card GetCard()
        {
            return DisplayCard;
        }

        public void EnableDisable()
        {
            // Each call flips the current state, so two calls restore it.
            DisplayCard.Enabled = !DisplayCard.Enabled;
        }

        public void Graph()
        {
            // A closed WPF window cannot be shown again, so a new one is made once WindowClosed
            // reports it closed.
            if (winGraph == null || winGraph.WindowClosed())
            {
                winGraph = new WinGraph();
            }
            // The card is connected on every call, also for a window that was already open.
            winGraph.Connect2Card(DisplayCard);
            winGraph.Show();
            // Show alone does not bring an already open window to the front; Activate does.
            winGraph.Activate();
        }

        /// <summary>
        /// Saves the temperatures kept (<see cref="HeaterCard.GetHistory"/>) to a CSV file.
        /// </summary>
        public void Export()
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.FileName = "Heater";
            saveFileDialog.DefaultExt = ".csv";

            // Both cancel (false) and null from ShowDialog skip the export.
            if (saveFileDialog.ShowDialog() == true)
            {
                StringBuilder sb = new StringBuilder();
                // Five header columns, matching the five values appended per row.
                sb.AppendLine("Date,Time(hh:mm:ss.000),Bath (" + Core.HeaterUnits() + "),Heater,Heater Target");
                foreach (HeaterPoint point in DisplayCard.GetHistory())
                {
                    sb.Append(point.Time.ToString("yyyy/MM/dd")); sb.Append(",");
                    sb.Append(point.Time.ToString("HH:mm:ss.fff")); sb.Append(",");
                    // History points hold raw readings. HeaterRaw2Units converts bath, heater and
                    // target alike, so all three columns share one unit.
                    sb.Append(UnitConvert.HeaterRaw2Units(point.BathTempDouble())); sb.Append(",");
                    sb.Append(UnitConvert.HeaterRaw2Units(point.HeaterTempDouble())); sb.Append(",");
                    sb.Append(UnitConvert.HeaterRaw2Units(point.HeaterTargetDouble()));
                    sb.AppendLine("");
                }
                // This overwrites any existing file, and an empty history gives only the header
                // line.
                File.WriteAllText(saveFileDialog.FileName, sb.ToString());
            }
        }

        public void Gains()
        {
            // Same reuse rule as Graph, using its own window field.
            if (winGains == null || winGains.WindowClosed())
            {
                winGains = new WinGains();
            }
            winGains.Connect2Card(DisplayCard);
            winGains.Show();
            winGains.Activate();
        }

        public void HeaterDelay()
        {
            // The delay is in seconds, shown and stored as is with no unit conversion.
            double? delay = NumberDialog("Heating Delay", "Please enter the time the liquid takes from the heater to the bath (s)", DisplayCard.TubeDelay);
            if (delay.HasValue)
            {
                DisplayCard.TubeDelay = delay.Value;
            }
        }

        public void TargetTemperature()
        {
            double? target = NumberDialog("Target Temperature", "Please enter the bath temperature (" + Core.HeaterUnits() + ")", UnitConvert.CelciusToUnits(DisplayCard.TargetTemperature));
            if (target.HasValue)
            {
                DisplayCard.TargetTemperature = UnitConvert.ToCelcius(target.Value);
            }
        }

        public void MaxHeaterTemperature()
        {
            // The limit is shown and entered in display units and stored in Celsius, like the
            // target.
            double? max = NumberDialog("Maximum Heater Temperature", "Please enter the highest temperature of the heater (" + Core.HeaterUnits() + ")", UnitConvert.CelciusToUnits(DisplayCard.MaxTemperature));
            if (max.HasValue)
            {
                DisplayCard.MaxTemperature = UnitConvert.ToCelcius(max.Value);
            }
        }

        /// <summary>
        /// Calibrates the bath sensor to the bath temperature measured by other means.
        /// </summary>
        public void Calibrate()
        {
            // Confirmation comes first, and the temperature is asked only after Yes. Cancelling at
            // either step leaves the calibration unchanged.
            if (MessageBox.Show(Application.Current.Resources["UCS_HC_AreYouSureRecal"].ToString(),
                                Application.Current.Resources["UCS_HC_AreYouSure"].ToString(),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                double? bath = NumberDialog(Application.Current.Resources["UCS_HC_Calibrate"].ToString(),
                                            string.Format(Application.Current.Resources["UCS_HC_CalEnterTemp"].ToString(), Core.HeaterUnits()),
                                            UnitConvert.CelciusToUnits(DisplayCard.BathTemp));
                if (bath.HasValue)
                {
                    // Scale is given the measured bath temperature in Celsius, not a computed
                    // factor.
                    DisplayCard.Scale = UnitConvert.ToCelcius(bath.Value);
                }
            }
        }

        public void ResetCalibtration()
        {
            if (MessageBox.Show(Application.Current.Resources["UCS_HC_AreYouSureReset"].ToString(),
                                Application.Current.Resources["UCS_HC_AreYouSure"].ToString(),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Runs only when the user answers Yes.
                DisplayCard.SetResetScale();
            }
        }

        public void Rename()
        {
            // The base RenameCard asks for a description and writes it only when the dialog is
            // confirmed.
            RenameCard(DisplayCard);
        }
    }
}
