/*
 * Copies a device's settings over a serial port into nullable fields, and later writes those
 * fields back to the device. BackupSettings first clears the fields and then runs a fixed list of
 * query methods. Each query sends one or more command lines, parses the reply and, if anything
 * throws, sets only its own fields back to null before the next query runs. RestoreSettings runs
 * the matching setters in the same order; each one skips values that are null, formats numbers
 * with en-US rules and retries a command up to five times until it is acknowledged. The fields are
 * the only state shared between the two passes, and PortClean runs after every exchange.
 */
using System;
using System.Linq;
using System.IO.Ports;

namespace Obvavia.Update.Restore
{
    /// <summary>
    /// Each value is nullable so that null can mean "not read or not parsed". The restore pass uses
    /// that to skip a setting rather than send a default in its place.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("MotionBackup")]
    public class MotionBackup : Backup
    {
        /// <summary>
        /// After a backup this holds the normalised value from GetDeviceType: a reply in [1.0, 2.0)
        /// is kept, a reply in [2.0, 10.0] maps to 1.02 through 1.10, and anything else becomes
        /// 1.05.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Type")]
        private float? _Type;
        [System.Xml.Serialization.XmlElement("SubType")]
        private byte? _SubType;
        [System.Xml.Serialization.XmlElement("Description")]
        private string _Description;
        [System.Xml.Serialization.XmlElement("Acc")]
        private ushort? _Acc;
        [System.Xml.Serialization.XmlElement("JAcc")]
        private ushort? _JAcc;
        /// <summary>
        /// Run and Standby come from one CURRENT reply and go back as one CURRENT command. The
        /// restore pass needs both of them to be non-null before it sends anything.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Run")]
        private byte? _Run;
        [System.Xml.Serialization.XmlElement("Standby")]
        private byte? _Standby;
        [System.Xml.Serialization.XmlElement("Mode")]
        private byte? _Mode;
        [System.Xml.Serialization.XmlElement("JSpeed")]
        private ushort? _JSpeed;
        [System.Xml.Serialization.XmlElement("JSSpeed")]
        private ushort? _JSSpeed;
        [System.Xml.Serialization.XmlElement("UUX")]
        private double? _UUX;
        [System.Xml.Serialization.XmlElement("UUY")]
        private double? _UUY;
        [System.Xml.Serialization.XmlElement("UUZ")]
        private double? _UUZ;
        [System.Xml.Serialization.XmlElement("First")]
        private ushort? _First;
        /// <summary>
        /// The device reports and accepts these as a byte. Any nonzero reply reads as true, and the
        /// restore pass writes them back only as 0 or 1.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ReverseX")]
        private bool? _ReverseX;
        [System.Xml.Serialization.XmlElement("ReverseY")]
        private bool? _ReverseY;
        [System.Xml.Serialization.XmlElement("ReverseZ")]
        private bool? _ReverseZ;
        [System.Xml.Serialization.XmlElement("ZScale")]
        private byte? _ZScale;
        [System.Xml.Serialization.XmlElement("LowL")]
        private ushort? _LowL;
        [System.Xml.Serialization.XmlElement("HighL")]
        private ushort? _HighL;
        [System.Xml.Serialization.XmlElement("Serial")]
        private uint? _Serial;
        [System.Xml.Serialization.XmlElement("PPLMap")]
        private byte? _PPLMAP;
        [System.Xml.Serialization.XmlElement("OBJSpeed")]
        private ushort? _OBJSpeed;
        /// <summary>
        /// OBJL1 and OBJL2 are signed, so a negative value read by "OBJL 1" is sent back as "OBJL 1
        /// -n".
        /// </summary>
        [System.Xml.Serialization.XmlElement("OBJL1")]
        private int? _OBJL1;
        [System.Xml.Serialization.XmlElement("OBJL2")]
        private int? _OBJL2;
        /// <summary>
        /// X, Y and Z are parsed from one P reply and restored as one P command, so they are meant
        /// to be all set or all null together.
        /// </summary>
        [System.Xml.Serialization.XmlElement("X")]
        private int? _X;
        [System.Xml.Serialization.XmlElement("Y")]
        private int? _Y;
        [System.Xml.Serialization.XmlElement("Z")]
        private int? _Z;
        [System.Xml.Serialization.XmlElement("Top")]
        private ushort? _Top;
        /// <summary>
        /// OX, OY and OZ work the same way as X, Y and Z, but through the OFFSET command.
        /// </summary>
        [System.Xml.Serialization.XmlElement("OX")]
        private int? _OX;
        [System.Xml.Serialization.XmlElement("OY")]
        private int? _OY;
        [System.Xml.Serialization.XmlElement("OZ")]
        private int? _OZ;
        /// <summary>
        /// A through D are the four numbers of the FOLLOW reply. They are parsed with en-US rules
        /// and restored only when all four are present.
        /// </summary>
        [System.Xml.Serialization.XmlElement("A")]
        private double? _A;
        [System.Xml.Serialization.XmlElement("B")]
        private double? _B;
        [System.Xml.Serialization.XmlElement("C")]
        private double? _C;
        [System.Xml.Serialization.XmlElement("D")]
        private double? _D;
        [System.Xml.Serialization.XmlElement("Step")]
        private int? _Step;
        /// <summary>
        /// The value of Angle is read only when the device reports AutoAngle as off. When AutoAngle
        /// is on, Angle is set to null.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Angle")]
        private byte? _Angle;
        [System.Xml.Serialization.XmlElement("AutoAngle")]
        private bool? _AutoAngle;
        /// <summary>
        /// AngleS is read only from devices whose VER reply is above 2.35. Otherwise GetAngleInfo
        /// leaves it null.
        /// </summary>
        [System.Xml.Serialization.XmlElement("AngleS")]
        private ushort? _AngleS;
        
