/*
 * Turns menu and toolbar commands for one Heater2Card into dialogs and writes to the card's
 * properties. Each value action asks through the shared NumberDialog or a yes/no MessageBox, and
 * it changes the card only when the user confirms. Temperatures are shown in the user's heater
 * units and converted to Celsius before they reach the card. The heater offset is the exception:
 * it is entered and stored in degrees Celsius as typed. Export writes the card's history to a CSV
 * file chosen in a save dialog.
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
    /// The menu and toolbar actions of a second-generation heater card.
    /// </summary>
    public class Heater2Functions : MenuFunctions
    {
        /// <summary>
        /// The card that every action reads and writes. The constructor sets it once and rejects
        /// null, so it is never null afterwards.
        /// </summary>
        Heater2Card DisplayCard;

        public Heater2Functions(Heater2Card TheCard)
        {
            if (TheCard == null)
            {
                throw new ArgumentNullException("Heater2Card cannot be null");
            }
            DisplayCard = TheCard;
        }

        public Heater2Card Card()
        {
            return DisplayCard;
        }

        /// <summary>
        /// Returns the same card as Card(), typed as the common Card the abstract base works with.
        /// </summary>
        public override Card GetCard()
        {
            return DisplayCard;
        }

        public void TargetTemperature()
        {
            double? target = NumberDialog("Target Temperature", "Please enter the bath temperature (" + Core.HeaterUnits() + ")", UnitConvert.CelciusToUnits(DisplayCard.TargetTemperature));
            // NumberDialog returns null on cancel, so a cancelled dialog leaves the target
            // unchanged.
            if (target.HasValue)
            {
                // The entered value is in display units, and ToCelcius converts it back so the
                // card is given Celsius.
                DisplayCard.TargetTemperature = UnitConvert.ToCelcius(target.Value);
            }
        }

        /// <summary>
        /// Sets the bath offset so that the bath reads the temperature measured by other means.
        /// </summary>
        public void BathOffset()
        {
            // The dialog is prefilled with the current bath reading in display units.
            double? bath = NumberDialog(Application.Current.Resources["UCS_H2C_SetBathOffset"].ToString(),
                                        string.Format(Application.Current.Resources["UCS_H2C_EnterBathOffset"].ToString(), Core.HeaterUnits()),
                                        UnitConvert.CelciusToUnits(DisplayCard.BathTemp));
            if (bath.HasValue)
            {
                // CalibrateBathOffset receives the measured bath temperature, not an offset. It is
                // converted to Celsius and narrowed to float.
                DisplayCard.CalibrateBathOffset((float)UnitConvert.ToCelcius(bath.Value));
            }
        }

        public void ResetBathOffset()
        {
            if (MessageBox.Show(Application.Current.Resources["UCS_H2C_AreYouSureReset"].ToString(),
                                Application.Current.Resources["UCS_H2C_AreYouSure"].ToString(),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // This runs only on Yes; any other answer leaves the offset as it was.
                DisplayCard.BathOffset = 0;
            }
        }

        public void HeaterOffset()
        {
            // Unlike the bath values, this is not converted: the prompt states degrees Celsius,
            // and the number is stored as entered.
            double? offset = NumberDialog("Heater Offset", "Please enter the offset of the heater sensor (" + Application.Current.Resources["DegC"] + ")", DisplayCard.HeaterOffset);
            if (offset.HasValue)
            {
                DisplayCard.HeaterOffset = offset.Value;
            }
        }

        public void ResetHeaterOffset()
        {
            if (MessageBox.Show("Reset the heater offset to zero?", Application.Current.Resources["UCS_H2C_AreYouSure"].ToString(),
                                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                DisplayCard.HeaterOffset = 0;
            }
        }

        /// <summary>
        /// Saves the readings kept (<see cref="Heater2Card.GetHistory"/>) to a CSV file.
        /// </summary>
        public void Export()
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // The user still picks the path. FileName is only the suggested name, and DefaultExt
            // adds .csv when no extension is typed.
            saveFileDialog.FileName = "Heater2";
            saveFileDialog.DefaultExt = ".csv";

            // ShowDialog returns bool?, so both false and null skip the export.
            if (saveFileDialog.ShowDialog() == true)
            {
                StringBuilder sb = new StringBuilder();
                // The header's ten columns must stay in the same order as the ten values appended
                // for each row below.
                sb.AppendLine("Date,Time(hh:mm:ss.000),Bath (" + Core.HeaterUnits() + "),Heater,Actual Current,Target Current,R,P,I,D");
                foreach (Heater2Point point in DisplayCard.GetHistory())
                {
                    // Date and time go in separate columns, and "fff" keeps milliseconds. Bath and
                    // heater are converted to Core.HUnits, while the currents and R, P, I, D are
                    // written as the point holds them.
                    sb.Append(point.Time.ToString("yyyy/MM/dd")); sb.Append(",");
                    sb.Append(point.Time.ToString("HH:mm:ss.fff")); sb.Append(",");
                    sb.Append(point.BathInUnits(Core.HUnits)); sb.Append(",");
                    sb.Append(point.HeaterInUnits(Core.HUnits)); sb.Append(",");
                    sb.Append(point.ACurrent); sb.Append(",");
                    sb.Append(point.TCurrent); sb.Append(",");
                    sb.Append(point.R); sb.Append(",");
                    sb.Append(point.P); sb.Append(",");
                    sb.Append(point.I); sb.Append(",");
                    sb.Append(point.D);
                    sb.AppendLine("");
                }
                // The whole file is built in memory and written at once, replacing any file of
                // that name. An empty history gives a file with only the header.
                File.WriteAllText(saveFileDialog.FileName, sb.ToString());
            }
        }
    }
}
