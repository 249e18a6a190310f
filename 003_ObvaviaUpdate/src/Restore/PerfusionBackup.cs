/*
 * Reads and writes a device's settings over a serial port. The settings are a type number, a
 * description text, six single values (low, pipe, pump, drug, valve and banks) and eight speeds
 * indexed 0 to 7. BackupSettings clears every field, then runs one getter per setting. Each getter
 * sends a query, stores the parsed reply or null on any exception, and calls PortClean.
 * RestoreSettings runs the matching setters in the same order. Each setter skips a null field;
 * otherwise it sends the command with the value and tries up to five times until the device
 * acknowledges.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Obvavia.Update.Restore
{
    /// <summary>
    /// XmlRoot names the root element when this type is serialized with XmlSerializer.
    /// </summary>
    [XmlRoot("PerfusionBackup")]
    public class PerfusionBackup : Backup
    {
        #region Private Fields
        /// <summary>
        /// Although Type is a float, GetDeviceType only ever stores 24, 25 or null in it.
        /// </summary>
        [XmlElement("Type")]
        private float? _Type;

        /// <summary>
        /// This is null if the read failed, or the fixed text "Description" if the reply started
        /// with E and a comma.
        /// </summary>
        [XmlElement("Description")]
        private string _Description;

        [XmlElement("Low")]
        private ushort? _Low;

        /// <summary>
        /// Each field's type matches the reader its getter uses: byte for Pipe, signed int for
        /// Drug, and ushort for the other numbers.
        /// </summary>
        [XmlElement("Pipe")]
        private byte? _Pipe;

        [XmlElement("Pump")]
        private ushort? _Pump;

        [XmlElement("Drug")]
        private int? _Drug;

        [XmlElement("Valve")]
        private ushort? _Valve;

        [XmlElement("Banks")]
        private ushort? _Banks;

        /// <summary>
        /// Speed0 to Speed7 map one to one onto the query SPEED n, with n from 0 to 7.
        /// </summary>
        [XmlElement("Speed0")]
        private ushort? _Speed0;

        [XmlElement("Speed1")]
        private ushort? _Speed1;

        [XmlElement("Speed2")]
        private ushort? _Speed2;

        [XmlElement("Speed3")]
        private ushort? _Speed3;

        [XmlElement("Speed4")]
        private ushort? _Speed4;

        [XmlElement("Speed5")]
        private ushort? _Speed5;

        [XmlElement("Speed6")]
        private ushort? _Speed6;

        [XmlElement("Speed7")]
        private ushort? _Speed7;
        #endregion

        #region Constructors
        /// <summary>
        /// This is the constructor XmlSerializer uses. No port is set, and every value starts null.
        /// </summary>
        public PerfusionBackup()
        {
            this._BackupType = "P";
            this._Port = null;
            this.NullFields();
        }

        /// <summary>
        /// This does not chain to the parameterless constructor; it repeats the same steps with the
        /// given port.
        /// </summary>
        public PerfusionBackup(SerialPort port)
        {
            this._BackupType = "P";
            this._Port = port;
            this.NullFields();
        }
        #endregion

        #region Public Properties
        public float? Type
        {
            get
            {
                return this._Type;
            }

            set
            {
                this._Type = value;
            }
        }

        public string Description
        {
            get
            {
                return this._Description;
            }

            set
            {
                this._Description = value;
            }
        }

        public ushort? Low
        {
            get
            {
                return this._Low;
            }

            set
            {
                this._Low = value;
            }
        }

        public byte? Pipe
        {
            get
            {
                return this._Pipe;
            }

            set
            {
                this._Pipe = value;
            }
        }

        public ushort? Pump
        {
            get
            {
                return this._Pump;
            }

            set
            {
                this._Pump = value;
            }
        }

        public int? Drug
        {
            get
            {
                return this._Drug;
            }

            set
            {
                this._Drug = value;
            }
        }

        public ushort? Valve
        {
            get
            {
                return this._Valve;
            }

            set
            {
                this._Valve = value;
            }
        }

        public ushort? Banks
        {
            get
            {
                return this._Banks;
            }

            set
            {
                this._Banks = value;
            }
        }

        public ushort? Speed0
        {
            get
            {
                return this._Speed0;
            }

            set
            {
                this._Speed0 = value;
            }
        }

        public ushort? Speed1
        {
            get
            {
                return this._Speed1;
            }

            set
            {
                this._Speed1 = value;
            }
        }

        public ushort? Speed2
        {
            get
            {
                return this._Speed2;
            }

            set
            {
                this._Speed2 = value;
            }
        }

        public ushort? Speed3
        {
            get
            {
                return this._Speed3;
            }

            set
            {
                this._Speed3 = value;
            }
        }

        public ushort? Speed4
        {
            get
            {
                return this._Speed4;
            }

            set
            {
                this._Speed4 = value;
            }
        }

        public ushort? Speed5
        {
            get
            {
                return this._Speed5;
            }

            set
            {
                this._Speed5 = value;
            }
        }

        public ushort? Speed6
        {
            get
            {
                return this._Speed6;
            }

            set
            {
                this._Speed6 = value;
            }
        }

        public ushort? Speed7
        {
            get
            {
                return this._Speed7;
            }

            set
            {
                this._Speed7 = value;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Both constructors call this, and so does the start of BackupSettings, so every field is
        /// null before any read.
        /// </summary>
        private void NullFields()
        {
            this._Type = null;
            this._Description = null;
            this._Low = null;
            this._Pipe = null;
            this._Pump = null;
            this._Drug = null;
            this._Valve = null;
            this._Banks = null;
            this._Speed0 = null;
            this._Speed1 = null;
            this._Speed2 = null;
            this._Speed3 = null;
            this._Speed4 = null;
            this._Speed5 = null;
            this._Speed6 = null;
            this._Speed7 = null;
        }


        /// <summary>
        /// Reads the type as a double. A value from 24 up to but not including 26 is cut to a whole
        /// number: 24.0 and 24.9 give 24, and 25.3 gives 25. Anything else, such as 23 or 26, is
        /// stored as 24. An exception stores null.
        /// </summary>
        private void GetDeviceType()
        {
            try
            {
                double type = this.SendLineGetDouble("TYPE");
                if (type >= 24 && type < 26)
                    this._Type = (Int32)(type);
                else
                    this._Type = 24;
            }
            catch (Exception)
            {
                // Null here, rather than the fallback 24, marks a failed exchange, and SetType
                // then sends nothing.
                this._Type = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// A reply that begins with E followed by a comma is replaced by the fixed text
        /// "Description". Any other reply is stored exactly as received.
        /// </summary>
        private void GetDescription()
        {
            try
            {
                string str = this.SendLineGetLine("DESC");

                // The check needs at least two characters. An empty or one-character reply throws
                // IndexOutOfRangeException, and a null reply would throw NullReferenceException;
                // the catch turns either into a null description.
                if (str[0] == 'E' && str[1] == ',')
                    this._Description = "Description";
                else
                    this._Description = str;
            }
            catch (Exception)
            {
                this._Description = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// This is the shape every remaining getter follows. It sends one query, stores the result,
        /// stores null on any exception, and runs PortClean from finally on both paths.
        /// </summary>
        private void GetLow()
        {
            try
            {
                this._Low = this.SendLineGetUInt16("LOW");
            }
            catch (Exception)
            {
                this._Low = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// Uses the byte reader to match the byte? field. Whatever that reader throws ends in a
        /// null Pipe.
        /// </summary>
        private void GetPipe()
        {
            try
            {
                this._Pipe = this.SendLineGetByte("PIPE");
            }
            catch (Exception)
            {
                this._Pipe = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetPump()
        {
            try
            {
                this._Pump = this.SendLineGetUInt16("PUMP");
            }
            catch (Exception)
            {
                this._Pump = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// Drug is the only signed integer setting and uses the Int32 reader, so its field can hold
        /// negative values.
        /// </summary>
        private void GetDrug()
        {
            try
            {
                this._Drug = this.SendLineGetInt32("DRUG");
            }
            catch (Exception)
            {
                this._Drug = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetValve()
        {
            try
            {
                this._Valve = this.SendLineGetUInt16("VALVE");
            }
            catch (Exception)
            {
                this._Valve = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// Banks is read as a ushort like Low, Pump and Valve. It is the last single value before
        /// the speed slots.
        /// </summary>
        private void GetBanks()
        {
            try
            {
                this._Banks = this.SendLineGetUInt16("BANKS");
            }
            catch (Exception)
            {
                this._Banks = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// The slot number is part of the query text: SPEED 0 fills Speed0, and so on up to SPEED 7
        /// and Speed7. Each slot is a separate exchange with its own PortClean.
        /// </summary>
        private void GetSpeed0()
        {
            try
            {
                this._Speed0 = this.SendLineGetUInt16("SPEED 0");
            }
            catch (Exception)
            {
                this._Speed0 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetSpeed1()
        {
            try
            {
                this._Speed1 = this.SendLineGetUInt16("SPEED 1");
            }
            catch (Exception)
            {
                this._Speed1 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetSpeed2()
        {
            try
            {
                this._Speed2 = this.SendLineGetUInt16("SPEED 2");
            }
            catch (Exception)
            {
                this._Speed2 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetSpeed3()
        {
            try
            {
                this._Speed3 = this.SendLineGetUInt16("SPEED 3");
            }
            catch (Exception)
            {
                this._Speed3 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetSpeed4()
        {
            try
            {
                this._Speed4 = this.SendLineGetUInt16("SPEED 4");
            }
            catch (Exception)
            {
                this._Speed4 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetSpeed5()
        {
            try
            {
                this._Speed5 = this.SendLineGetUInt16("SPEED 5");
            }
            catch (Exception)
            {
                this._Speed5 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetSpeed6()
        {
            try
            {
                this._Speed6 = this.SendLineGetUInt16("SPEED 6");
            }
            catch (Exception)
            {
                this._Speed6 = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// This is the last speed slot; no query reads beyond index 7.
        /// </summary>
        private void GetSpeed7()
        {
            try
            {
                this._Speed7 = this.SendLineGetUInt16("SPEED 7");
            }
            catch (Exception)
            {
                this._Speed7 = null;
            }
            finally
            {
                this.PortClean();
            }
        }


        /// <summary>
        /// A null Type sends nothing. Otherwise the method makes up to five tries, and PortClean
        /// follows each unacknowledged one. PortClean runs again once the loop ends, after a
        /// success or after the fifth failure, and no failure reaches the caller.
        /// </summary>
        private void SetType()
        {
            if (this._Type != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    // en-US keeps a dot as the decimal separator whatever the machine's culture.
                    // So 25 is sent as "TYPE 25", and a fractional value such as 24.5 is sent as
                    // "TYPE 24.5" rather than with a comma.
                    if(this.SendLineGetAck("TYPE " + this._Type.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// The text is sent after a single space exactly as stored. That includes the fixed
        /// "Description" text if the read produced it. An empty string still sends "DESC ", because
        /// only null is skipped.
        /// </summary>
        private void SetDescription()
        {
            if (this._Description != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("DESC " + this._Description.ToString()))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// The remaining setters share this shape and differ only in command name, field and
        /// formatting.
        /// </summary>
        private void SetLow()
        {
            if (this._Low != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("LOW " + this._Low.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// A byte value is formatted as plain digits from 0 to 255, for example "PIPE 3".
        /// </summary>
        private void SetPipe()
        {
            if (this._Pipe != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("PIPE " + this._Pipe.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetPump()
        {
            if (this._Pump != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("PUMP " + this._Pump.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// A negative value is formatted with the en-US minus sign, so -5 becomes "DRUG -5".
        /// </summary>
        private void SetDrug()
        {
            if (this._Drug != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("DRUG " + this._Drug.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetValve()
        {
            if (this._Valve != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("VALVE " + this._Valve.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetBanks()
        {
            if (this._Banks != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("BANKS " + this._Banks.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// The slot number is fixed in the command text. For example, a Speed0 of 120 goes out as
        /// "SPEED 0 120".
        /// </summary>
        private void SetSpeed0()
        {
            if (this._Speed0 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 0 " + this._Speed0.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetSpeed1()
        {
            if (this._Speed1 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 1 " + this._Speed1.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetSpeed2()
        {
            if (this._Speed2 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 2 " + this._Speed2.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetSpeed3()
        {
            if (this._Speed3 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 3 " + this._Speed3.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetSpeed4()
        {
            if (this._Speed4 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 4 " + this._Speed4.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetSpeed5()
        {
            if (this._Speed5 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 5 " + this._Speed5.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetSpeed6()
        {
            if (this._Speed6 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 6 " + this._Speed6.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// This is the last speed setter. Each slot is written on its own, so a null slot is
        /// skipped without affecting the others.
        /// </summary>
        private void SetSpeed7()
        {
            if (this._Speed7 != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SPEED 7 " + this._Speed7.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }
        #endregion

        #region Backup & Restore
        /// <summary>
        /// Clears all fields first, then runs sixteen getters in a fixed order. Each getter talks
        /// to the device in turn, so the total time is the sum of all sixteen exchanges. No command
        /// loop comes first here, unlike the motion backup.
        /// </summary>
        public override void BackupSettings()
        {
            this.NullFields();

            this.GetDeviceType();
            this.GetDescription();
            this.GetLow();
            this.GetPipe();
            this.GetPump();
            this.GetDrug();
            this.GetValve();
            this.GetBanks();
            this.GetSpeed0();
            this.GetSpeed1();
            this.GetSpeed2();
            this.GetSpeed3();
            this.GetSpeed4();
            this.GetSpeed5();
            this.GetSpeed6();
            this.GetSpeed7();
        }

        /// <summary>
        /// Runs the setters in the same order as the getters, type first and speeds last. Nothing
        /// here clears or re-reads the fields, so running it twice sends the same values twice.
        /// </summary>
        public override void RestoreSettings()
        {
            this.SetType();
            this.SetDescription();
            this.SetLow();
            this.SetPipe();
            this.SetPump();
            this.SetDrug();
            this.SetValve();
            this.SetBanks();
            this.SetSpeed0();
            this.SetSpeed1();
            this.SetSpeed2();
            this.SetSpeed3();
            this.SetSpeed4();
            this.SetSpeed5();
            this.SetSpeed6();
            this.SetSpeed7();
        }
        #endregion
    }
}
