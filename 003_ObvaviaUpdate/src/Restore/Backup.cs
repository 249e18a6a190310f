using Obvavia.Update.Enums;
using Obvavia.Update.Restore.Motion_2;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore
{
    // classes to inherit from this one
    [XmlInclude(typeof(MotionBackup))]
    [XmlInclude(typeof(MotionV2Backup))]
    [XmlInclude(typeof(HeaterBackup))]
    [XmlInclude(typeof(PerfusionBackup))]
    [XmlInclude(typeof(AxesBackup))]
    [XmlInclude(typeof(ButtonBackup))]
    [XmlInclude(typeof(ControlBackup))]
    [XmlInclude(typeof(GeneralBackup))]
    [XmlInclude(typeof(HomeBackup))]
    [XmlInclude(typeof(MoveBackup))]
    [XmlInclude(typeof(TTLBackup))]
    public abstract class Backup
    {
        // PROPERTIES ###############################################

        // fields
        [XmlIgnore]
        protected SerialPort _Port;
        /// <summary>
        /// Not written to the file; a backup loaded from disk has no port.
        /// </summary>
        [XmlIgnore]
        protected string _Path;
        [XmlElement("BackupType")]
        protected string _BackupType;
        [XmlElement("Date")]
        protected DateTime _Date;

        // properties
        /// <summary>
        /// Date when the file was created
        /// </summary>
        public DateTime Date { get { return _Date; } set { _Date = value; } }

        /// <summary>
        /// Full File path
        /// </summary>
        public string FilePath { get { return _Path; } set { _Path = value; } }

        /// <summary>
        /// Get Backup settings from the device
        /// </summary>
        public abstract void BackupSettings();

        /// <summary>
        /// Write the backup settings to the device
        /// </summary>
        public abstract void RestoreSettings();
        
        /// <summary>
        /// Try to restore settings and return success or failure.
        /// </summary>
        /// <returns></returns>
        public bool TryRestoreSettings()
        {
            // Only a TimeoutException is turned into false. Any other exception thrown by
            // RestoreSettings reaches the caller. A timeout partway through leaves the settings
            // already written still in place on the device.
            try
            {
                this.RestoreSettings();
                return true;
            }
            catch(TimeoutException e)
            {
                Trace.WriteLine("Restore exception: " + e);
                return false;
            }
        }

        // CONSTRUCTORS #############################################
        public Backup()
        {
            // Set defaults for fields
            _Date = DateTime.Now;
        }

        /// <summary>
        /// Save the current backup to the provided path.
        /// </summary>
        /// <param name="full"></param>
        public void Save(string full = null)
        {
            // set default value
            if (full == null)
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString();
                folder += "\\Obvavia\\Updater\\Saves\\";
                // The default name is "<port> - <type>.sscf", for example "COM3 - H.sscf", which
                // Load reads back as kind "H". Building it needs _Port, so a backup that has no
                // port must be given a path.
                string filename = _Port.PortName + " - " + _BackupType + ".sscf";
                full = System.IO.Path.Combine(folder, filename);
            }

            // set file path
            _Path = full;

            // check that directories exist
            FileInfo file = new System.IO.FileInfo(full);
            // Creates every missing folder in the chain and does nothing if they already exist.
            file.Directory.Create();

            // set writer
            TextWriter writer = new StreamWriter(new FileStream(full, FileMode.Create, FileAccess.Write));

            // try saving
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // The file was opened with FileMode.Create, so an earlier save for the same port and
            // type is overwritten. The runtime type is serialized, so the XML root belongs to the
            // derived class.
            serializer.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// Load a backup from file, no device port needed by default
        /// </summary>
        /// <param name="filepath">Full path</param>
        public static Backup Load(string filepath)
        {
            // Get the device type from the file name.
            string filename = System.IO.Path.GetFileNameWithoutExtension(filepath);
            // "COM3 - H" splits into "COM3 " and " H". A name with any other '-' gives more than
            // two parts, and then no type is chosen.
            string[] split = filename.Split('-');
            Type dev_type = null;

            // If no kind matches, dev_type stays null and the XmlSerializer constructor throws
            // ArgumentNullException. Only names ending in M, M2, H or P can load.
            if (split.Count() == 2)
            {
                string kind = split[1].Trim();
                // The comparison is exact and case-sensitive, made after trimming.
                if (kind.Equals("M"))   // Motion Control device
                    dev_type = typeof(MotionBackup);
                else if(kind.Equals("M2"))      // Motion 2 Control device
                    dev_type = typeof(MotionV2Backup);
                else if (kind.Equals("H"))   // Heater Control device
                    dev_type = typeof(HeaterBackup);
                else if (kind.Equals("P"))   // Perfusion Control device
                    dev_type = typeof(PerfusionBackup);
            }
            
            // Create a new XML serializer with type
            XmlSerializer serializer = new XmlSerializer(dev_type);
            TextReader reader = new StreamReader(filepath);

            // Deserialize
            object obj = serializer.Deserialize(reader);
            reader.Close();

            // XmlSerializer builds the object through the parameterless constructor, so the result
            // has no port.
            return ((Backup)obj);
        }

        /// <summary>
        /// Backup a given device and save it to file.
        /// </summary>
        /// <param name="port"></param>
        /// <param name="type"></param>
        public static Backup BackupDevice(SerialPort port, DeviceType type)
        {
            try
            {
                // create device backup for selected type
                Backup backup = null;
                // Device types not listed here leave backup null. The method then returns null
                // without reading or saving anything.
                switch (type)
                {
                    case DeviceType.Motion:
                        backup = new MotionBackup(port);
                        break;
                    case DeviceType.Heater:
                        backup = new HeaterBackup(port);
                        break;
                    case DeviceType.Perfusion:
                        backup = new PerfusionBackup(port);
                        break;
                    case DeviceType.Motion2:
                        backup = new MotionV2Backup(port);
                        break;
                }

                // if not null create backup and save it
                if (backup != null)
                {
                    // Reading must come before saving so the file holds device values rather than
                    // the nulls set by the constructor. A failed save still propagates.
                    backup.BackupSettings();
                    backup.Save();
                }

                return backup;
            }
            catch (Exception)
            {
                throw;
            }
        }

        // PROTECTED METHODS ########################################
        protected string PackBool(bool value)
        {
            // Booleans are sent to the device as "1" or "0".
            if (value)
                return "1";

            return "0";
        }

        /// <summary>
        /// Clean serial port buffers
        /// </summary>
        protected void PortClean()
        {
            // Errors are swallowed so that cleanup, for example on a closed port, never replaces
            // the result of the command that came before it.
            try
            {
                _Port.DiscardInBuffer();
                _Port.DiscardOutBuffer();
            }
            catch { }
        }

        /// <summary>
        /// Send command and check ack is returned. Return true if the proper ack was received.
        /// </summary>
        /// <param name="line">Command</param>
        /// <returns></returns>
        protected bool SendLineGetAck(string line)
        {
            // Only an exact "A" line counts as an ack, and ReadLine has already removed the line
            // terminator. Timeouts and port errors propagate instead of giving false.
            if (SendLineGetLine(line).Equals("A"))
                return true;

            return false;
        }

        /// <summary>
        /// Send command and return line the line.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected string SendLineGetLine(string line)
        {
            // return data
            try
            {
                _Port.WriteLine(line);
                // Blocks until a whole line arrives. If the port read timeout expires, it throws
                // TimeoutException.
                return _Port.ReadLine();
            }
            catch(Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Send command and return line if it is not matched on the provided NOT.
        /// </summary>
        /// <param name="line"></param>
        /// <param name="not"></param>
        /// <returns></returns>
        protected string SendLineGetLineNot(string line, string[] not)
        {
            // return data
            try
            {
                _Port.WriteLine(line);
                string response = _Port.ReadLine();

                // Returns null when the reply equals any entry. With an empty array the reply is
                // always returned.
                foreach (string item in not)
                {
                    if (response.Equals(item))
                        return null;
                }

                return response;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Send command and return bool
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected bool SendLineGetBool(string line)
        {
            // Any nonzero value is true. A reply that is not a whole number from 0 to 255 throws.
            if (SendLineGetByte(line) == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Send command and return byte
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected byte SendLineGetByte(string line)
        {
            // Convert.ToByte throws FormatException on text that is not a number and
            // OverflowException outside 0 to 255.
            return Convert.ToByte(SendLineGetLine(line), new CultureInfo("en-US"));
        }

        /// <summary>
        /// Send command and return unsigned 16 bit integer
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected ushort SendLineGetUInt16(string line)
        {
            return Convert.ToUInt16(SendLineGetLine(line), new CultureInfo("en-US"));
        }

        /// <summary>
        /// Send comand and eturn unsigned 32 bit integer
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected uint SendLineGetUInt32(string line)
        {
            return Convert.ToUInt32(SendLineGetLine(line), new CultureInfo("en-US"));
        }

        /// <summary>
        /// Send command and return signed 32 bit integer
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected int SendLineGetInt32(string line)
        {
            return Convert.ToInt32(SendLineGetLine(line), new CultureInfo("en-US"));
        }

        /// <summary>
        /// Send command and return double value
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        protected double SendLineGetDouble(string line)
        {
            // The fixed en-US culture keeps parsing independent of the machine's regional
            // settings, so "12.5" reads as twelve and a half even where a comma is the decimal
            // separator.
            return Convert.ToDouble(SendLineGetLine(line), new CultureInfo("en-US"));
        }
    }
}
