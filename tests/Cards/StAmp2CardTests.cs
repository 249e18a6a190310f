/*
 * Sets and reads back gain, high-pass filter and trigger on channels of the shared demo
 * StAmp2Card. It also checks that gains outside the card's table leave the old values in place.
 */
using System.Linq;
using Obvavia.LLII_Core;
using Xunit;

namespace TelleBex.Tests.Cards
{
    [Collection("Demo")]
    public class StAmp2CardTests
    {
        /// <summary>
        /// Looked up in Core.Cards on each use.
        /// </summary>
        private static StAmp2Card Card
        {
            get { return Core.Cards.OfType<StAmp2Card>().First(); }
        }

        [Fact]
        public void GainFilterAndTriggerAreReadBack()
        {
            StAmp2Card card = Card;
            ushort gain = card.GetMainGain(1), hp = card.GetHPFreq(1);
            TrigSource_t source = card.GetTriggerSource(1);
            Edge_t edge = card.GetEdge(1);
            ushort duration = card.GetDuration(1);

            card.SetMainGain(1, 20);
            // GetHPFreq() without a channel gives the table of filter settings, and its last entry
            // serves as a value the card accepts.
            card.SetHPFreq(1, card.GetHPFreq().Last());
            card.SetTrigger(1, TrigSource_t.TP4, Edge_t.NegPos, 250);
            Assert.Equal(20, card.GetMainGain(1));
            Assert.Equal(card.GetHPFreq().Last(), card.GetHPFreq(1));
            Assert.Equal(TrigSource_t.TP4, card.GetTriggerSource(1));
            Assert.Equal(Edge_t.NegPos, card.GetEdge(1));
            Assert.Equal(250, card.GetDuration(1));

            // Puts channel 1 back as it was read at the start.
            card.SetMainGain(1, gain);
            card.SetHPFreq(1, hp);
            card.SetTrigger(1, source, edge, duration);
        }

        [Fact]
        public void GainOutOfTheTableIsRefused()
        {
            StAmp2Card card = Card;
            ushort main = card.GetMainGain(2), pre = card.GetPreGain(2);
            card.SetMainGain(2, 3);
            card.SetPreGain(2, 50);
            // Both values are unchanged because the out-of-table gains 3 and 50 were refused.
            Assert.Equal(main, card.GetMainGain(2));
            Assert.Equal(pre, card.GetPreGain(2));
        }
    }
}
