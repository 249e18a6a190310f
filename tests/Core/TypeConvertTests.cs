/*
 * Checks that TypeConvert.FromStringTo reads card replies with a decimal point whatever the thread
 * culture. It also checks that short or non-numeric replies throw FormatException.
 */
using System;
using System.Globalization;
using System.Threading;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Xunit;

namespace TelleBex.Tests.LLIICore
{
    public class TypeConvertTests
    {
        [Fact]
        public void CardAnswersParseInUsFormatWhateverTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as decimal separator, so a culture-dependent parse would misread
            // "1.5"; the finally block restores the old culture for later tests on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Fields separated by a tab or a space, with a trailing carriage return.
                Position p = TypeConvert.FromStringTo<Position>("1.5\t-2 30.25\r");
                Assert.True(p == new Position { X = 1.5, Y = -2, Z = 30.25 });
                Assert.Equal(2.43, TypeConvert.FromStringTo<double>("2.43"));
                Assert.Equal((ushort)112, TypeConvert.FromStringTo<ushort>("112\r"));
                Assert.True(TypeConvert.FromStringTo<bool>("1"));
                Assert.False(TypeConvert.FromStringTo<bool>("0"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ShortOrWrongAnswersAreFormatErrors()
        {
            // Two fields are too few for a Position, and "E,1" is not a number.
            Assert.Throws<FormatException>(() => TypeConvert.FromStringTo<Position>("1 2"));
            Assert.Throws<FormatException>(() => TypeConvert.FromStringTo<double>("E,1"));
        }
    }
}