        /// <summary>
        /// Gives the class the public parameterless constructor that XmlSerializer needs to create
        /// instances. Here _Port stays null, so the port must be supplied through the base class
        /// before any backup or restore exchange.
        /// </summary>
        public MotionBackup()
        {
            _BackupType = "M";
            _Port = null;
            NullFields();
        }
        /// <summary>
        /// Binds the object to the given port. Every later Get and Set call in this class talks
        /// through the base class helpers to that port.
        /// </summary>
        public MotionBackup(SerialPort port)
        {
            _BackupType = "M";
            _Port = port;
            NullFields();
        }


        #region Settings Properties

        #region Properties

        /// <summary>
        /// These accessors pass values straight to and from the fields with no checks. A value set
        /// here to null is skipped by RestoreSettings, and a non-null value is sent as it is, with
        /// no range check.
        /// </summary>
        public float? Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        public ushort? Acc
        {
            get { return _Acc; }
            set { _Acc = value; }
        }

        public ushort? JAcc
        {
            get { return _JAcc; }
            set { _JAcc = value; }
        }

        public byte? Run
        {
            get { return _Run; }
            set { _Run = value; }
        }

        public byte? Standby
        {
            get { return _Standby; }
            set { _Standby = value; }
        }

        public byte? Mode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public ushort? JSpeed
        {
            get { return _JSpeed; }
            set { _JSpeed = value; }
        }

        public ushort? JSSpeed
        {
            get { return _JSSpeed; }
            set { _JSSpeed = value; }
        }

        public double? UUX
        {
            get { return _UUX; }
            set { _UUX = value; }
        }
        public double? UUY
        {
            get { return _UUY; }
            set { _UUY = value; }
        }

        public double? UUZ
        {
            get { return _UUZ; }
            set { _UUZ = value; }
        }

        public byte? SubType
        {
            get { return _SubType; }
            set { _SubType = value; }
        }

        public ushort? First
        {
            get { return _First; }
            set { _First = value; }
        }

        public bool? ReverseX
        {
            get { return _ReverseX; }
            set { _ReverseX = value; }
        }

        public bool? ReverseY
        {
            get { return _ReverseY; }
            set { _ReverseY = value; }
        }

