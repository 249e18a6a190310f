/*
 * Tests the LL2Server line protocol end to end over TCP, against the demo cards that DemoFixture
 * creates for the "Demo" collection. Each test gets a fresh server on a free loopback port and one
 * connected client; Send writes one command line and reads one reply line. Commands that change a
 * card are followed by WaitFor polling until the card's volatile values show the change. The cards
 * are shared by every test in the collection, so each test puts its card back in finally. Error
 * replies are checked for their E codes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Obvavia.LLII_Core;
using Obvavia.LLII_Server;
using TelleBex.Server;
using Xunit;

namespace TelleBex.Tests.Server
{
    /// <summary>
    /// The command server over the demo cards (0-2 MotionCard, 3 HeaterCard, 4 PerfusionCard), through a TCP client.
    /// </summary>
    [Collection("Demo")]
    public class LL2ServerTests : IDisposable
    {
        private readonly LL2Server _Server;
        private readonly int _Port;
        private readonly TcpClient _Client;
        private readonly StreamReader _Reader;
        private readonly StreamWriter _Writer;

        public LL2ServerTests()
        {
            // Port 0 lets the system pick a free port, which is read and then released so the
            // server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            _Server = new LL2Server(new ServerOptions { Port = _Port });
            _Server.Start();
            _Client = new TcpClient();
            _Client.Connect(IPAddress.Loopback, _Port);
            // Reader and writer share one stream; AutoFlush sends each line at once, so ReadLine
            // never waits on a request still sitting in a buffer.
            _Reader = new StreamReader(_Client.GetStream());
            _Writer = new StreamWriter(_Client.GetStream()) { AutoFlush = true };
        }

        public void Dispose()
        {
            _Client.Close();
            _Server.Stop();
        }

        private string Send(string line)
        {
            _Writer.WriteLine(line);
            return _Reader.ReadLine();
        }

        private bool WaitFor(string line, Func<string, bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The command is sent again on every try, so each check sees a fresh reply.
            while (!condition(Send(line)))
            {
                if (watch.ElapsedMilliseconds > 5000) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void CoreCommands_DescribeTheCards()
        {
            Assert.Equal("1511", Send("PING"));
            Assert.Equal("7", Send("NUMCARDS"));
            // The raw types of all cards, in Core.Cards order, joined by commas.
            Assert.Equal(string.Join(",", Core.Cards.Select(c => c.GetRawType())), Send("CARDINFO"));
        }

        [Fact]
        public void M1_MoveIsReadBackInTheVolatileValues()
        {
            MotionCard card = (MotionCard)Core.Cards[0];
            Position start = card.Position;
            // Joined with "~" to match the reply format; the command needs the coordinates
            // separated by spaces, hence the Replace below.
            string target = string.Join("~", start.X + 20, start.Y - 10, start.Z + 5.5);
            try
            {
                Assert.Equal("A", Send("M1 0 ABS " + target.Replace('~', ' ')));
                // The first three fields are the position; the fifth must read 0 before the check
                // passes.
                Assert.True(WaitFor("M1 0 V", v => v.StartsWith(target + "~") && v.Split('~')[4] == "0"));
                Assert.Equal(target, Send("M1 0 POS"));
            }
            finally
            {
                // Moved back directly on the card, so later tests start from the same position.
                card.MoveAbsolute(start.X, start.Y, start.Z);
                WaitFor("M1 0 V", v => v.StartsWith(string.Join("~", start.X, start.Y, start.Z) + "~") && v.Split('~')[4] == "0");
            }
        }

        [Fact]
        public void H1_TargetIsSetOnTheCard()
        {
            HeaterCard card = (HeaterCard)Core.Cards[3];
            double before = card.TargetTemperature;
            try
            {
                Assert.Equal("A", Send("H1 3 TARGET 35.5"));
                // The card itself holds hundredths of a degree, so 35.5 is stored as 3550.
                Assert.Equal("3550", card.GetConnection().SendLineGetLine("TARGET"));
                Assert.Equal("35.5", Send("C 3 TARGET"));
                // The third field of the volatile values is the target.
                Assert.Equal("35.5", Send("H1 3 V").Split('~')[2]);
            }
            finally
            {
                card.TargetTemperature = before;
            }
        }

        [Fact]
        public void H1_TargetIsAnsweredWithADecimalPointOnACommaCulture()
        {
            HeaterCard card = (HeaterCard)Core.Cards[3];
            double before = card.TargetTemperature;
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            try
            {
                Assert.Equal("A", Send("H1 3 TARGET 35.5"));
                // DefaultThreadCurrentCulture applies to threads created later, so the request
                // goes over a new connection opened after the change.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, _Port);
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                    writer.WriteLine("C 3 TARGET");
                    Assert.Equal("35.5", new StreamReader(client.GetStream()).ReadLine());
                }
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = culture;
                card.TargetTemperature = before;
            }
        }

        [Fact]
        public void P1_OpenedValveIsReadBackInTheVolatileValues()
        {
            try
            {
                Assert.Equal("A", Send("P1 4 VALVE 3"));
                Assert.True(WaitFor("P1 4 V", v => v.StartsWith("4~")));
            }
            finally
            {
                Send("P1 4 VALVE 1"); // as the demo starts
                WaitFor("P1 4 V", v => v.StartsWith("1~"));
            }
        }

        [Fact]
        public void Errors_AreAnsweredWithTheirCodes()
        {
            Assert.Equal("E1", Send("NOPE"));
            Assert.Equal("E2", Send("PING 1"));
            Assert.Equal("E2", Send("M1 0 ABS 1 2"));
            // 99 is beyond the card list.
            Assert.Equal("E3", Send("H1 99 TARGET"));
            Assert.Equal("E4", Send("H1 3 TARGET warm"));
            Assert.Equal("E4", Send("H1 3 TARGET 37,5")); // a thousands separator, not 375
            // Card 3 is the heater, so M1 on it is answered with two codes joined by a comma.
            Assert.Equal("E4,6", Send("M1 3 POS"));
        }
    }
}
