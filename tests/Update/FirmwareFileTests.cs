/*
 * Writes small Intel HEX and S-record (.a20) firmware files to a private temporary folder and
 * checks what HexFile and A20File read from them. It covers the device type and version taken from
 * the file name, the code image, and the record count. It also checks the errors for a bad
 * checksum or a name outside the rules.
 */
using System;
using System.IO;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Xunit;

namespace TelleBex.Tests.Update
{
    public class FirmwareFileTests : IDisposable
    {
        /// <summary>
        /// A new GUID for each instance; xUnit builds one instance per test, so tests never share
        /// files.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N"));

        public FirmwareFileTests()
        {
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        private string Write(string name, params string[] lines)
        {
            string path = Path.Combine(_Dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void HexFileKeepsRecordsAndRefusesBadChecksumOrName()
        {
            string[] good = { ":020000040800F2", ":0400000001020304F2", ":00000001FF" };
            HexFile hex = new HexFile(Write("Motion2_3_05.hex", good));
            Assert.True(hex.Loaded, hex.Error);
            Assert.Equal(DeviceType.Motion2, hex.Type);
            Assert.Equal(3.05, hex.Version, 6);
            // HexFile keeps the record lines as text, unchanged.
            Assert.Equal(good, hex.GetCode());
            // Total counts every record line, the end record included.
            Assert.Equal(3u, hex.Total);

            // Only the final checksum byte differs from the good record.
            HexFile bad = new HexFile(Write("StAmpII_1_02.hex", ":0400000001020304F3", ":00000001FF"));
            Assert.False(bad.Loaded);
            Assert.Equal("Invalid line checksum", bad.Error);

            // Same records as the file that loaded, so only the name causes the refusal.
            HexFile h8 = new HexFile(Write("Motion_2_38.hex", good));
            Assert.False(h8.Loaded);
            Assert.Equal("Invaild filename", h8.Error);
        }

        [Fact]
        public void A20FileParsesRecordsAndItsNameRule()
        {
            // S1 record: 5 bytes (2 address + 2 data + checksum) at 0x0010
            A20File a20 = new A20File(Write("Heater_2_04.a20", "S0030000FC", "S10500101234A4"));
            Assert.True(a20.Loaded, a20.Error);
            Assert.Equal(DeviceType.Heater, a20.Type);
            Assert.Equal(2.04, a20.Version, 6);
            // GetCode is an image indexed by address: the two data bytes land at 0x10 and 0x11.
            Assert.Equal(0x12, a20.GetCode()[0x10]);
            Assert.Equal(0x34, a20.GetCode()[0x11]);
            // Count includes the S0 header record.
            Assert.Equal(2, a20.Count);

            // Without the separator "238" reads as 238, hence the division by 100.
            Assert.Equal(2.38, new A20File(Write("Motion_238.a20", "S10500101234A4")).Version / 100, 6);
            Assert.False(new A20File(Write("Shutter_2_04.a20", "S10500101234A4")).Loaded);
            // The checksum byte is one above the value in the valid record.
            Assert.False(new A20File(Write("PerfDrug_2_14.a20", "S10500101234A5")).Loaded);
        }

        [Fact]
        public void A20FileKeepsTheLastByteOfTheImage()
        {
            // S2 record: 5 bytes (3 address + 1 data + checksum) at 0x1FFFF, the last byte of the image
            A20File a20 = new A20File(Write("Motion_2_38.a20", "S20501FFFF12E9"));
            Assert.True(a20.Loaded, a20.Error);
            // Index 0x1FFFF is readable, so the image holds at least 0x20000 bytes.
            Assert.Equal(0x12, a20.GetCode()[0x1FFFF]);
        }
    }
}