        public bool? ReverseZ
        {
            get { return _ReverseZ; }
            set { _ReverseZ = value; }
        }

        public byte? ZScale
        {
            get { return _ZScale; }
            set { _ZScale = value; }
        }

        public ushort? LowL
        {
            get { return _LowL; }
            set { _LowL = value; }
        }

        public ushort? High
        {
            get { return _HighL; }
            set { _HighL = value; }
        }

        public uint? Serial
        {
            get { return _Serial; }
            set { _Serial = value; }
        }

        public byte? PPLMap
        {
            get { return _PPLMAP; }
            set { _PPLMAP = value; }
        }

        public ushort? OBJSpeed
        {
            get { return _OBJSpeed; }
            set { _OBJSpeed = value; }
        }

        public int? OBJL1
        {
            get { return _OBJL1; }
            set { _OBJL1 = value; }
        }

        public int? OBJL2
        {
            get { return _OBJL2; }
            set { _OBJL2 = value; }
        }

        public int? X
        {
            get { return _X; }
            set { _X = value; }
        }

        public int? Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        public int? Z
        {
            get { return _Z; }
            set { _Z = value; }
        }

        public ushort? Top
        {
            get { return _Top; }
            set { _Top = value; }
        }

        public int? OX
        {
            get { return _OX; }
            set { _OX = value; }
        }

        public int? OY
        {
            get { return _OY; }
            set { _OY = value; }
        }

        public int? OZ
        {
            get { return _OZ; }
            set { _OZ = value; }
        }

        public double? A
        {
            get { return _A; }
            set { _A = value; }
        }

        public double? B
        {
            get { return _B; }
            set { _B = value; }
        }

        public double? C
        {
            get { return _C; }
            set { _C = value; }
        }

        public double? D
        {
            get { return _D; }
            set { _D = value; }
        }

        public int? Step
        {
            get { return _Step; }
            set { _Step = value; }
        }

        public byte? Angle
        {
            get { return _Angle; }
            set { _Angle = value; }
        }

        public bool? AutoAngle
        {
            get { return _AutoAngle; }
            set { _AutoAngle = value; }
        }

        public ushort? AngleS
        {
            get { return _AngleS; }
            set { _AngleS = value; }
        }

        #endregion

        #region NullFields

        /// <summary>
        /// Resets the fields to null so that a new backup does not inherit values from an earlier
        /// one. Several readers can return without assigning anything, for example GetCurrents with
        /// a one-token reply or GetPosition with two tokens, and they then leave null instead of a
        /// stale value.
        /// </summary>
        private void NullFields()
        {
            _Type = null;
            _SubType = null;
            _Description = null;
            _Acc = null;
            _JAcc = null;
            _Run = null;
            _Standby = null;
            _Mode = null;
            _JSpeed = null;
            _JSSpeed = null;
            _UUX = null;
            _UUY = null;
            _UUZ = null;
            _First = null;
            _ReverseX = null;
            _ReverseY = null;
            _ReverseZ = null;
            _ZScale = null;
            _LowL = null;
            _HighL = null;
            _Serial = null;
            _PPLMAP = null;
            _OBJSpeed = null;
            _OBJL1 = null;
            _OBJL2 = null;
            _X = null;
            _Y = null;
            _Z = null;
            _Top = null;
            _OX = null;
            _OY = null;
            _OZ = null;
            _A = null;
            _B = null;
            _C = null;
            _D = null;
            _AngleS = null;
        }

        #endregion

        #region GetSettings

