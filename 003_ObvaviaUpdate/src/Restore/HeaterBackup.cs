/*
 * Reads a heater device's settings over a serial port into nullable fields, and writes them back
 * later. Backup.BackupDevice calls BackupSettings and then Save, and Backup.Load rebuilds this
 * class from XML when a file name ends in "H"; RestoreSettings then sends the stored values back.
 * Each getter sends one text command and parses the reply. On any failure it leaves its field
 * null, and the matching setter skips a null field, so one missing value never blocks the others.
 * After every exchange PortClean empties both serial buffers, so a late or extra reply cannot be
 * read as the answer to the next command.
 */
using Obvavia.Update.Enums;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore
{
    /// <summary>
    /// Saved files use this root element name; the "H" backup type set in both constructors also
    /// becomes the file-name suffix that Backup.Load uses to choose this class.
    /// </summary>
    [XmlRoot("HeaterBackup")]
    public class HeaterBackup : Backup
    {
        /// <summary>
        /// Each nullable field stays null until its value is read and parsed, and null means "do
        /// not send" on restore. _Type is a float? although GetDeviceType only ever stores whole
        /// numbers in it.
        /// </summary>
        [XmlElement("Type")]
        private float? _Type;
        [XmlElement("Description")]
        private string _Description;
        [XmlElement("Target")]
        private int? _Target;
        [XmlElement("Scale")]
        private double? _Scale;
        [XmlElement("HP")]
        private int? _HP;
        [XmlElement("HI")]
        private int? _HI;
        [XmlElement("HD")]
        private int? _HD;
        [XmlElement("BP")]
        private int? _BP;
        [XmlElement("BI")]
        private int? _BI;
        [XmlElement("BD")]
        private int? _BD;
        [XmlElement("MaxLoss")]
        private int? _MaxLoss;
        [XmlElement("Tube")]
        private int? _Tube;
        [XmlElement("HeatMax")]
        private int? _HeatMax;
        [XmlElement("Resistive")]
        private bool? _Resistive;

        #region Constructors
        /// <summary>
        /// XmlSerializer needs this parameterless constructor when Backup.Load deserializes a file.
        /// A backup built this way has no port.
        /// </summary>
        public HeaterBackup()
        {
            _BackupType = "H";
            _Port = null;

            NullFields();
        }
        /// <summary>
        /// Used by Backup.BackupDevice. All serial traffic in the getters and setters goes through
        /// the port given here.
        /// </summary>
        public HeaterBackup(SerialPort port)
        {
            _BackupType = "H";
            _Port = port;

            NullFields();
        }
        #endregion

        #region Properties
        /// <summary>
        /// XmlSerializer reads and writes public read/write properties, so these accessors carry
        /// each field through Save and Load. Date comes from the base class.
        /// </summary>
        public float? Type { get { return _Type; } set { _Type = value; } }
        public string Description { get { return _Description; } set { _Description = value; } }
        public int? Target { get { return _Target; } set { _Target = value; } }
        public double? Scale { get { return _Scale; } set { _Scale = value; } }
        public int? HP { get { return _HP; } set { _HP = value; } }
        public int? HI { get { return _HI; } set { _HI = value; } }
        public int? HD { get { return _HD; } set { _HD = value; } }
        public int? BP { get { return _BP; } set { _BP = value; } }
        public int? BI { get { return _BI; } set { _BI = value; } }
        public int? BD { get { return _BD; } set { _BD = value; } }
        public int? MaxLoss { get { return _MaxLoss; } set { _MaxLoss = value; } }
        public int? Tube { get { return _Tube; } set { _Tube = value; } }
        public int? HeatMax { get { return _HeatMax; } set { _HeatMax = value; } }
        public bool? Resistive { get { return _Resistive; } set { _Resistive = value; } }
        #endregion

        /// <summary>
        /// Clears every setting, so a value from an earlier read cannot survive a later read that
        /// fails.
        /// </summary>
        private void NullFields()
        {
            _Type = null;
            _Description = null;
            _Target = null;
            _Scale = null;
            _HP = null;
            _HI = null;
            _HD = null;
            _BP = null;
            _BI = null;
            _BD = null;
            _MaxLoss = null;
            _Tube = null;
            _HeatMax = null;
            _Resistive = null;
        }

        #region Get on backup
        private void GetDeviceType()
        {
            // Get Values
            try
            {
                // Reads the reply as a double, so a fractional reply such as "12.7" parses and is
                // then cut down to a whole number.
                double raw = this.SendLineGetDouble("TYPE");

                // Replies from 11 up to but not including 20 are kept as whole numbers, for
                // example 12.7 becomes 12. Any other number, such as 5 or 20, is replaced by 13.
                // Only a failed read or parse leaves the type null.
                if (raw >= 11 && raw < 20)
                    _Type = (int)raw;
                else
                    _Type = 13;
            }
            catch (Exception)
            {
                // A timeout or a reply that cannot be parsed lands here, so the type is not
                // restored later. The finally block still cleans the port after this return.
                this._Type = null;
                return;
            }
            finally
            {
                PortClean();
            }
        }
        private void GetDescription()
        {
            // Get Values
            try
            {
                // The reply is used as-is, without culture parsing, and is sent back unchanged by
                // SetDescription.
                string line = SendLineGetLine("DESC");

                // A reply that starts with "E," is replaced by the fixed text "Description". A
                // reply shorter than two characters throws an index exception here, for example an
                // empty line or a lone "E", and the catch below then leaves the description null.
                if (line[0] == 'E' && line[1] == ',')
                {
                    _Description = "Description";
                }
                else
                    _Description = line;
            }
            catch (Exception)
            {
                this._Description = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetTarget()
        {
            try
            {
                // The reply must be a plain integer in en-US format; "25.5" or text throws, and
                // the catch leaves Target null.
                _Target = this.SendLineGetInt32("TARGET");
            }
            catch (Exception)
            {
                this._Target = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetScale()
        {
            try
            {
                // Parsed with en-US rules, so "1.5" reads as one and a half whatever the machine's
                // own culture.
                _Scale = this.SendLineGetDouble("SCALE");
            }
            catch (Exception)
            {
                this._Scale = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetHP()
        {
            try
            {
                _HP = this.SendLineGetInt32("HP");
            }
            catch (Exception)
            {
                this._HP = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetHI()
        {
            try
            {
                _HI = this.SendLineGetInt32("HI");
            }
            catch (Exception)
            {
                this._HI = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetHD()
        {
            try
            {
                _HD = this.SendLineGetInt32("HD");
            }
            catch (Exception)
            {
                this._HD = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetBP()
        {
            try
            {
                _BP = this.SendLineGetInt32("BP");
            }
            catch (Exception)
            {
                this._BP = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetBI()
        {
            try
            {
                _BI = this.SendLineGetInt32("BI");
            }
            catch (Exception)
            {
                this._BI = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetBD()
        {
            try
            {
                _BD = this.SendLineGetInt32("BD");
            }
            catch (Exception)
            {
                this._BD = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetMaxLoss()
        {
            try
            {
                // The max-loss setting uses the device command "MAX" both when it is read here and
                // when it is written in SetMaxLoss.
                _MaxLoss = this.SendLineGetInt32("MAX");
            }
            catch (Exception)
            {
                this._MaxLoss = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetTube()
        {
            try
            {
                _Tube = this.SendLineGetInt32("TUBE");
            }
            catch (Exception)
            {
                this._Tube = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetHeatMax()
        {
            try
            {
                _HeatMax = this.SendLineGetInt32("HEATMAX");
            }
            catch (Exception)
            {
                this._HeatMax = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        private void GetResistive()
        {
            try
            {
                // Convert.ToByte accepts only 0 to 255. Any nonzero byte means true, and "300" or
                // text throws, leaving the value null.
                if (this.SendLineGetByte("RESISTIVE") == 0)
                    _Resistive = false;
                else
                    _Resistive = true;
            }
            catch (Exception)
            {
                this._Resistive = null;
                return;
            }
            finally
            {
                this.PortClean();
            }
        }
        #endregion

        #region Set on restore
        /// <summary>
        /// Every setter follows the same pattern: skip the setting if it is null, otherwise send it
        /// up to five times until the device replies with exactly "A". A serial exception such as a
        /// timeout is not caught here. It leaves RestoreSettings, and TryRestoreSettings turns a
        /// TimeoutException into false.
        /// </summary>
        private void SetType()
        {
            if (this._Type != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Formatting with en-US keeps a decimal point instead of a comma, so the
                    // device gets "12", or "12.5" for a fractional value, on any machine.
                    if (this.SendLineGetAck("TYPE " + ((float)this._Type).ToString(new CultureInfo("en-US"))))
                        break;

                    // Runs only after a reply other than the "A" ack. It drops leftover bytes
                    // before the next try. After the fifth unacknowledged try the loop ends and
                    // the method returns normally.
                    this.PortClean();
                }
                // Also runs after a successful ack, so the next setter starts with empty buffers.
                this.PortClean();
            }
        }
        private void SetDescription()
        {
            if (this._Description != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    // The stored text is sent after a single space with no escaping, so a
                    // description holds only what fits on one device command line.
                    if (this.SendLineGetAck("DESC " + this._Description.ToString()))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetTarget()
        {
            if (this._Target != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("TARGET " + ((int)this._Target).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetScale()
        {
            if (this._Scale != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("SCALE " + ((double)this._Scale).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetHP()
        {
            if (this._HP != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("HP " + ((int)this._HP).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetHI()
        {
            if (this._HI != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("HI " + ((int)this._HI).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetHD()
        {
            if (this._HD != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("HD " + ((int)this._HD).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetBP()
        {
            if (this._BP != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("BP " + ((int)this._BP).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetBI()
        {
            if (this._BI != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("BI " + ((int)this._BI).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetBD()
        {
            if (this._BD != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("BD " + ((int)this._BD).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetMaxLoss()
        {
            if (this._MaxLoss != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("MAX " + ((int)this._MaxLoss).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetTube()
        {
            if (this._Tube != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("TUBE " + ((int)this._Tube).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetHeatMax()
        {
            if (this._HeatMax != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (this.SendLineGetAck("HEATMAX " + ((int)this._HeatMax).ToString(new CultureInfo("en-US"))))
                        break;

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        private void SetResistive()
        {
            if (this._Resistive != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    // Written with the command "RES" and the digit 0 or 1, although GetResistive
                    // reads the value with "RESISTIVE".
                    if (_Resistive == false)
                    {
                        if (this.SendLineGetAck("RES 0"))
                            break;
                    }
                    else
                    {
                        if (this.SendLineGetAck("RES 1"))
                            break;
                    }

                    this.PortClean();
                }
                this.PortClean();
            }
        }
        #endregion

        /// <summary>
        /// Clears all fields first, then reads type, description and the numeric settings one
        /// command at a time. Each getter catches its own failure and cleans the port, so a dead
        /// device produces all-null fields rather than an exception; Backup.BackupDevice then saves
        /// whatever was read.
        /// </summary>
        public override void BackupSettings()
        {
            NullFields();

            // Get device type
            this.GetDeviceType();

            // Get settings
            this.GetDescription();
            this.GetTarget();
            this.GetScale();
            this.GetHP();
            this.GetHI();
            this.GetHD();
            this.GetBP();
            this.GetBI();
            this.GetBD();
            this.GetMaxLoss();
            this.GetTube();
            this.GetHeatMax();
            this.GetResistive();
        }

        /// <summary>
        /// Sends the settings in the same order they were read, with type first. Null fields are
        /// skipped, and the first exception from the port stops the remaining setters.
        /// </summary>
        public override void RestoreSettings()
        {
            this.SetType();
            this.SetDescription();
            this.SetTarget();
            this.SetScale();
            this.SetHP();
            this.SetHI();
            this.SetHD();
            this.SetBP();
            this.SetBI();
            this.SetBD();
            this.SetMaxLoss();
            this.SetTube();
            this.SetHeatMax();
            this.SetResistive();
        }
    }
}
