/*
 * Tests Finder.Search against ScriptedPort, a fake IFindConnection that answers commands from a
 * table and records each command it gets. Each test scripts the replies of one kind of card and
 * checks the FindResult: its type, version, any type rewrite, the PPL update offer and the AccCan
 * version. An empty table stands for a silent port, and a port on the ignore list must be passed
 * over before any command is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Find;
using Obvavia.Update;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Xunit;

namespace TelleBex.Tests.LLIICore
{
    public class FinderTests
    {
        /// <summary>
        /// A port with a card that answers each command from a table (no entry: no answer).
        /// </summary>
        private class ScriptedPort : IFindConnection
        {
            private readonly Dictionary<string, string> _Answers;
            private string _Sent, _Answer;
            public readonly List<string> Sent = new List<string>();

            /// <summary>
            /// The table's keys are whole command lines; a command missing from it gets no answer.
            /// </summary>
            public ScriptedPort(Dictionary<string, string> answers) { _Answers = answers; }

            public bool Open() { return true; }
            public bool ChangeBaud(int baud) { return true; }
            public int Baud() { return 38400; }
            /// <summary>
            /// Matches on Port(), always "COM7", which is the name the ignore-list test puts in its
            /// list.
            /// </summary>
            public bool IsInIgnoreList(List<string> ports) { return ports != null && ports.Contains(Port()); }
            public bool SendResponseEquals(string send, List<string> possibleResponses)
            {
                return Send(send) && possibleResponses.Contains(_Answer);
            }
            public bool SendGetNumber(string send, ref double result)
            {
                // Parsed with the invariant culture, so a scripted "1.20" gives 1.2 even under a
                // comma culture.
                return Send(send) && double.TryParse(_Answer, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out result);
            }
            public bool SendGetString(string send, ref string result)
            {
                if (!Send(send)) return false;
                result = _Answer;
                return true;
            }
            public bool Send(string send)
            {
                Sent.Add(send);
                _Sent = send;
                // A command missing from the table returns false, acting like a timeout, and
                // leaves _Answer null.
                return _Answers.TryGetValue(send, out _Answer);
            }
            public string LastSent() { return _Sent; }
            public string LastResponce() { return _Answer; }
            public string Log() { return ""; }
            public void SetLog(StringBuilder logger) { }
            public IConnection Connection() { return null; }
            public IConnection ConnectionClose() { return null; }
            public string Port() { return "COM7"; }
            public void Close() { }
        }

        [Fact]
        public void NewFirmwareCardIsFoundWithItsTypeAndVersion()
        {
            var port = new ScriptedPort(new Dictionary<string, string>
            {
                { "W8KE", "E,1" }, { "OBVAVIA", "E,3" }, { "TYPE", "3.05" }, { "PPLVER", "E,1" }, { "VER", "1.20" }
            });
            FindResult r = Finder.Search(port);
            Assert.True(r.Found);
            Assert.Equal(DeviceType.Motion2, r.Type);
            Assert.Equal(1.20, r.CardVersion);
            // The TYPE reply is taken as is, so no "TYPE x" rewrite command may be sent.
            Assert.DoesNotContain(port.Sent, s => s.StartsWith("TYPE "));
        }

        [Fact]
        public void OldFirmwareCardGetsItsTypeRewritten()
        {
            var port = new ScriptedPort(new Dictionary<string, string>
            {
                { "W8KE", "COMMAND NOT FOUND" }, { "OBVAVIA", "Y519" }, { "TYPE", "3" }, { "TYPE 1.03", "A" },
                { "PPLVER", "COMMAND NOT FOUND" }, { "VER", "2.38" }
            });
            // For this older script Finder is expected to send "TYPE 1.03" (scripted to answer
            // "A") and report Motion.
            FindResult r = Finder.Search(port);
            Assert.True(r.Found);
            Assert.Equal(DeviceType.Motion, r.Type);
            Assert.Contains("TYPE 1.03", port.Sent);
        }

        [Fact]
        public void StAmpIICardIsFound()
        {
            var port = new ScriptedPort(new Dictionary<string, string>
            {
                { "W8KE", "E,1" }, { "OBVAVIA", "Y519" }, { "TYPE", "41" }, { "TYPE 41.01", "A" }, { "PPLVER", "E,1" }, { "VER", "0.0" }
            });
            // TYPE answers 41, and the table only answers the rewrite "TYPE 41.01".
            Assert.Equal(DeviceType.StAmp2, Finder.Search(port).Type);
        }

        [Fact]
        public void PPLBoardOlderThanThePPLFirmwareIsOfferedAnUpdate()
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileManager.FOLDER);
            Directory.CreateDirectory(dir);
            // The firmware file name gives version 1.05; the card reports 1.00, so an update is
            // due.
            File.WriteAllText(Path.Combine(dir, "PPL_1_05.hex"), ":00000001FF");
            try
            {
                var port = new ScriptedPort(new Dictionary<string, string>
                {
                    { "W8KE", "E,1" }, { "OBVAVIA", "E,3" }, { "TYPE", "3.05" }, { "PPLVER", "1.00" }, { "VER", "1.20" }
                });
                // The trailing arguments are the ones that turn on update checking and supply the
                // Updater that finds the file above.
                FindResult r = Finder.Search(port, null, null, true, new Updater());
                Assert.True(r.PPLUpdate);//Compared with the PPL firmware, not the StAmp firmware
            }
            finally
            {
                // Only the file is removed; the folder is left for other runs.
                File.Delete(Path.Combine(dir, "PPL_1_05.hex"));
            }
        }

        [Fact]
        public void AccCanVersionIsReadWithADecimalPointOnACommaCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE uses a comma as its decimal mark, so any parse that follows the thread
                // culture would go wrong.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                var port = new ScriptedPort(new Dictionary<string, string>
                {
                    { "W8KE", "E,1" }, { "OBVAVIA", "E,3" }, { "TYPE", "3.05" }, { "PPLVER", "1\t2\t0" }, { "VER", "1.20" }
                });
                // The tab-separated fields 1, 2 and 0 must give 1.02 regardless of culture.
                Assert.Equal(1.02, Finder.Search(port).AccCanVersion);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SilentOrIgnoredPortFindsNothing()
        {
            // With an empty table every command fails, so nothing is found.
            Assert.False(Finder.Search(new ScriptedPort(new Dictionary<string, string>())).Found);
            var card = new ScriptedPort(new Dictionary<string, string> { { "W8KE", "E,1" } });
            Assert.False(Finder.Search(card, new List<string> { "COM7" }).Found);
            // COM7 is ignored, so the search gives up before sending anything, even though this
            // port would answer W8KE.
            Assert.Empty(card.Sent);
        }
    }
}
