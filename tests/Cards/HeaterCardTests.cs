/*
 * Exercises the shared demo HeaterCard. The target temperature set through the property is what
 * the card answers. Enabling and disabling raise HeaterEnabledDisabled with the new state. The
 * history fills up to Core.HeaterHistory and then rolls on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvavia.LLII_Core;
using Xunit;

namespace TelleBex.Tests.Cards
{
    /// <summary>
    /// Tests in the Demo collection share the demo cards, and xUnit runs them one after another
    /// rather than in parallel.
    /// </summary>
    [Collection("Demo")]
    public class HeaterCardTests
    {
        private readonly HeaterCard _Heater = Core.Cards.OfType<HeaterCard>().First();

        [Fact]
        public void TargetTemperature_IsKeptByTheCard()
        {
            double before = _Heater.TargetTemperature;
            try
            {
                _Heater.TargetTemperature = 35.5;
                _Heater.Talk2Card();
                Assert.Equal(35.5, _Heater.TargetTemperature);
                // The card answers TARGET in hundredths: 35.5 is read back as 3550.
                Assert.Equal("3550", _Heater.GetConnection().SendLineGetLine("TARGET"));
                Assert.Contains("TargetTemperature: " + 35.5, _Heater.ToString());//As Debug Output logs the card
            }
            finally
            {
                _Heater.TargetTemperature = before;
            }
        }

        [Fact]
        public void Enabled_ChangesTheStateAndRaisesHeaterEnabledDisabled()
        {
            List<bool> states = new List<bool>();
            EventHandler<HeaterStateEventArgs> handler = (s, e) => states.Add(e.State);
            _Heater.HeaterEnabledDisabled += handler;
            try
            {
                _Heater.Enabled = true;
                Assert.True(_Heater.Enabled);
                // Enabling must set the bit of value 2 in State.
                Assert.Equal(2, _Heater.State & 2);
                _Heater.Enabled = false;
                Assert.False(_Heater.Enabled);
            }
            finally
            {
                // Unsubscribing before the reset keeps any event from the cleanup's Enabled =
                // false out of the recorded list.
                _Heater.HeaterEnabledDisabled -= handler;
                _Heater.Enabled = false;
            }
            Assert.Equal(new[] { true, false }, states);
        }

        [Fact]
        public void History_GrowsUpToHeaterHistory()
        {
            int length = Core.HeaterHistory;
            Core.HeaterHistory = 3;
            try
            {
                // With the cap at 3, the history must fill to three points and then keep that
                // length while its newest time moves on. So old points are dropped, not kept.
                Assert.True(DemoFixture.WaitFor(() => _Heater.GetHistory().Length == 3));
                DateTime last = _Heater.GetHistory().Last().Time;
                Assert.True(DemoFixture.WaitFor(() => _Heater.GetHistory().Last().Time > last));
                HeaterPoint[] history = _Heater.GetHistory();
                Assert.Equal(3, history.Length);
                Assert.InRange(history.Last().BathTempDouble(), 2000, 5000);
            }
            finally
            {
                Core.HeaterHistory = length;
            }
        }
    }
}
