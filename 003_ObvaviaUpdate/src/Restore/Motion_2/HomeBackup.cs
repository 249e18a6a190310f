/*
 * Saves and restores four home-related settings of a device reached over a serial port: a home-in
 * position, a home-out position, an offset and a dynamic-home flag. BackupSettings sends one query
 * per setting through the inherited line helpers and parses each reply into a field.
 * RestoreSettings writes the fields back as commands in the same order. Any query that throws
 * leaves its field null, and every Set method skips a null field, so a failed read is never
 * written back.
 */
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore.Motion_2
{
    public class HomeBackup : Backup
    {
        [XmlElement("HomeIn")]
        private Position _HomeIn;
        [XmlElement("HomeOut")]
        private Position _HomeOut;
        [XmlElement("Offset")]
        private Position _Offset;
        [XmlElement("DynHome")]
        private bool? _DynHome;

        /// <summary>
        /// Starts with no port and all four values null, so RestoreSettings sends nothing until
        /// BackupSettings or the property setters fill them in.
        /// </summary>
        public HomeBackup()
            : base()
        {
            _BackupType = "-";
            _Port = null;
            NullFields();
        }

        public HomeBackup(SerialPort port)
            : base()
        {
            _BackupType = "-";
            _Port = port;
            NullFields();
        }

        public Position HomeIn
        {
            get { return _HomeIn; }
            set { _HomeIn = value; }
        }

        public Position HomeOut
        {
            get { return _HomeOut; }
            set { _HomeOut = value; }
        }

        public Position Offset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }

        public bool? DynHome
        {
            get { return _DynHome; }
            set { _DynHome = value; }
        }

        /// <summary>
        /// Each Get method catches its own exceptions, so one failed query does not stop the later
        /// ones.
        /// </summary>
        public override void BackupSettings()
        {
            GetHomeIn();
            GetHomeOut();
            GetOffset();
            GetDynHome();
        }
        
        public override void RestoreSettings()
        {
            SetHomeIn();
            SetHomeOut();
            SetOffset();
            SetDynHome();
        }

        private void NullFields()
        {
            _HomeIn = null;
            _HomeOut = null;
            _Offset = null;
            _DynHome = null;
        }

        /// <summary>
        /// Any exception, whether from the exchange or from parsing the XYZ reply, resets _HomeIn
        /// to null. The finally block calls PortClean on success and on failure, so the next query
        /// starts after the cleanup.
        /// </summary>
        private void GetHomeIn()
        {
            try
            {
                string temp;
                temp = SendLineGetLine("INSET ?");
                _HomeIn = Position.PopulateXYZ(temp);
            }
            catch (Exception)
            {
                _HomeIn = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetHomeOut()
        {
            try
            {
                string temp;
                temp = SendLineGetLine("OUTSET ?");
                _HomeOut = Position.PopulateXYZ(temp);
            }
            catch (Exception)
            {
                _HomeOut = null;
            }
            finally
            {
                PortClean();
            }
        }

        private void GetOffset()
        {
            try
            {
                string temp;
                temp = SendLineGetLine("OFFSET");
                _Offset = Position.PopulateXYZ(temp);
            }
            catch (Exception)
            {
                _Offset = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Reads the flag with a bare "INSET" and no "?". SetDynHome writes it back as "INSET 2"
        /// for true or "INSET 0" for false.
        /// </summary>
        private void GetDynHome()
        {
            try
            {
                _DynHome = SendLineGetBool("INSET");
            }
            catch (Exception)
            {
                _DynHome = null;
            }
            finally
            {
                PortClean();
            }
        }

        /// <summary>
        /// Tries the command up to five times, leaving the loop at the first acknowledgement and
        /// calling PortClean after each unacknowledged try. For example, a refusal followed by an
        /// acknowledgement gives two sends and two PortClean calls: one inside the loop and one
        /// after it. After five refusals the method gives up without raising an error.
        /// </summary>
        private void SetHomeIn()
        {
            if (_HomeIn != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("INSET " + _HomeIn.PrintXYZ()))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetHomeOut()
        {
            if (_HomeOut != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OUTSET " + _HomeOut.PrintXYZ()))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        private void SetOffset()
        {
            if (_Offset != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("OFFSET " + _Offset.PrintXYZ()))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }

        /// <summary>
        /// Runs after SetHomeIn in RestoreSettings, and both send an "INSET" command.
        /// </summary>
        private void SetDynHome()
        {
            if (_DynHome != null)
            {
                for (int i = 0; i < 5; i++)
                {
                    if (SendLineGetAck("INSET " + (_DynHome.Value ? "2" : "0")))
                        break;
                    PortClean();
                }
                PortClean();
            }
        }
    }
}
