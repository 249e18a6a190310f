/*
 * Checks UnitConvert against the display units held in the static Core.MUnits and Core.HUnits
 * settings: card type numbers, microns, Celsius and raw heater values. The test saves and restores
 * those settings.
 */
using Obvavia.LLII_Core.Util;
using Xunit;
using CoreLib = Obvavia.LLII_Core.Core;

namespace TelleBex.Tests.LLIICore
{
    public class UnitConvertTests
    {
        [Fact]
        public void CardTypeNumbersBecomeSystemTypes()
        {
            // The card's type number times 100: 1.03 gives 103 and 12 gives 1200.
            Assert.Equal((ushort)103, UnitConvert.Card2SystemType(1.03));
            Assert.Equal((ushort)305, UnitConvert.Card2SystemType(3.05));
            Assert.Equal((ushort)1200, UnitConvert.Card2SystemType(12));
            Assert.Equal((ushort)4100, UnitConvert.Card2SystemType(41));
        }

        [Fact]
        public void DistancesAndTemperaturesFollowTheChosenUnits()
        {
            MotionUnits motion = CoreLib.MUnits;
            HeaterUnits heater = CoreLib.HUnits;
            try
            {
                CoreLib.MUnits = MotionUnits.mm;
                CoreLib.HUnits = HeaterUnits.F;
                Assert.Equal(2.5, UnitConvert.MicronsToUnits(2500), 9);
                Assert.Equal(2500, UnitConvert.ToMicrons(2.5), 9);
                // The expected text comes from double.ToString in the current culture, so the
                // check holds on any culture.
                Assert.Equal(1.23456.ToString(), UnitConvert.PrintMicronsToUnits(1234.56));
                // 33 °C × 9/5 + 32 = 91.4 °F.
                Assert.Equal(91.4, UnitConvert.CelciusToUnits(33), 9);
                Assert.Equal(33, UnitConvert.ToCelcius(91.4), 9);
                // The raw value is in hundredths of a degree Celsius: 3300 is 33 °C, shown as 91.4
                // °F.
                Assert.Equal(91.4, UnitConvert.HeaterRaw2Units(3300), 9);

                CoreLib.MUnits = MotionUnits.Microns;
                Assert.Equal(1234.56.ToString(), UnitConvert.PrintMicronsToUnits(1234.56));
                // 91.4 °F is 33 °C; adding 273.15 gives 306.15 K.
                Assert.Equal(306.15, UnitConvert.Temperature(HeaterUnits.F, HeaterUnits.Kelvin, 91.4), 9);
            }
            finally
            {
                CoreLib.MUnits = motion;
                CoreLib.HUnits = heater;
            }
        }
    }
}
