/*
 * Gathers the controller-wide settings into one serializable Backup: three JD flags, a PPLMAP
 * byte, three encoder scales, seven ButtonBackup children and three TTLBackup children. The
 * children share this object's port. BackupSettings rebuilds the children and clears every value,
 * reads the flags, and lets each child back itself up. It then reads PPLMAP and the scales.
 * RestoreSettings writes in the same order. Null marks a value that was not read and is skipped on
 * restore, and PortClean follows every exchange.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore.Motion_2
{
    public class ControlBackup : Backup
    {
        [XmlElement("JDX")]
        private bool? _JDX;
        [XmlElement("JDY")]
        private bool? _JDY;
        [XmlElement("JDZ")]
        private bool? _JDZ;
        [XmlElement("PPLMap")]
        private byte? _PPLMap;
        /// <summary>
        /// Seven entries, one for each button index from 0 to 6, recreated by NullFields.
        /// </summary>
        [XmlElement("Buttons")]
        private ButtonBackup[] _Buttons;
        /// <summary>
        /// Three entries recreated by NullFields, each bound to the port current at that moment.
        /// </summary>
        [XmlElement("TTL")]
        private TTLBackup[] _TTL;
        [XmlElement("EncXScale")]
        private double? _EncXScale;
        [XmlElement("EncYScale")]
        private double? _EncYScale;
        [XmlElement("EncZScale")]
        private double? _EncZScale;

        public ControlBackup()
            : base()
        {
            _BackupType = "-";
            _Port = null;
            NullFields();
        }

        /// <summary>
        /// _Port is assigned before NullFields because NullFields hands _Port to every child it
        /// creates. With the parameterless constructor the children get a null port.
        /// </summary>
        public ControlBackup(SerialPort port)
            : base()
        {
            _BackupType = "-";
            _Port = port;
            NullFields();
        }

        public bool? JDX
        {
            get { return _JDX; }
            set { _JDX = value; }
        }

        public bool? JDY
        {
            get { return _JDY; }
            set { _JDY = value; }
        }

        public bool? JDZ
        {
            get { return _JDZ; }
            set { _JDZ = value; }
        }

        public byte? PPLMap
        {
            get { return _PPLMap; }
            set { _PPLMap = value; }
        }

        public ButtonBackup[] Buttons
        {
            get { return _Buttons; }
            set { _Buttons = value; }
        }

        public TTLBackup[] TTL
        {
            get { return _TTL; }
            set { _TTL = value; }
        }

        public double? EncXScale
        {
            get { return _EncXScale; }
            set { _EncXScale = value; }
        }

        public double? EncYScale
        {
            get { return _EncYScale; }
            set { _EncYScale = value; }
        }

        public double? EncZScale
        {
            get { return _EncZScale; }
            set { _EncZScale = value; }
        }

        public override void BackupSettings()
        {
            NullFields();
            GetJDX();
            GetJDY();
            GetJDZ();
            // NullFields above has just replaced every child, so buttons or TTL entries assigned
            // through the properties are discarded here and read fresh from the device.
            foreach (ButtonBackup button in _Buttons)
                button.BackupSettings();
            foreach (TTLBackup ttl in _TTL)
                ttl.BackupSettings();
            GetPPLMap();
            GetEncXScale();
            GetEncYScale();
            GetEncZScale();
        }

        /// <summary>
        /// Restores whatever the two arrays currently hold, including children set through the
        /// properties; each child skips its own null values.
        /// </summary>
        public override void RestoreSettings()
        {
            SetJDX();
            SetJDY();
            SetJDZ();
            foreach (ButtonBackup button in _Buttons)
                button.RestoreSettings();
            foreach (TTLBackup ttl in _TTL)
                ttl.RestoreSettings();
            SetPPLMap();
            SetEncXScale();
            SetEncYScale();
            SetEncZScale();
        }

        /// <summary>
        /// Besides clearing the scalar values, this allocates new arrays and new children using the
        /// current _Port, so it must run after _Port is set. The loop bounds come from the array
        /// lengths, giving button indices 0 to 6 and three TTL entries.
        /// </summary>
        private void NullFields()
        {
            _JDX = null;
            _JDY = null;
            _JDZ = null;
            _Buttons = new ButtonBackup[7];
            for (byte i = 0; i < _Buttons.Count(); i++)
                _Buttons[i] = new ButtonBackup(_Port, i);
            _TTL = new TTLBackup[3];
            for (byte i = 0; i < _TTL.Count(); i++)
                _TTL[i] = new TTLBackup(_Port);
            _PPLMap = null;
            _EncXScale = null;
            _EncYScale = null;
            _EncZScale = null;
        }

        /// <summary>
        /// SendLineGetBool parses the reply to "JDX ?". Any exception stores null, so SetJDX later
        /// leaves that device setting unchanged.
        /// </summary>
        private void GetJDX()
        {
            try
            {
                _JDX = SendLineGetBool("JDX ?");
            }
            catch (Exception)
            {
                _JDX = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Y counterpart of GetJDX, with the same null-on-failure rule.
        /// </summary>
        private void GetJDY()
        {
            try
            {
                _JDY = SendLineGetBool("JDY ?");
            }
            catch (Exception)
            {
                _JDY = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Z counterpart of GetJDX, with the same null-on-failure rule.
        /// </summary>
        private void GetJDZ()
        {
            try
            {
                _JDZ = SendLineGetBool("JDZ ?");
            }
            catch (Exception)
            {
                _JDZ = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Unlike the JD queries, the PPLMAP query carries no " ?" suffix; a failed read stores
        /// null.
        /// </summary>
        private void GetPPLMap()
        {
            try
            {
                _PPLMap = SendLineGetByte("PPLMAP");
            }
            catch (Exception)
            {
                _PPLMap = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Reads the X encoder scale with "ENCS X"; any exception stores null.
        /// </summary>
        private void GetEncXScale()
        {
            try
            {
                _EncXScale = SendLineGetDouble("ENCS X");
            }
            catch (Exception)
            {
                _EncXScale = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Reads the Y scale the same way as the X scale.
        /// </summary>
        private void GetEncYScale()
        {
            try
            {
                _EncYScale = SendLineGetDouble("ENCS Y");
            }
            catch (Exception)
            {
                _EncYScale = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Reads the Z scale the same way as the X scale.
        /// </summary>
        private void GetEncZScale()
        {
            try
            {
                _EncZScale = SendLineGetDouble("ENCS Z");
            }
            catch (Exception)
            {
                _EncZScale = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Sends "JDX " plus the packed flag up to five times until acknowledged. PortClean runs
        /// after each refusal and once after the loop. Five refusals end without an error.
        /// </summary>
        private void SetJDX()
        {
            if (_JDX != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("JDX " + PackBool(_JDX.Value)))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Y counterpart of SetJDX.
        /// </summary>
        private void SetJDY()
        {
            if (_JDY != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("JDY " + PackBool(_JDY.Value)))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Z counterpart of SetJDX.
        /// </summary>
        private void SetJDZ()
        {
            if (_JDZ != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("JDZ " + PackBool(_JDZ.Value)))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// The byte is written in en-US digits, so a value of 12 is sent as "PPLMAP 12", using the
        /// same five-try loop.
        /// </summary>
        private void SetPPLMap()
        {
            if (_PPLMap != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("PPLMAP " + _PPLMap.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// en-US formatting keeps '.' as the decimal separator whatever the machine culture, so
        /// 1.25 is sent as "ENCS X 1.25" and not "ENCS X 1,25".
        /// </summary>
        private void SetEncXScale()
        {
            if (_EncXScale != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ENCS X " + ((double)_EncXScale.Value).ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Y counterpart of SetEncXScale.
        /// </summary>
        private void SetEncYScale()
        {
            if (_EncYScale != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ENCS Y " + ((double)_EncYScale.Value).ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Z counterpart of SetEncXScale.
        /// </summary>
        private void SetEncZScale()
        {
            if (_EncZScale != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("ENCS Z " + ((double)_EncZScale.Value).ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }
    }
}
