/*
 * Drives a Heater2Card against a scripted connection that records every line it is sent and
 * remembers values it is told. The first test checks that the setters send the card's commands.
 * The second checks that the card's polling reads the temperatures, reports them through NewValues
 * and keeps a history capped by Core.HeaterHistory.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Xunit;

namespace TelleBex.Tests.Cards
{
    public class Heater2CardTests
    {
        /// <summary>
        /// Answers as a second heater card: "CMD value" stores the value and answers A, "CMD" answers the value (0 if never set).
        /// </summary>
        private class Heater2Answers : Obvavia.LLII_Core.Demo
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public readonly List<string> Sent = new List<string>();

            public override string Port => "H2";

            /// <summary>
            /// Connecting always succeeds, so the card can be built without any port.
            /// </summary>
            public override bool Connect(string port, int baud) { return true; }

            public override string ParseString(string text)
            {
                // The card polls from its own thread while the test writes Values, so both sides
                // take this lock.
                lock (Values)
                {
                    Sent.Add(text);
                    // A space splits a setting such as "TARGET 36.5" into key and value. Because
                    // the test is space > 0, a line that starts with a space is read as a query.
                    int space = text.IndexOf(' ');
                    if (space > 0)
                    {
                        Values[text.Substring(0, space)] = text.Substring(space + 1);
                        return "A";
                    }
                    return Values.TryGetValue(text, out string value) ? value : "0";
                }
            }
        }

        [Fact]
        public void TargetAndGainsAreSentInTheCardsCommands()
        {
            Heater2Answers answers = new Heater2Answers();
            using (Heater2Card card = new Heater2Card(answers, true))
            {
                card.TargetTemperature = 36.5;
                card.Gains = new PID2 { P = 30, I = 0.07f, D = 5 };

                Assert.Contains("TARGET 36.5", answers.Sent);
                Assert.Contains("BI 0.07", answers.Sent);
                Assert.Equal(36.5, card.TargetTemperature);
            }
        }

        [Fact]
        public void APollReadsTheTemperaturesRaisesNewValuesAndKeepsTheHistory()
        {
            // HeaterHistory is a static on Core, so it is saved here and put back in the finally
            // block.
            int history = Core.HeaterHistory;
            Core.HeaterHistory = 2;
            Heater2Answers answers = new Heater2Answers();
            // Set before the card is built, so any TYPE query it makes gets this answer.
            answers.Values["TYPE"] = "4.02";
            try
            {
                using (Heater2Card card = new Heater2Card(answers, true))
                {
                    Heater2Point last = null;
                    card.NewValues += (s, e) => last = e.Data;
                    lock (answers.Values)
                    {
                        answers.Values["BATHTEMP"] = "31.5";
                        answers.Values["HEATERTEMP"] = "40.25";
                        answers.Values["PDEBUG"] = "12";
                    }

                    Stopwatch wait = Stopwatch.StartNew();
                    // Polls every 20 ms for up to five seconds until an event carries the new bath
                    // value and the history holds two points. The asserts below then show how far
                    // it got.
                    while ((last == null || last.BathInUnits(HeaterUnits.C) != 31.5 || card.GetHistory().Length < 2) && wait.ElapsedMilliseconds < 5000)
                    {
                        Thread.Sleep(20);
                    }

                    Assert.Equal((ushort)SubType_t.H2_PELTIER, card.Type);
                    Assert.Equal(31.5, card.BathTemp);
                    Assert.Equal(40.25, card.HeaterTemp);
                    // 40.25 °C × 9/5 + 32 = 104.45 °F, compared to six decimal places to allow for
                    // rounding.
                    Assert.Equal(104.45, last.HeaterInUnits(HeaterUnits.F), 6);
                    Assert.Equal(12, last.P);
                    Assert.Equal(2, card.GetHistory().Length);
                }
            }
            finally
            {
                Core.HeaterHistory = history;
            }
        }
    }
}
