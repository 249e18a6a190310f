using System;

namespace Obvavia.LLII_Core.Util
{
    /// <summary>
    /// Converts card numbers, and distances and temperatures to and from the units the user chose
    /// (<see cref="Core.MUnits"/>, <see cref="Core.HUnits"/>).
    /// </summary>
    public static class UnitConvert
    {
        #region Card types

        /// <summary>
        /// The system type of the number a card answers to TYPE: 1.03 is 103, 12 is 1200, 41 is 4100.
        /// </summary>
        public static ushort Card2SystemType(double type)
        {
            return Convert.ToUInt16(Math.Round(type * 100));
        }

        #endregion

        #region Motion

        /// <summary>
        /// Converts a distance between motion units.
        /// </summary>
        public static double MotionUnitsFromTo(MotionUnits from, MotionUnits to, double value)
        {
            if (from == to)
            {
                return value;
            }
            return from == MotionUnits.Microns ? value / 1000 : value * 1000;
        }

        /// <summary>
        /// Microns in the user's units.
        /// </summary>
        public static double MicronsToUnits(double microns)
        {
            return MotionUnitsFromTo(MotionUnits.Microns, Core.MUnits, microns);
        }

        /// <summary>
        /// A distance in the user's units in microns.
        /// </summary>
        public static double ToMicrons(double value)
        {
            return MotionUnitsFromTo(Core.MUnits, MotionUnits.Microns, value);
        }

        /// <summary>
        /// Microns in the user's units as text, to the hundredth of a micron.
        /// </summary>
        public static string PrintMicronsToUnits(double microns)
        {
            return MicronsToUnits(microns).ToString(Core.MUnits == MotionUnits.Microns ? "0.##" : "0.#####");
        }

        public static double degToRad(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        #endregion

        #region Temperature

        /// <summary>
        /// Converts a temperature between heater units.
        /// </summary>
        public static double Temperature(HeaterUnits from, HeaterUnits to, double value)
        {
            double celsius = value;
            if (from == HeaterUnits.Fahrenheit)
            {
                celsius = (value - 32) * 5 / 9;
            }
            else if (from == HeaterUnits.Kelvin)
            {
                celsius = value - 273.15;
            }

            if (to == HeaterUnits.Fahrenheit)
            {
                return celsius * 9 / 5 + 32;
            }
            if (to == HeaterUnits.Kelvin)
            {
                return celsius + 273.15;
            }
            return celsius;
        }

        /// <summary>
        /// Degrees Celsius in the user's units.
        /// </summary>
        public static double CelciusToUnits(double celsius)
        {
            return Temperature(HeaterUnits.Celsius, Core.HUnits, celsius);
        }

        /// <summary>
        /// A temperature in the user's units in degrees Celsius.
        /// </summary>
        public static double ToCelcius(double value)
        {
            return Temperature(Core.HUnits, HeaterUnits.Celsius, value);
        }

        /// <summary>
        /// Degrees Celsius in the user's units as text, to the hundredth of a degree.
        /// </summary>
        public static string PrintCelsiusToUnits(double celsius)
        {
            return CelciusToUnits(celsius).ToString("0.##");
        }

        /// <summary>
        /// A heater card reading (hundredths of a degree Celsius) in the user's units.
        /// </summary>
        public static double HeaterRaw2Units(double raw)
        {
            return CelciusToUnits(raw / 100);
        }

        #endregion
    }
}
