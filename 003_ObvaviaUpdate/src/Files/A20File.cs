/*
 * Reads a Motorola S-record image into a fixed 131072-byte buffer and takes the device type and
 * version from the file name. Load resets all state and validates the name through CheckFileName.
 * It then passes each text line to HandleLine, which checks the record checksum and writes the
 * data bytes at their address into a scratch buffer pre-filled with 0xFF. Only when every line
 * passes and at least one line was read is the scratch buffer copied into _Code and Loaded set;
 * otherwise _Code stays all zero and Error holds a message.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Obvavia.Update.Enums;

namespace Obvavia.Update.Files
{
    public class A20File : IUpdateFile
    {
        public const int CONPROGSIZE = 14961;
        /// <summary>
        /// Size of both the scratch and the stored image; a record address at or past this length
        /// throws inside HandleLine, and the line is rejected.
        /// </summary>
        private const int CODESIZE = 131072;
        private double _Version;
        private DeviceType _Type;
        private byte[] _Code = new byte[CODESIZE];
        private bool _Loaded;
        private string _Error;
        /// <summary>
        /// Number of data bytes written that are not 0xFF, summed over all records, with
        /// overwritten addresses counted again.
        /// </summary>
        private int _Count;
        private string _Name;
        private readonly object codelock = new object();

        public A20File()
        {
        }

        public A20File(string file)
        {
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

        public byte[] Code
        {
            get
            {
                lock (codelock)
                {
                    return _Code;
                }
            }
        }

        public int Count
        {
            get { return _Count; }
        }

        public uint Total
        {
            // Code is always CODESIZE long, so this is 131072 + 14961 = 146033 whatever was
            // loaded.
            get { return (uint)Code.Count() + (uint)CONPROGSIZE; }
        }

        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// With inStream given, the file need not exist on disk, but path still supplies the name.
        /// When checks is false, a name that fails CheckFileName is let through, yet CheckFileName
        /// still runs first and may already have set Type. Error is not cleared on success.
        /// </summary>
        public bool Load(string path, Stream inStream = null, bool checks = true)
        {
            _Version = 0;
            _Type = DeviceType.Unknown;
            _Code = new byte[CODESIZE];
            _Loaded = false;
            _Count = 0;
            int line = 0;

            //check file exists 
            if (!File.Exists(path) && inStream == null)
            {
                _Error = "File does not exist";
                return false;
            }
            _Name = Path.GetFileName(path);

            if (CheckFileName(_Name) || checks == false)
            {
                byte[] tmpcode = new byte[CODESIZE];

                for (int i = 0; i < tmpcode.Length; i++)
                    tmpcode[i] = 0xFF;

                StreamReader file;
                if (inStream == null)
                {
                    FileInfo fi = new FileInfo(path);
                    file = fi.OpenText();
                }
                else
                {
                    file = new StreamReader(inStream);
                }

                // Disposing the reader also disposes a caller-supplied stream, including on the
                // early return for a bad line.
                using (file)
                {
                    while (!file.EndOfStream)
                    {
                        line++;
                        string lin = file.ReadLine();
                        if (!HandleLine(tmpcode, lin))
                        {
                            _Error = "Invalid line checksum";
                            return false;
                        }

                    }
                }

                // Only input with no lines at all counts as empty; a blank line throws in
                // HandleLine and is reported as a checksum failure.
                if (line == 0)
                {
                    _Error = "Empty File";
                    return false;
                }

                for (int i = 0; i < CODESIZE; i++)
                    _Code[i] = tmpcode[i];

                _Loaded = true;
                return true;
            }
            else
            {
                _Error = "Invaild filename";
                return false;
            }
        }

        /// <summary>
        /// Returns a fresh copy, unlike the Code property, which hands out the stored array itself.
        /// </summary>
        public byte[] GetCode()
        {
            byte[] out2 = new byte[CODESIZE];

            for (int i = 0; i < CODESIZE; i++)
                out2[i] = _Code[i];

            return out2;
        }

        private bool CheckFileName(string filename)
        {
            if (Regex.Match(filename, @"\w+_\d+.a20", RegexOptions.IgnoreCase).Success)
            {
                char[] split = new[] { '_', '.' };
                string[] split2 = filename.Split(split);
                if (split2.Count() == 3 || split2.Count() == 4)
                {
                    string tmp = split2[0].ToLower();
                    if (tmp.Equals("Motion".ToLower()))
                        _Type = DeviceType.Motion;
                    else if (tmp.Equals("Heater".ToLower()))
                        _Type = DeviceType.Heater;
                    else if (tmp.Equals("PerfDrug".ToLower()))
                        _Type = DeviceType.Perfusion;
                    else
                        return false;

                    // Example: Motion_101.a20 splits into three parts and gives version 101;
                    // Heater_1_05.a20 gives four parts and version 1 + 5 × 0.01 = 1.05.
                    try
                    {
                        //DIFFERENT OLD CONVENTION LogLinG_101.a20
                        if (split2.Count() == 3)
                            _Version = Convert.ToDouble(split2[1], new CultureInfo("en-US"));
                        else
                        {
                            _Version = Convert.ToDouble(split2[1], new CultureInfo("en-US"));
                            _Version += (Convert.ToDouble(split2[2], new CultureInfo("en-US"))*0.01);
                        }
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
        /// A line is a two-character type, a hex count byte, then that many hex bytes of address,
        /// data and checksum. A short line, bad hex or a count above 20 throws and becomes false.
        /// </summary>
        private bool HandleLine(byte[] code, string line)
        {
            try
            {
                string typ;

                byte[] data = new byte[0x14];
                byte j = 0;
                byte t;
                int sum;

                typ = line.Substring(0, 2);//find type 

                t = Convert.ToByte(line.Substring(2, 2), 16);
                sum = t;

                line = line.Substring(4);

                //extract data
                for (j = 0; j < t; j++)
                {
                    data[j] = Convert.ToByte(line.Substring(0, 2), 16);
                    line = line.Substring(2);
                    sum += data[j];
                }

                // Example: S1051000ABCD72 gives 05+10+00+AB+CD+72 = 0x1FF, whose low byte is 0xFF,
                // so it passes and writes AB and CD at 0x1000 and 0x1001.
                if ((sum & 0xFF) == 0xFF)
                {
                    // t now ends just before the checksum byte, so the copy loop skips it.
                    t--;//remove checksum data

                    int addr;
                    byte offset;
                    switch (typ)
                    {
                        case "S0"://File information
                            return true;
                        case "S1":
                        // For a standard S9, S8 or S7 record the count covers only address and
                        // checksum, so nothing is copied.
                        case "S9":
                            addr = (data[0] * 0x100) + data[1];
                            offset = 2;
                            break;
                        case "S2":
                        case "S8":
                            addr = (((data[0] * 0x100) + data[1]) * 0x100) + data[2];
                            offset = 3;
                            break;
                        case "S3":
                        case "S7":
                            addr = (((((data[0] * 0x100) + data[1]) * 0x100) + data[2]) * 0x100) + data[3];
                            offset = 4;
                            break;
                        default:
                            return false;
                    }

                    // A later record at the same address overwrites the earlier byte.
                    for (j = offset; j < t; j++)
                    {
                        if (data[j] != 0xFF)
                            _Count++;
                        code[addr++] = data[j];
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
