/*
 * Reads an Intel HEX firmware file and keeps its records as text lines. Load reads the file, or a
 * stream if one is given, and takes the device type and version from the file name. It trims every
 * line and skips blank ones, and it rejects any line whose checksum or length is wrong. The new
 * record list replaces the old one only after every line has passed. GetCode gives callers a copy
 * of that list, and Total counts the records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Obvavia.Update.Enums;
using Obvavia.Update.Util;

namespace Obvavia.Update.Files
{
    /// <summary>
    /// An Intel HEX firmware file for the ST, PPL and AccCan families, the counterpart of <see cref="A20File"/>.
    /// The records are kept as lines and sent one by one by the updaters.
    /// </summary>
    public class HexFile : IUpdateFile
    {
        private double _Version;
        private DeviceType _Type;
        /// <summary>
        /// The list is always replaced as a whole under codelock and never edited in place, so a
        /// reader gets the old list or the new one, never a mix.
        /// </summary>
        private List<string> _Code = new List<string>();
        private bool _Loaded;
        private string _Error;
        private string _Name;
        private readonly object codelock = new object();

        public HexFile(string file)
        {
            // The result of Load is ignored here, so callers should check Loaded and Error to see
            // whether the file was read.
            Load(file);
        }

        public double Version
        {
            get { return _Version; }
        }

        public DeviceType Type
        {
            get { return _Type; }
        }

        public bool Loaded
        {
            get { return _Loaded; }
        }

        public string Error
        {
            get { return _Error; }
        }

        public uint Total
        {
            // Each record is one line, so this counts the lines, taken from a fresh copy of the
            // list.
            get { return (uint)GetCode().Count; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public bool Load(string path, Stream inStream = null, bool checks = true)
        {
            // These reset before anything is read, so a failed load reads as not loaded with type
            // Unknown, while _Code keeps the records of the last good load.
            _Version = 0;
            _Type = DeviceType.Unknown;
            _Loaded = false;
            List<string> code = new List<string>();

            if (!File.Exists(path) && inStream == null)
            {
                _Error = "File does not exist";
                return false;
            }
            _Name = Path.GetFileName(path);

            // CheckFileName runs even when checks is false, so a well-formed name still sets Type
            // and Version; with checks off, only its failure is ignored.
            if (!CheckFileName(_Name) && checks)
            {
                _Error = "Invaild filename";
                return false;
            }

            using (StreamReader file = inStream == null ? new StreamReader(path) : new StreamReader(inStream))
            {
                while (!file.EndOfStream)
                {
                    // The line is trimmed, so end-of-line whitespace does not count toward the
                    // record length, and a blank line, such as a trailing newline, is skipped.
                    string lin = file.ReadLine().Trim();
                    if (lin.Length == 0)
                        continue;
                    if (!CheckLine(lin))
                    {
                        _Error = "Invalid line checksum";
                        return false;
                    }
                    code.Add(lin);
                }
            }

            if (code.Count == 0)
            {
                _Error = "Empty File";
                return false;
            }

            // The records are stored only after every line has passed, so one bad line leaves the
            // stored records unchanged.
            lock (codelock)
                _Code = code;
            _Loaded = true;
            return true;
        }

        public List<string> GetCode()
        {
            lock (codelock)
                return new List<string>(_Code);
        }

        private bool CheckFileName(string filename)
        {
            if (Regex.Match(filename, @"\w+_\d+.hex", RegexOptions.IgnoreCase).Success)
            {
                // Splitting on '_' and '.' turns Type_3_12.hex into four parts, giving version 3 +
                // 12 × 0.01 = 3.12, and Type_3.hex into three parts, giving 3.
                string[] split2 = filename.Split('_', '.');
                if (split2.Count() == 3 || split2.Count() == 4)
                {
                    DeviceType type;
                    if (!Enum.TryParse(split2[0], true, out type) || type.ToUpdateFamily().Family == UpdateFamily.H8 || type == DeviceType.Unknown)
                        return false;
                    _Type = type;

                    try
                    {
                        _Version = Convert.ToDouble(split2[1], new CultureInfo("en-US"));
                        if (split2.Count() == 4)
                            _Version += (Convert.ToDouble(split2[2], new CultureInfo("en-US")) * 0.01);
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An Intel HEX record: ':' then count, address, type, data and a checksum making the byte sum zero.
        /// </summary>
        private static bool CheckLine(string line)
        {
            try
            {
                // A record is ':' followed by whole bytes, so its length is odd. For :00000001FF,
                // the bytes sum to 0x100, the low byte is 0, the count is 0 and the length is 11,
                // so the record passes.
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                    return false;
                int sum = 0;
                for (int i = 1; i < line.Length; i += 2)
                    sum += Convert.ToByte(line.Substring(i, 2), 16);
                int count = Convert.ToByte(line.Substring(1, 2), 16);
                // The length must also match the count in the first byte: 11 characters of framing
                // plus two hex digits for each data byte.
                return (sum & 0xFF) == 0 && line.Length == 11 + count * 2;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
