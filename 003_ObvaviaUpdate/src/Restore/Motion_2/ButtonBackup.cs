/*
 * Captures and replays one button's remapping over the serial port as a serializable Backup.
 * BackupSettings clears every value, then reads the short-press mapping, the long-press mapping
 * and the long-press time in that order. RestoreSettings writes them back in the same order. A
 * null field marks a value that could not be read, and the matching setter skips it, so a failed
 * read leaves that device setting untouched on restore. Each exchange is followed by PortClean so
 * the next command starts from a cleaned port.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore.Motion_2
{
    public class ButtonBackup : Backup
    {
        /// <summary>
        /// Button index used in every command; the two-argument constructor keeps it within 0 to 6.
        /// </summary>
        [XmlElement("Button")]
        private byte _Button;
        /// <summary>
        /// Null until read; false, with an empty function, when the device reports no short-press
        /// remap.
        /// </summary>
        [XmlElement("ShortRemap")]
        private bool? _ShortRemap;
        [XmlElement("LongRemap")]
        private bool? _LongRemap;
        [XmlElement("ShortFunction")]
        private string _ShortFunction;
        [XmlElement("LongFunction")]
        private string _LongFunction;
        /// <summary>
        /// Press time read from the device; null when the query failed, which makes restore skip
        /// it.
        /// </summary>
        [XmlElement("LongPressTime")]
        private uint? _LongPressTime;

        /// <summary>
        /// Leaves no port and every value null, so a restore before any backup sends nothing.
        /// </summary>
        public ButtonBackup() : base()
        {
            _BackupType = "-";
            _Port = null;
            NullFields();
        }

        public ButtonBackup(SerialPort port)
            : this()
        {
            _Port = port;
        }

        /// <summary>
        /// Indices of 7 or more are clamped to 6, so 9 becomes 6 and commands name a button from 0
        /// to 6; ControlBackup creates one instance for each index from 0 to 6.
        /// </summary>
        public ButtonBackup(SerialPort port, byte button)
            : this(port)
        {
            if (button >= 7)
                button = 6;
            _Button = button;
        }

        public byte Button
        {
            get { return _Button; }
            set { _Button = value; }
        }

        public bool? ShortRemap
        {
            get { return _ShortRemap; }
            set { _ShortRemap = value; }
        }

        public bool? LongRemap
        {
            get { return _LongRemap; }
            set { _LongRemap = value; }
        }

        public string ShortFunction
        {
            get { return _ShortFunction; }
            set { _ShortFunction = value; }
        }

        public string LongFunction
        {
            get { return _LongFunction; }
            set { _LongFunction = value; }
        }

        public uint? LongPressTime
        {
            get { return _LongPressTime; }
            set { _LongPressTime = value; }
        }

        /// <summary>
        /// Clears first so values from an earlier backup cannot survive into this one.
        /// </summary>
        public override void BackupSettings()
        {
            NullFields();
            GetShort();
            GetLong();
            GetLongPressTime();
        }

        public override void RestoreSettings()
        {
            SetShort();
            SetLong();
            SetLongPressTime();
        }

        private void NullFields()
        {
            _ShortRemap = null;
            _LongRemap = null;
            _ShortFunction = null;
            _LongFunction = null;
            _LongPressTime = null;
        }

        /// <summary>
        /// Sends SREMAP with the index formatted in en-US. A reply of exactly "0" stores false with
        /// an empty function. Any other reply text T stores true and keeps T verbatim as the
        /// function. Any exception from the send or the read sets both fields to null.
        /// </summary>
        private void GetShort()
        {
            try
            {
                string temp;
                temp = SendLineGetLine("SREMAP " + _Button.ToString(new CultureInfo("en-US")));
                if (temp.Equals("0"))
                {
                    _ShortRemap = false;
                    _ShortFunction = "";
                }
                else
                {
                    _ShortRemap = true;
                    _ShortFunction = temp;
                }
            }
            catch (Exception)
            {
                _ShortRemap = null;
                _ShortFunction = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Same scheme as GetShort, applied to the long-press mapping through LREMAP.
        /// </summary>
        private void GetLong()
        {
            try
            {
                string temp;
                temp = SendLineGetLine("LREMAP " + _Button.ToString(new CultureInfo("en-US")));
                if (temp.Equals("0"))
                {
                    _LongRemap = false;
                    _LongFunction = "";
                }
                else
                {
                    _LongRemap = true;
                    _LongFunction = temp;
                }
            }
            catch (Exception)
            {
                _LongRemap = null;
                _LongFunction = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Appends " ?" to turn PTIME into a query; any exception while sending or parsing stores
        /// null.
        /// </summary>
        private void GetLongPressTime()
        {
            try
            {
                _LongPressTime = SendLineGetUInt32("PTIME " + _Button.ToString(new CultureInfo("en-US")) + " ?");
            }
            catch (Exception)
            {
                _LongPressTime = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Does nothing when the short remap was never read. Otherwise it sends the index, the
        /// packed flag and the function. A button with no remap gets an empty function after the
        /// flag. The command is tried up to five times until acknowledged. PortClean runs after
        /// each refused attempt and once more at the end. After five refusals the method returns
        /// without raising anything.
        /// </summary>
        private void SetShort()
        {
            if (_ShortRemap != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("SREMAP " + _Button.ToString(new CultureInfo("en-US")) + " " + PackBool(_ShortRemap.Value) + " " + _ShortFunction))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Long-press counterpart of SetShort, sending LREMAP with the same retry loop.
        /// </summary>
        private void SetLong()
        {
            if (_LongRemap != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("LREMAP " + _Button.ToString(new CultureInfo("en-US")) + " " + PackBool(_LongRemap.Value) + " " + _LongFunction))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Sends "PTIME &lt;index&gt; &lt;time&gt;" with both numbers in en-US digits, retried like
        /// SetShort.
        /// </summary>
        private void SetLongPressTime()
        {
            if (_LongPressTime != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("PTIME " + _Button.ToString(new CultureInfo("en-US")) + " " + _LongPressTime.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }
    }
}