        /// <summary>
        /// Like the other single-value readers, this sends one query inside try and stores the
        /// parsed reply. On any exception it stores null. PortClean in finally runs on success and
        /// on failure alike, so the next query starts with the same port handling either way.
        /// </summary>
        private void GetDeviceType()
        {
            try
            {
                double d = SendLineGetDouble("TYPE");
                // Worked cases: a reply of 1.3 is stored as 1.3. A reply of 5 becomes 1 + 5/100 =
                // 1.05, and a reply of 10 becomes 1.10. A reply of 0.5 or 12 falls to the else
                // branch and becomes 1.05, which is the same value a reply of 5 gives.
                if (d >= 1.0 && d < 2.0)
                    _Type = (float)d;
                else if (d >= 2.0 && d <= 10.0)
                    _Type = (float)(1.0 + d / 100.0);
                else
                    _Type = 1.05f;
            }
            catch (Exception)
            {
                // The return is redundant because the finally block still runs, but a failure here
                // leaves only Type as null. BackupSettings goes on to the next reader.
                _Type = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The byte value is stored as the device returns it. SetSubType later widens it to ushort
        /// before formatting, which does not change the text that is sent.
        /// </summary>
        private void GetSubType()
        {
            try
            {
                _SubType = SendLineGetByte("SUBTYPE");
            }
            catch (Exception)
            {
                _SubType = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// A reply that starts with "E," is replaced by the literal "Description", so
        /// SetDescription would later send "DESC Description" rather than the error text. A null
        /// reply, or one shorter than two characters, throws when it is indexed, and the catch
        /// leaves Description null.
        /// </summary>
        private void GetDescription()
        {
            try { string d = SendLineGetLine("DESC");
                // The check on index 1 relies on && short-circuiting only for a first character
                // other than 'E'. A reply of exactly "E" still throws on d[1] and ends up null.
                if(d[0] == 'E' && d[1] == ',')
                {
                    _Description = "Description";
                }
                else
                _Description = d; }
            catch (Exception)
            {
                _Description = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetAcc()
        {
            try
            {
                _Acc = SendLineGetUInt16("ACC");
            }
            catch (Exception)
            {
                _Acc = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetJAcc()
        {
            try
            {
                _JAcc = SendLineGetUInt16("JACC");
            }
            catch (Exception)
            {
                _JAcc = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The CURRENT reply holds two numbers separated by whitespace, in the order Run then
        /// Standby. If there are fewer than two tokens, both fields are left as they were, which is
        /// null after NullFields.
        /// </summary>
        private void GetCurrents()
        {
            try
            {
                // Split() with no arguments splits on any whitespace character. A trailing
                // whitespace character adds an empty final token that is never parsed. A double
                // space, as in "5  3", puts an empty token at index 1, and Convert.ToByte throws
                // on it.
                string[] line = SendLineGetLine("CURRENT").Split();
                if (line.Count() >= 2)
                {
                    // A token that is not a number, or that is above 255, makes Convert.ToByte
                    // throw. Both fields are then set to null, even if Run had already parsed.
                    _Run = Convert.ToByte(line[0]);
                    _Standby = Convert.ToByte(line[1]);
                }
            }
            catch (Exception)
            {
                _Run = null;
                _Standby = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetMode()
        {
            try
            {
                _Mode = SendLineGetByte("MODE");
            }
            catch (Exception)
            {
                _Mode = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetJSpeed()
        {
            try
            {
                _JSpeed = SendLineGetUInt16("JSPEED");
            }
            catch (Exception)
            {
                _JSpeed = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetJSSpeed()
        {
            try
            {
                _JSSpeed = SendLineGetUInt16("JSSPEED");
            }
            catch (Exception)
            {
                _JSSpeed = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetUUX()
        {
            try
            {
                _UUX = SendLineGetDouble("UUX");
            }
            catch (Exception)
            {
                _UUX = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetUUY()
        {
            try
            {
                _UUY = SendLineGetDouble("UUY");
            }
            catch (Exception)
            {
                _UUY = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetUUZ()
        {
            try
            {
                _UUZ = SendLineGetDouble("UUZ");
            }
            catch (Exception)
            {
                _UUZ = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetFirst()
        {
            try
            {
                _First = SendLineGetUInt16("FIRST");
            }
            catch (Exception)
            {
                _First = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The reply is treated as a flag: 0 maps to false and any other byte maps to true. The
        /// three Reverse readers differ only in the axis letter of the JDX, JDY and JDZ query.
        /// </summary>
        private void GetReverseX()
        {
            try
            {
                if (SendLineGetByte("JDX ?") == 0)
                    _ReverseX = false;
                else
                    _ReverseX = true;
            }
            catch (Exception)
            {
                _ReverseX = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetReverseY()
        {
            try
            {
                if (SendLineGetByte("JDY ?") == 0)
                    _ReverseY = false;
                else
                    _ReverseY = true;
            }
            catch (Exception)
            {
                _ReverseY = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetReverseZ()
        {
            try
            {
                if (SendLineGetByte("JDZ ?") == 0)
                    _ReverseZ = false;
                else
                    _ReverseZ = true;
            }
            catch (Exception)
            {
                _ReverseZ = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetZScale()
        {
            try
            {
                _ZScale = SendLineGetByte("ZSCALE");
            }
            catch (Exception)
            {
                _ZScale = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetLowL()
        {
            try
            {
                _LowL = SendLineGetUInt16("LOWL");
            }
            catch (Exception)
            {
                _LowL = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetHighL()
        {
            try
            {
                _HighL = SendLineGetUInt16("HIGHL");
            }
            catch (Exception)
            {
                _HighL = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// This is the only reader that uses the 32-bit unsigned helper, and SetSerial writes the
        /// value back as a uint.
        /// </summary>
        private void GetSerial()
        {
            try
            {
                _Serial = SendLineGetUInt32("SERIAL");
            }
            catch (Exception)
            {
                _Serial = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetPPLMap()
        {
            try
            {
                _PPLMAP = SendLineGetByte("PPLMAP");
            }
            catch (Exception)
            {
                _PPLMAP = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetOBJSpeed()
        {
            try
            {
                _OBJSpeed = SendLineGetUInt16("OBJS");
            }
            catch (Exception)
            {
                _OBJSpeed = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The index is part of the query text itself. OBJL1 and OBJL2 use the same command with 1
        /// or 2 as its argument.
        /// </summary>
        private void GetOBJL1()
        {
            try
            {
                _OBJL1 = SendLineGetInt32("OBJL 1");
            }
            catch (Exception)
            {
                _OBJL1 = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetOBJL2()
        {
            try
            {
                _OBJL2 = SendLineGetInt32("OBJL 2");
            }
            catch (Exception)
            {
                _OBJL2 = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The same pattern as GetCurrents, with three integers from the P reply. Convert.ToInt32
        /// throws on an empty token, on a non-numeric token or on a value outside the int range,
        /// and then X, Y and Z all become null together.
        /// </summary>
        private void GetPosition()
        {
            try
            {
                string[] line = SendLineGetLine("P").Split();
                if (line.Count() >= 3)
                {
                    _X = Convert.ToInt32(line[0]);
                    _Y = Convert.ToInt32(line[1]);
                    _Z = Convert.ToInt32(line[2]);
                }
            }
            catch (Exception)
            {
                _X = null;
                _Y = null;
                _Z = null;
                return;
            }
            finally { PortClean(); }
        }

        private void GetTop()
        {
            try
            {
                _Top = SendLineGetUInt16("TOP");
            }
            catch (Exception)
            {
                _Top = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The OFFSET reply is parsed exactly like the P reply, into OX, OY and OZ. Fewer than
        /// three tokens leaves all three fields untouched.
        /// </summary>
        private void GetOffset()
        {
            try
            {
                string[] line = SendLineGetLine("OFFSET").Split();
                if (line.Count() >= 3)
                {
                    _OX = Convert.ToInt32(line[0]);
                    _OY = Convert.ToInt32(line[1]);
                    _OZ = Convert.ToInt32(line[2]);
                }
            }
            catch (Exception)
            {
                _OX = null;
                _OY = null;
                _OZ = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// Four decimal numbers are parsed from the FOLLOW reply. A parse failure on any one of
        /// them sets all four fields to null, even those that had already been assigned.
        /// </summary>
        private void GetFollow()
        {
            try
            {
                string[] line = SendLineGetLine("FOLLOW").Split();
                if (line.Count() >= 4)
                {
                    // en-US rules make "0.5" parse as one half whatever the machine culture is.
                    // This matches the en-US formatting used in SetFollow, so the same text goes
                    // back to the device.
                    _A = Convert.ToDouble(line[0], new System.Globalization.CultureInfo("en-US"));
                    _B = Convert.ToDouble(line[1], new System.Globalization.CultureInfo("en-US"));
                    _C = Convert.ToDouble(line[2], new System.Globalization.CultureInfo("en-US"));
                    _D = Convert.ToDouble(line[3], new System.Globalization.CultureInfo("en-US"));
                }
            }
            catch (Exception)
            {
                _A = null;
                _B = null;
                _C = null;
                _D = null;
                return;
            }
            finally { PortClean(); }
        }

        /// <summary>
        /// The query carries a " ?" suffix, as the JDX, JDY and JDZ queries do. The restore pass
        /// sends the bare value after "STEP ".
        /// </summary>
        private void GetStep()
        {
            try
            {
                _Step = SendLineGetInt32("STEP ?");
            }
            catch (Exception)
            {
                _Step = null;
                return;
            }
            finally { PortClean(); }
        }
        /// <summary>
        /// The device version decides which angle settings exist. Worked cases: a reply of 2.30
        /// reads nothing; 2.40 reads only AngleS; 2.58 or above reads AngleS, the auto flag and,
        /// when auto is off, Angle. All of these exchanges share a single PortClean in finally.
        /// </summary>
        private void GetAngleInfo()
        {
            try
            {
                // The version is read fresh on each backup and is not stored, so RestoreSettings
                // does not check it again. It only skips values that are null.
                double ver = (double)SendLineGetDouble("VER");
                // AngleS is cleared here before the version test, so a device at 2.35 or below
                // ends up with null for it.
                _AngleS = null;
                if(ver > 2.35)
                {
                    _AngleS = SendLineGetUInt16("ANGLE S");
                }

                // The boundaries differ: 2.35 is exclusive for AngleS, while 2.58 is inclusive for
                // the auto-angle settings.
                if(ver >= 2.58)
                {

                    if (SendLineGetByte("ANGLE E") == 0)
                        _AutoAngle = false;
                    else
                        _AutoAngle = true;

                    // When auto is on, Angle is set to null. That way SetAngle sends "ANGLE A" and
                    // never a fixed angle for an auto device.
                    if (_AutoAngle == false)
                        _Angle = SendLineGetByte("ANGLE");
                    else
                        _Angle = null;
                }
            }
            catch (Exception)
            {
                // This catch does not reset any field. Values assigned before the failing exchange
                // stay as they are; for example, AngleS read successfully is kept if the "ANGLE E"
                // query then throws.
                return;
            }
            finally { PortClean(); }
        }
        #endregion

        #region SetSettings
        /// <summary>
        /// A null Type is skipped entirely. Otherwise this tries up to five times and stops at the
        /// first acknowledged attempt. Every setter below follows the same shape, and an exception
        /// from SendLineGetAck is not caught here, so it propagates out of RestoreSettings and the
        /// remaining setters do not run.
        /// </summary>
        private void SetType()
        {
            if (_Type != null)
            {
                // If all five attempts go unacknowledged, the loop just ends. The failure is not
                // recorded, and RestoreSettings moves on to the next setting.
                for(int i = 0; i < 5; i++)
                {
                    // en-US formatting writes 1.05 as "TYPE 1.05" even where the machine culture
                    // uses a decimal comma.
                    if (SendLineGetAck("TYPE " + ((float)_Type).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                // After the loop, PortClean runs once more whether the last attempt succeeded or
                // not. After a failure this gives two cleans in a row, one in the loop and one
                // here.
                PortClean();
            }
        }

        /// <summary>
        /// The byte value is widened to ushort only for formatting. A SubType of 7 is sent as
        /// "SUBTYPE 7".
        /// </summary>
        private void SetSubType()
        {
            if (_SubType != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("SUBTYPE " + ((ushort)_SubType).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// The text is sent as it is, with no en-US formatting and no escaping, so any spaces in it
        /// go out as part of the command line.
        /// </summary>
        private void SetDescription()
        {
            if (_Description != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("DESC " + _Description.ToString()))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetAcc()
        {
            if (_Acc != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ACC " + ((uint)_Acc).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetJAcc()
        {
            if (_JAcc != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("JACC " + ((uint)_JAcc).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Both currents go out in one command, for example "CURRENT 5 3". If either is null,
        /// neither is sent.
        /// </summary>
        private void SetCurrents()
        {
            if (_Run != null && _Standby != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("CURRENT " + ((byte)_Run).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((byte)_Standby).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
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
                    if (SendLineGetAck("MODE " + ((byte)_Mode).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetJSpeed()
        {
            if (_JSpeed != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("JSPEED " + ((ushort)_JSpeed).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetJSSpeed()
        {
            if (_JSSpeed != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("JSSPEED " + ((ushort)_JSSpeed).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetUUX()
        {
            if (_UUX != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("UUX " + ((double)_UUX).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetUUY()
        {
            if (_UUY != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("UUY " + ((double)_UUY).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetUUZ()
        {
            if (_UUZ != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("UUZ " + ((double)_UUZ).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetFirst()
        {
            if (_First != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("FIRST " + ((ushort)_First).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// The nullable bool is turned into 0 or 1 on every attempt, so ReverseX true sends "JDX
        /// 1". The Y and Z setters are identical except for their command letter.
        /// </summary>
        private void SetReverseX()
        {
            if (_ReverseX != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    byte X;
                    if (_ReverseX == false)
                        X = 0;
                    else
                        X = 1;
                    if (SendLineGetAck("JDX " + X.ToString()))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetReverseY()
        {
            if (_ReverseY != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    byte Y;
                    if (_ReverseY == false)
                        Y = 0;
                    else
                        Y = 1;
                    if (SendLineGetAck("JDY " + Y.ToString()))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetReverseZ()
        {
            if (_ReverseZ != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    byte Z;
                    if (_ReverseZ == false)
                        Z = 0;
                    else
                        Z = 1;
                    if (SendLineGetAck("JDZ " + Z.ToString()))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetZScale()
        {
            if (_ZScale != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ZSCALE " + ((byte)_ZScale).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetLowL()
        {
            if (_LowL != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("LOWL " + ((ushort)_LowL).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetHighL()
        {
            if (_HighL != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("HIGHL " + ((ushort)_HighL).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

		/// <summary>
		/// The full 32-bit value is formatted, for example "SERIAL 4000000000". No range check is
		/// made against what the device accepts.
		/// </summary>
		private void SetSerial()
		{
			if (_Serial != null)
			{
				for (int i = 0; i < 5; i++)
				{
					if (SendLineGetAck("SERIAL " + ((uint)_Serial).ToString(new System.Globalization.CultureInfo("en-US"))))
						break;
					else
						PortClean();
				}
				PortClean();
			}
		}

		private void SetPPLMap()
        {
            if (_PPLMAP != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("PPLMAP " + ((uint)_PPLMAP).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetOBJS()
        {
            if (_OBJSpeed != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OBJS " + ((ushort)_OBJSpeed).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// A negative value is formatted with the en-US minus sign, for example "OBJL 1 -250".
        /// </summary>
        private void SetOBJL1()
        {
            if (_OBJL1 != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OBJL 1 " + ((int)_OBJL1).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetOBJL2()
        {
            if (_OBJL2 != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OBJL 2 " + ((int)_OBJL2).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// The position is sent only when all three coordinates are present, as "P x y z" with
        /// single spaces. This matches how GetPosition splits the reply.
        /// </summary>
        private void SetPosition()
        {
            if (_X != null && _Y != null && _Z != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("P " + ((int)_X).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((int)_Y).ToString(new System.Globalization.CultureInfo("en-US"))+ " " + ((int)_Z).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetTop()
        {
            if (_Top != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("TOP " + ((ushort)_Top).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetOffset()
        {
            if (_OX != null && _OY != null && _OZ != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OFFSET " + ((int)_OX).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((int)_OY).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((int)_OZ).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// The four values go out in the same order they were parsed, A B C D, each formatted with
        /// en-US rules so that decimals use a point.
        /// </summary>
        private void SetFollow()
        {
            if (_A != null && _B != null && _C != null && _D != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("FOLLOW " + ((double)_A).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((double)_B).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((double)_C).ToString(new System.Globalization.CultureInfo("en-US")) + " " + ((double)_D).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }

        private void SetStep()
        {
            if (_Step != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("STEP " + ((int)_Step).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }
        /// <summary>
        /// AngleS is sent whenever it is present. After that, the auto flag picks between two
        /// commands: true sends "ANGLE A" and false sends "ANGLE n" using the stored Angle. If the
        /// flag is null, neither of those is sent.
        /// </summary>
        private void SetAngle()
        {
            // The value is cast to int before formatting, so AngleS 300 goes out as "ANGLE S 300".
            if(_AngleS != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ANGLE S " + ((int)_AngleS).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }

            // The restore pass switches auto on with "ANGLE A", while the backup pass read the
            // flag with "ANGLE E". The fixed-angle branch also needs Angle to be non-null, which
            // GetAngleInfo guarantees only when it read the flag as off.
            if (_AutoAngle == true)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ANGLE A"))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
            else if(_AutoAngle == false && _Angle != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ANGLE " + ((int)_Angle).ToString(new System.Globalization.CultureInfo("en-US"))))
                        break;
                    else
                        PortClean();
                }
                PortClean();
            }
        }
        #endregion

        #endregion
        #region Backup/Restore

        /// <summary>
        /// The readers run in a fixed order, each in its own try. A failure in one of them nulls
        /// only that reader's fields, and the rest of the snapshot still completes. Every exchange
        /// talks to the port given to this object.
        /// </summary>
        public override void BackupSettings()
        {
            // This has to come first. Without it, readers that can return without assigning would
            // keep values from a previous backup on the same object.
            NullFields();
            GetDeviceType();
            GetSubType();
            GetDescription();
            GetAcc();
            GetJAcc();
            GetCurrents();
            GetMode();
            GetJSpeed();
            GetJSSpeed();
            GetUUX();
            GetUUY();
            GetUUZ();
            GetFirst();
            GetReverseX();
            GetReverseY();
            GetReverseZ();
            GetZScale();
            GetLowL();
            GetHighL();
            GetSerial();
            GetPPLMap();
            GetOBJSpeed();
            GetOBJL1();
            GetOBJL2();
            GetPosition();
            GetTop();
            GetOffset();
            GetFollow();
            GetStep();
            // GetAngleInfo runs last and sends its own VER query. Its result depends on that
            // version and not on the Type read at the start.
            GetAngleInfo();
        }

        /// <summary>
        /// Each setter skips its setting when the stored value is null, so restoring a partial
        /// backup writes only what was actually read. The order is the same as the read order,
        /// starting with TYPE and SUBTYPE.
        /// </summary>
        public override void RestoreSettings()
        {
            // None of these setters catches exceptions. If one throws from SendLineGetAck, every
            // setting after it is left unwritten.
            SetType();
            SetSubType();
            SetDescription();
            SetAcc();
            SetJAcc();
            SetCurrents();
            SetMode();
            SetJSpeed();
            SetJSSpeed();
            SetUUX();
            SetUUY();
            SetUUZ();
            SetFirst();
            SetReverseX();
            SetReverseY();
            SetReverseZ();
            SetZScale();
            SetLowL();
            SetHighL();
            SetSerial();
            SetPPLMap();
            SetOBJS();
            SetOBJL1();
            SetOBJL2();
            SetPosition();
            SetTop();
            SetOffset();
            SetFollow();
            SetStep();
            SetAngle();
        }
    }
    #endregion
}
