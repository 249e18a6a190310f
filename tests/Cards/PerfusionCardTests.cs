/*
 * Checks the shared demo PerfusionCard: opened valves read back as a bit mask from Valves(), and
 * an uploaded protocol runs until Stop. It also checks that a protocol saved by ProtocolStepsView
 * opens again with the same steps. Tests that change the valves open valve 1 again at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Xunit;

namespace TelleBex.Tests.Cards
{
    [Collection("Demo")]
    public class PerfusionCardTests
    {
        private readonly PerfusionCard _Card = Core.Cards.OfType<PerfusionCard>().First();

        [Fact]
        public void OpenedValveAndTwoWayValveAreReadBack()
        {
            _Card.Valve = 3;
            // Valve n shows as bit n - 1, so valve 3 reads 0x004.
            Assert.True(DemoFixture.WaitFor(() => _Card.Valves() == 0x004), "valve 3");

            _Card.TWOpen(1);
            // Two-way valve 1 adds 0x100 next to the open valve's bit.
            Assert.True(DemoFixture.WaitFor(() => _Card.Valves() == 0x104), "two-way 1 beside valve 3");
            _Card.TWClose(1);

            _Card.Banks = 2;
            _Card.Valve = 2;
            // With two banks, valve 2 opens in each bank: 0x002 and 0x020 together give 0x022.
            Assert.True(DemoFixture.WaitFor(() => _Card.Valves() == 0x022), "valves 2 and 6 in two banks");

            _Card.Banks = 1;
            _Card.Valve = 1; // as the demo starts
            Assert.True(DemoFixture.WaitFor(() => _Card.Valves() == 0x001));
        }

        [Fact]
        public void UploadedProtocolRunsUntilStopped()
        {
            _Card.Protocol = new List<ProtocolStep>
            {
                new ProtocolStep() { ValveState = 0x01 },
                new ProtocolStep() { ValveState = 0x10, Time = TimeSpan.FromMinutes(1) }
            };
            _Card.Start();
            // The card answers "?" with tab-separated fields. The wait needs the second field to
            // read 1 while the second step's valves, 0x10, are open. That step lasts a minute, so
            // it is still running when checked.
            Assert.True(DemoFixture.WaitFor(() => _Card.GetConnection().SendLineGetLine("?").Split('\t')[1] == "1" && _Card.Valves() == 0x10));

            _Card.Stop();
            // After Stop, the first two fields are both 0.
            Assert.StartsWith("0\t0\t", _Card.GetConnection().SendLineGetLine("?"));

            _Card.Valve = 1; // as the demo starts
            Assert.True(DemoFixture.WaitFor(() => _Card.Valves() == 0x001));
        }

        [Fact]
        public void SavedProtocolOpensAgain()
        {
            ProtocolStepsView view = new ProtocolStepsView();
            view.Add(new ProtocolStep() { ValveState = 0x01 });
            // TimeSpan(0, 90, 15) is 1 h 30 min 15 s, and Save and Open must keep it along with
            // the valve bits.
            view.Add(new ProtocolStep() { ValveState = 0x301, Time = new TimeSpan(0, 90, 15) });
            string file = Path.GetTempFileName();
            try
            {
                view.Save(file);
                ProtocolStepsView opened = new ProtocolStepsView();
                opened.Open(file);

                Assert.Equal(view.Select(s => Tuple.Create(s.ValveState, s.Time)), opened.GetProtocol().Select(s => Tuple.Create(s.ValveState, s.Time)));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
