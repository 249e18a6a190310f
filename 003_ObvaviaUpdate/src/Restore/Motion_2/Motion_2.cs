/*
 * Holds a point of up to four coordinates that converts to and from space-separated text, and
 * snapshots the settings of one TTL channel on a serial-connected device so they can be written
 * back. TTLBackup.BackupSettings sends one query per setting through the inherited send helpers
 * and stores each answer, or null when the reply is not recognised or the exchange throws.
 * RestoreSettings sends the stored values back in the same order, skipping nulls and trying each
 * up to five times until acknowledged. Both work on the port passed to the constructor, and
 * PortClean follows each exchange.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore.Motion_2
{
    /// <summary>
    /// The parse and print helpers use en-US culture, so the decimal separator is a period whatever
    /// the machine's locale, and printed text parses back the same way.
    /// </summary>
    public class Position
    {
        [XmlElement("X")]
        public double X { get; set; }

        [XmlElement("Y")]
        public double Y { get; set; }

        [XmlElement("Z")]
        public double Z { get; set; }

        [XmlElement("A")]
        public double A { get; set; }

        /// <summary>
        /// A is left at its default of zero.
        /// </summary>
        public Position()
        {
            X = 0;
            Y = 0;
            Z = 0;
        }

        public static Position PopulateXYZ(string value)
        {
            // A null value throws inside the try and, like any unparsable number, ends in a null
            // result rather than an exception.
            try
            {
                Position p = new Position();
                // Split() with no arguments breaks on whitespace, and each extra space in a run
                // yields an empty token; "1  2 3" gives four parts, the empty one fails
                // conversion, and the method returns null.
                String[] sp = value.Split();

                // Tokens past the third are ignored: "1.5 -2 3 9" gives X 1.5, Y -2 and Z 3.
                if (sp.Count() >= 3)
                {
                    p.X = Convert.ToDouble(sp[0], new CultureInfo("en-US"));
                    p.Y = Convert.ToDouble(sp[1], new CultureInfo("en-US"));
                    p.Z = Convert.ToDouble(sp[2], new CultureInfo("en-US"));
                }
                else
                {
                    return null;
                }

                return p;
            }
            catch
            {
                return null;
            }
        }

        public static Position PopulateXYZA(string value)
        {
            try
            {
                Position p = new Position();
                String[] sp = value.Split();

                // Same rules as PopulateXYZ, but needs at least four tokens and also fills A.
                if (sp.Count() >= 4)
                {
                    p.X = Convert.ToDouble(sp[0], new CultureInfo("en-US"));
                    p.Y = Convert.ToDouble(sp[1], new CultureInfo("en-US"));
                    p.Z = Convert.ToDouble(sp[2], new CultureInfo("en-US"));
                    p.A = Convert.ToDouble(sp[3], new CultureInfo("en-US"));
                }
                else
                {
                    return null;
                }

                return p;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The output has the same shape that PopulateXYZ reads, so a printed value parses back to
        /// the same coordinates.
        /// </summary>
        public string PrintXYZ()
        {
            return
                string.Format(
                    "{0} {1} {2}",
                    X.ToString(new CultureInfo("en-US")),
                    Y.ToString(new CultureInfo("en-US")),
                    Z.ToString(new CultureInfo("en-US")));
        }

        public string PrintXYZA()
        {
            return
                string.Format(
                    "{0} {1} {2} {3}",
                    X.ToString(new CultureInfo("en-US")),
                    Y.ToString(new CultureInfo("en-US")),
                    Z.ToString(new CultureInfo("en-US")),
                    A.ToString(new CultureInfo("en-US")));
        }
    }

    /// <summary>
    /// Stores the settings of one TTL channel, numbered by _TTL. A null field means the setting was
    /// not read, and RestoreSettings does not write it back.
    /// </summary>
    public class TTLBackup : Backup
    {
        /// <summary>
        /// XmlSerializer works on public members, so these values are read and written through the
        /// public properties of the same names.
        /// </summary>
        [XmlElement("TTL")] private byte _TTL;

        [XmlElement("On")] private bool? _On;

        [XmlElement("Input")] private bool? _Input;

        [XmlElement("OutFunction")] private UInt16? _OutFunction;

        [XmlElement("Axis")] private byte? _Axis;

        [XmlElement("Distance")] private uint? _Distance;

        [XmlElement("NormHigh")] private bool? _NormHigh;

        [XmlElement("TrigTime")] private UInt16? _TrigTime;

        [XmlElement("InFunction")] private string _InFunction;

        [XmlElement("Mode")] private byte? _Mode;

        public TTLBackup()
        {
            // Every setting starts out marked unread until BackupSettings runs; the channel number
            // stays 0.
            _BackupType = "-";
            _Port = null;
            NullFields();
        }

        public TTLBackup(SerialPort port) : this()
        {
            _Port = port;
        }

        /// <summary>
        /// Channel numbers of 3 or more are clamped to 2, so this constructor only yields channels
        /// 0, 1 or 2; the TTL setter applies no such clamp.
        /// </summary>
        public TTLBackup(SerialPort port, byte ttl) : this(port)
        {
            if (ttl >= 3)
                ttl = 2;
            _TTL = ttl;
        }

        public byte TTL
        {
            get { return _TTL; }
            set { _TTL = value; }
        }

        public bool? On
        {
            get { return _On; }
            set { _On = value; }
        }

        public bool? Input
        {
            get { return _Input; }
            set { _Input = value; }
        }

        public UInt16? OutFunction
        {
            get { return _OutFunction; }
            set { _OutFunction = value; }
        }

        public byte? Axis
        {
            get { return _Axis; }
            set { _Axis = value; }
        }

        public uint? Distance
        {
            get { return _Distance; }
            set { _Distance = value; }
        }

        public bool? NormHigh
        {
            get { return _NormHigh; }
            set { _NormHigh = value; }
        }

        public UInt16? TrigTime
        {
            get { return _TrigTime; }
            set { _TrigTime = value; }
        }

        public string InFunction
        {
            get { return _InFunction; }
            set { _InFunction = value; }
        }

        public byte? Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        /// <summary>
        /// Each getter catches its own exceptions, so one failed query leaves only that field null
        /// and the remaining queries still run.
        /// </summary>
        public override void BackupSettings()
        {
            GetOn();
            GetInput();
            GetOutFunction();
            GetAxis();
            GetDistance();
            GetNormHigh();
            GetTrigTime();
            GetMode();
        }

        /// <summary>
        /// Writes the settings in the order they were read; null fields are skipped, so a partial
        /// backup restores only what was actually read.
        /// </summary>
        public override void RestoreSettings()
        {
            SetOn();
            SetInput();
            SetOutFunction();
            SetAxis();
            SetDistance();
            SetNormHigh();
            SetTrigTime();
            SetMode();
        }

        private void NullFields()
        {
            _On = null;
            _Input = null;
            _OutFunction = null;
            _Axis = null;
            _Distance = null;
            _NormHigh = null;
            _TrigTime = null;
            _Mode = null;
        }

        /// <summary>
        /// A query is the command name followed by the channel, e.g. "TTLON 1" for channel 1. The
        /// finally block runs PortClean whether or not the exchange succeeded.
        /// </summary>
        private void GetOn()
        {
            try
            {
                _On = SendLineGetBool("TTLON " + _TTL.ToString(new CultureInfo("en-US")));
            }
            catch (Exception)
            {
                _On = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetInput()
        {
            try
            {
                string sAns = SendLineGetLine("TTL " + _TTL.ToString(new CultureInfo("en-US")));
                if (sAns.Equals("I"))
                    _Input = true;
                else if (sAns.Equals("O"))
                    _Input = false;
                else
                    _Input = null;
            }
            catch (Exception)
            {
                _Input = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetOutFunction()
        {
            try
            {
                _OutFunction = SendLineGetUInt16("TTLOUTF " + _TTL.ToString(new CultureInfo("en-US")));
            }
            catch (Exception)
            {
                _OutFunction = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetAxis()
        {
            try
            {
                // Axis letters X, Y, Z and A become 0 to 3, the same numbers SetAxis turns back
                // into letters.
                string sAns = SendLineGetLine("TTLOUTA " + _TTL.ToString(new CultureInfo("en-US")));
                if (sAns.Equals("X"))
                    _Axis = 0;
                else if (sAns.Equals("Y"))
                    _Axis = 1;
                else if (sAns.Equals("Z"))
                    _Axis = 2;
                else if (sAns.Equals("A"))
                    _Axis = 3;
                else
                    _Axis = null;
            }
            catch (Exception)
            {
                _Axis = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetDistance()
        {
            try
            {
                // Any reply the helper cannot turn into an unsigned 32-bit value ends in the
                // catch, leaving Distance null.
                _Distance = SendLineGetUInt32("TTLOUTDIS " + _TTL.ToString(new CultureInfo("en-US")));
            }
            catch (Exception)
            {
                _Distance = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetNormHigh()
        {
            try
            {
                // Reply F is stored as true and R as false, matching the letters SetNormHigh
                // sends.
                string sAns = SendLineGetLine("TTLOUTE " + _TTL.ToString(new CultureInfo("en-US")));
                if (sAns.Equals("F"))
                    _NormHigh = true;
                else if (sAns.Equals("R"))
                    _NormHigh = false;
                else
                    _NormHigh = null;
            }
            catch (Exception)
            {
                _NormHigh = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetTrigTime()
        {
            try
            {
                _TrigTime = SendLineGetUInt16("TTLOUTT " + _TTL.ToString(new CultureInfo("en-US")));
            }
            catch (Exception)
            {
                _TrigTime = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetMode()
        {
            try
            {
                // Letters F, R and B become 0, 1 and 2, the same mapping SetMode reverses.
                string sAns = SendLineGetLine("TTLINE " + _TTL.ToString(new CultureInfo("en-US")));
                if (sAns.Equals("F"))
                    _Mode = 0;
                else if (sAns.Equals("R"))
                    _Mode = 1;
                else if (sAns.Equals("B"))
                    _Mode = 2;
                else
                    _Mode = null;
            }
            catch (Exception)
            {
                _Mode = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Sends the query command with the value appended and stops at the first acknowledged
        /// attempt. After five failed tries it gives up without reporting anything. PortClean runs
        /// after each failed try and once more at the end.
        /// </summary>
        private void SetOn()
        {
            if (_On != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("TTLON " + _TTL.ToString(new CultureInfo("en-US")) + " " + PackBool((bool)_On)))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetInput()
        {
            if (_Input != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    string sAns = "";
                    if (_Input == true)
                        sAns = " I";
                    else
                        sAns = " O";
                    if (SendLineGetAck("TTL " + _TTL.ToString(new CultureInfo("en-US")) + sAns))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetOutFunction()
        {
            if (_OutFunction != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("TTLOUTF " + _TTL.ToString(new CultureInfo("en-US")) + " " +
                                       _OutFunction.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetAxis()
        {
            if (_Axis != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    string sAns = "";
                    // Maps the stored 0 to 3 back to X, Y, Z or A.
                    if (_Axis == 0)
                        sAns = " X";
                    else if (_Axis == 1)
                        sAns = " Y";
                    else if (_Axis == 2)
                        sAns = " Z";
                    else if (_Axis == 3)
                        sAns = " A";
                    if (SendLineGetAck("TTLOUTA " + _TTL.ToString(new CultureInfo("en-US")) + sAns))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetDistance()
        {
            if (_Distance != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Example: channel 1 with Distance 500 sends "TTLOUTDIS 1 500".
                    if (SendLineGetAck("TTLOUTDIS " + _TTL.ToString(new CultureInfo("en-US")) + " " +
                                       _Distance.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetNormHigh()
        {
            if (_NormHigh != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    string sAns = "";
                    // true sends F and false sends R, the reverse of GetNormHigh.
                    if (_NormHigh == true)
                        sAns = " F";
                    else
                        sAns = " R";
                    if (
                        SendLineGetAck("TTLOUTE " + _TTL.ToString(new CultureInfo("en-US")) + sAns))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetTrigTime()
        {
            if (_TrigTime != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Example: channel 2 with TrigTime 10 sends "TTLOUTT 2 10".
                    if (SendLineGetAck("TTLOUTT " + _TTL.ToString(new CultureInfo("en-US")) + " " +
                                       _TrigTime.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetMode()
        {
            if (_Mode != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    string sAns = "";
                    // Maps 0, 1 and 2 back to F, R and B, the letters GetMode read.
                    if (_Mode == 0)
                        sAns = " F";
                    else if (_Mode == 1)
                        sAns = " R";
                    else if (_Mode == 2)
                        sAns = " B";
                    if ( SendLineGetAck("TTLINE " + _TTL.ToString(new CultureInfo("en-US")) + sAns)
                        )
                        break;
                    PortClean();
                }
                PortClean();
            }
        }
    }
}
