/*
 * Exercises Updater and FileManager against firmware files written into FileManager.FOLDER under
 * the base directory. It covers which cards are queued for an update, the order in which Start
 * handles them, the errors it collects, and which file is chosen as newest. The Motion and AccCan
 * files have bad checksums: they name a shipped version but fail to load. Start is awaited through
 * its Complete event.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Obvavia.Update;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Xunit;

namespace TelleBex.Tests.Update
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// The same folder FinderTests writes its PPL file into; Dispose deletes it along with
        /// everything in it.
        /// </summary>
        private readonly string _Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileManager.FOLDER);
        private readonly Updater _Updater;

        public UpdaterTests()
        {
            Directory.CreateDirectory(_Dir);
            // bad checksums: named as shipped firmware, but they do not load
            File.WriteAllText(Path.Combine(_Dir, "Motion_2_04.a20"), "S10500101234A5");
            File.WriteAllText(Path.Combine(_Dir, "AccCan_1_02.hex"), ":0400000001020304F3");
            // Two valid MC4 files that differ in version and in their data bytes, so a test can
            // tell which one was picked.
            File.WriteAllText(Path.Combine(_Dir, "MC4_1_00.a20"), "S10500101234A4");
            File.WriteAllText(Path.Combine(_Dir, "MC4_1_01.a20"), "S105001056781C");
            _Updater = new Updater();
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        [Fact]
        public void QueuesOnlyCardsOlderThanTheShippedFirmware()
        {
            _Updater.AddCard("COM1", 9600, DeviceType.Motion, 2.01);
            // (float)2.04 widened to double is not exactly 2.04, yet this card must still count as
            // current.
            _Updater.AddCard("COM2", 9600, DeviceType.Motion, (float)2.04); // current, read as float by the finder
            _Updater.AddCard("COM3", 9600, DeviceType.Heater, 1.0);         // nothing shipped
            _Updater.AddCard("COM4", 9600, DeviceType.Unknown, 0);
            _Updater.AddCard("COM5", 38400, DeviceType.AccCAN, 1.01);

            // Only COM1 and COM5 are older than their shipped files.
            Assert.Equal(2, _Updater.Count());
            // The version comes from the file name, even though that file does not load.
            Assert.Equal(2.04, _Updater.LatestVersion(DeviceType.Motion), 6);
        }

        [Fact]
        public void StartUpdatesAccCanBeforeCardsAndReportsFilesThatDoNotLoad()
        {
            _Updater.AddCard("COM1", 9600, DeviceType.Motion, 2.01);
            _Updater.AddCard("COM5", 38400, DeviceType.AccCAN, 1.01);
            using (ManualResetEvent complete = new ManualResetEvent(false))
            {
                _Updater.Complete += (s, e) => complete.Set();
                _Updater.Start();
                // WaitOne returns false if Complete is not raised within 10 s, so a hung update
                // fails instead of blocking.
                Assert.True(complete.WaitOne(10000));
            }

            // The AccCAN card is handled before the Motion card even though it was added second.
            Assert.Equal(new[] { "COM5", "COM1" }, _Updater.Errors.Select(e => e.Port));
            Assert.Equal(new[] { "ACC CAN File Not Loaded", "H8 File Not Loaded" }, _Updater.Errors.Select(e => e.Message));
        }

        [Fact]
        public void ForceProgramGetsTheNewestFileOfATypeTheA20NameRuleDoesNotKnow()
        {
            A20File file = (A20File)new FileManager().GetLatestFile(DeviceType.MC4);
            Assert.True(file.Loaded, file.Error);
            // 0x56 is the first data byte of MC4_1_01, which shows the newer file was chosen.
            Assert.Equal(0x56, file.GetCode()[0x10]);
        }

        [Fact]
        public void StartCompletesWithAnErrorWhenTheCardsPortDoesNotOpen()
        {
            File.WriteAllText(Path.Combine(_Dir, "PPL_1_02.hex"), ":00000001FF");
            // Built after the PPL file is written instead of reusing the updater from the
            // constructor.
            Updater updater = new Updater();
            updater.AddCard("COM9", 9600, DeviceType.PPL, 1.01);
            using (ManualResetEvent complete = new ManualResetEvent(false))
            {
                updater.Complete += (s, e) => complete.Set();
                updater.Start();
                Assert.True(complete.WaitOne(10000));
            }

            // The test expects port COM9 not to open, so the run ends with this single error.
            Assert.Equal(new[] { "PPL Exception" }, updater.Errors.Select(e => e.Message));
        }
    }
}
