/*
 * Backs up and restores the device identity: type, description, subtype and an ID, each nullable,
 * where null means the value was not read. BackupSettings clears the fields and queries TYPE,
 * DESC, STYPE and "ID A" in turn. RestoreSettings writes the values back in the same order,
 * retrying each up to five times and skipping nulls. Type and subtype replies outside the range
 * from 3 up to but not including 4 are replaced by fixed defaults. A description beginning "E," is
 * replaced by a fixed name.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore.Motion_2
{
    public class GeneralBackup : Backup
    {
        [XmlElement("Type")]
        private float? _Type;
        [XmlElement("Description")]
        private string _Description;
        [XmlElement("SubType")]
        private float? _SubType;
        [XmlElement("ID")]
        private ushort? _ID;

        public GeneralBackup()
            : base()
        {
            _BackupType = "-";
            _Port = null;
            NullFields();
        }

        public GeneralBackup(SerialPort port)
            : base()
        {
            _BackupType = "-";
            _Port = port;
            NullFields();
        }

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

        public float? SubType
        {
            get { return _SubType; }
            set { _SubType = value; }
        }

        public ushort? ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public override void BackupSettings()
        {
            NullFields();
            GetDeviceType();
            GetDescription();
            GetDeviceSubType();
            GetID();
        }

        public override void RestoreSettings()
        {
            SetType();
            SetDescription();
            SetSubType();
            SetID();
        }

        /// <summary>
        /// Public, so callers can also clear every value; a restore afterwards sends nothing.
        /// </summary>
        public void NullFields()
        {
            _Type = null;
            _Description = null;
            _SubType = null;
            _ID = null;
        }

        /// <summary>
        /// Replies from 3 up to but not including 4 are kept and narrowed to float, so 3.1 is kept.
        /// Any other reply, such as 2.0 or 4.0, is stored as 3.05. A failed read stores null
        /// instead.
        /// </summary>
        private void GetDeviceType()
        {
            try
            {
                double temp;
                temp = SendLineGetDouble("TYPE");
                if (temp >= 3 && temp < 4)
                    _Type = (float)temp;
                else
                    _Type = 3.05f;
            }
            catch (Exception)
            {
                _Type = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// A reply starting with "E," is replaced by "Motion Card", and other replies are stored as
        /// they are. An empty reply, or the single character "E", throws on the character check and
        /// stores null.
        /// </summary>
        private void GetDescription()
        {
            try
            {
                string temp;
                temp = SendLineGetLine("DESC");
                if (temp[0] == 'E' && temp[1] == ',')
                    _Description = "Motion Card";
                else
                    _Description = temp;
            }
            catch (Exception)
            {
                _Description = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Same range rule as GetDeviceType, but with 3.02 as the default for the subtype.
        /// </summary>
        private void GetDeviceSubType()
        {
            try
            {
                double temp;
                temp = SendLineGetDouble("STYPE");
                if (temp >= 3 && temp < 4)
                    _SubType = (float)temp;
                else
                    _SubType = 3.02f;
            }
            catch (Exception)
            {
                _SubType = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Reads with "ID A" as an unsigned 16-bit value; any exception stores null.
        /// </summary>
        private void GetID()
        {
            try
            {
                _ID = SendLineGetUInt16("ID A");
            }
            catch (Exception)
            {
                _ID = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Writes the float in en-US form, so 3.05 is sent as "TYPE 3.05", retrying until
        /// acknowledged up to five times.
        /// </summary>
        private void SetType()
        {
            if (_Type != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("TYPE " + ((float)_Type).ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// The description text follows "DESC ", with the same five-try loop and a final PortClean.
        /// </summary>
        private void SetDescription()
        {
            if (_Description != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("DESC " + _Description.ToString()))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Writes the subtype with STYPE, formatted and retried like SetType.
        /// </summary>
        private void SetSubType()
        {
            if (_SubType != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("STYPE " + ((float)_SubType).ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Writes back with "ID " followed by the value, not with the "ID A" form used for reading.
        /// </summary>
        private void SetID()
        {
            if (_ID != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ID " + _ID.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }
    }
}
