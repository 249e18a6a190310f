/*
 * Holds and transfers the eight per-axis values of a motion device, each kept in a nullable field.
 * Each value has a getter and a setter. The getter sends a query that ends in the axis letter,
 * stores the parsed reply, and stores null if anything throws. The setter works only on a non-null
 * value: it sends the command with the value appended and tries up to five times until the device
 * acknowledges it. PortClean is called after every exchange, whatever its outcome. BackupSettings
 * runs the getters and RestoreSettings the setters, both in the same fixed order.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Xml.Serialization;
using System.Globalization;

namespace Obvavia.Update.Restore.Motion_2
{
    public class AxesBackup : Backup
    {
        /// <summary>
        /// The axis index, from 0 to 3, is turned into a letter by PrintAxis. The constructor
        /// clamps larger values, but the property setter does not.
        /// </summary>
        [XmlElement("Axis")]
        private Byte _Axis;

        /// <summary>
        /// In this and every value field below, null means the last read failed or none was done,
        /// and the matching setter then sends nothing.
        /// </summary>
        [XmlElement("UStep")]
        private UInt16? _UStep;

        [XmlElement("Scale")]
        private UInt16? _Scale;

        [XmlElement("Run")]
        private UInt16? _Run;

        [XmlElement("Standby")]
        private UInt16? _Standby;

        [XmlElement("Reverse")]
        private bool? _Reverse;

        [XmlElement("MotorReverse")]
        private bool? _MotorReverse;

        [XmlElement("LimitPolarity")]
        private bool? _LimitPolarity;

        [XmlElement("Reduce")]
        private UInt16? _Reduce;

        /// <summary>
        /// XmlSerializer needs a parameterless constructor to create the type. Axis stays 0, which
        /// is X, and every value starts null.
        /// </summary>
        public AxesBackup() 
        {
            this._BackupType = "-";
            this._Port = null;
            this.NullFields();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the values start null, then stores the port.
        /// Axis stays 0.
        /// </summary>
        public AxesBackup(SerialPort port) : this()
        {
            this._Port = port;
        }

        /// <summary>
        /// Any axis of 4 or more becomes 3. For example, 9 is stored as 3 and later printed as A.
        /// </summary>
        public AxesBackup(SerialPort port, Byte axis) : this(port)
        {
            if (axis >= 4)
                axis = 3;
            this._Axis = axis;
        }

        public Byte Axis
        {
            get { return this._Axis; }
            set { this._Axis = value; }
        }

        public UInt16? UStep
        {
            get { return this._UStep; }
            set { this._UStep = value; }
        }

        public UInt16? Scale
        {
            get { return this._Scale; }
            set { this._Scale = value; }
        }

        public UInt16? Run
        {
            get { return this._Run; }
            set { this._Run = value; }
        }

        public UInt16? Standby
        {
            get { return this._Standby; }
            set { this._Standby = value; }
        }

        public bool? Reverse
        {
            get { return this._Reverse; }
            set { this._Reverse = value; }
        }

        public bool? MotorReverse
        {
            get { return this._MotorReverse; }
            set { this._MotorReverse = value; }
        }

        public bool? LimitPolarity
        {
            get { return this._LimitPolarity; }
            set { this._LimitPolarity = value; }
        }

        public UInt16? Reduce
        {
            get { return this._Reduce; }
            set { this._Reduce = value; }
        }

        /// <summary>
        /// Each getter assigns its field on every path, either a value or null, so no value from an
        /// earlier backup survives a failed read.
        /// </summary>
        public override void BackupSettings()
        {
            this.GetUStep();
            this.GetScale();
            this.GetCurrents();
            this.GetReverse();
            this.GetMotorReverse();
            this.GetLimitPolarity();
            this.GetReduce();
        }

        /// <summary>
        /// Runs in the same order as BackupSettings. A setter whose field is null is skipped, so
        /// nothing is sent for a value that failed to read.
        /// </summary>
        public override void RestoreSettings()
        {
            this.SetUStep();
            this.SetScale();
            this.SetCurrents();
            this.SetReverse();
            this.SetMotorReverse();
            this.SetLimitPolarity();
            this.SetReduce();
        }

        private void NullFields()
        {
            this._UStep = null;
            this._Scale = null;
            this._Run = null;
            this._Standby = null;
            this._Reverse = null;
            this._MotorReverse = null;
            this._LimitPolarity = null;
            this._Reduce = null;
        }

        /// <summary>
        /// Maps 0 to 3 onto X, Y, Z and A. Any other value gives null, which string concatenation
        /// turns into an empty text, so a command such as "USTEP " goes out with no axis letter.
        /// </summary>
        private string PrintAxis()
        {
            switch (this._Axis)
            { 
                case 0:
                    return "X";
                case 1:
                    return "Y";
                case 2:
                    return "Z";
                case 3:
                    return "A";
                default:
                    return null;
            }
        }

        /// <summary>
        /// SendLineGetUInt16 produces the value. Any exception it throws leaves the field null, and
        /// PortClean still runs from finally.
        /// </summary>
        private void GetUStep()
        {
            try
            {
                this._UStep = this.SendLineGetUInt16("USTEP " + this.PrintAxis());
            }
            catch (Exception)
            {
                this._UStep = null;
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
                this._Scale = this.SendLineGetUInt16("SCALE " + this.PrintAxis());
            }
            catch (Exception)
            {
                this._Scale = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetCurrents()
        {
            try
            {
                // Split() with no arguments cuts the reply on whitespace. A reply of "800 400"
                // gives Run 800 and Standby 400, and any tokens after the second are ignored.
                string[] pwr = this.SendLineGetLine("CURRENT " + this.PrintAxis()).Split();

                // With fewer than two tokens, both values are nulled.
                if (pwr.Count() >= 2)
                {
                    // A token that is not a number, or that is above 65535, makes Convert.ToUInt16
                    // throw. So does the empty token that a double space leaves. If Run was
                    // already set when Standby throws, the catch nulls both, so the two values are
                    // always set together or null together.
                    this._Run = Convert.ToUInt16(pwr[0]);
                    this._Standby = Convert.ToUInt16(pwr[1]);
                }
                else
                { 
                    this._Run = null;
                    this._Standby = null;
                }
            }
            catch (Exception)
            {
                this._Run = null;
                this._Standby = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// The flag reads below follow the same pattern, but with SendLineGetBool.
        /// </summary>
        private void GetReverse()
        {
            try
            {
                this._Reverse = this.SendLineGetBool("REVU " + this.PrintAxis());
            }
            catch (Exception)
            {
                this._Reverse = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetMotorReverse()
        {
            try
            {
                this._MotorReverse = this.SendLineGetBool("REVM " + this.PrintAxis());
            }
            catch (Exception)
            {
                this._MotorReverse = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetLimitPolarity()
        {
            try
            {
                this._LimitPolarity = this.SendLineGetBool("LIMPOL " + this.PrintAxis());
            }
            catch (Exception)
            {
                this._LimitPolarity = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        private void GetReduce()
        {
            try
            {
                this._Reduce = this.SendLineGetUInt16("RTIME " + this.PrintAxis());
            }
            catch (Exception)
            {
                this._Reduce = null;
            }
            finally
            {
                this.PortClean();
            }
        }

        /// <summary>
        /// Makes up to five attempts. PortClean runs after each unacknowledged attempt and once
        /// more after the loop, whether an attempt succeeded or all five failed. The method returns
        /// normally either way.
        /// </summary>
        private void SetUStep()
        {
            if (this._UStep != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    // The en-US culture formats the value as plain digits. For example, axis 1
                    // with a value of 16 sends "USTEP Y 16".
                    if (this.SendLineGetAck("USTEP " + this.PrintAxis() + " " + this._UStep.Value.ToString(new CultureInfo("en-US"))))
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
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("SCALE " + this.PrintAxis() + " " + this._Scale.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetCurrents()
        {
            // Both currents go out in one command, for example "CURRENT Z 800 400". If either
            // value is null, neither is sent.
            if (this._Run != null && this._Standby != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("CURRENT " + this.PrintAxis() + " " + this._Run.Value.ToString(new CultureInfo("en-US")) + " " + this._Standby.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetReverse()
        {
            if (this._Reverse != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    // PackBool converts the flag to the text that is appended after the axis
                    // letter.
                    if (this.SendLineGetAck("REVU " + this.PrintAxis() + " " + this.PackBool(this._Reverse.Value)))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetMotorReverse()
        {
            if (this._MotorReverse != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("REVM " + this.PrintAxis() + " " + this.PackBool(this._MotorReverse.Value)))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        private void SetLimitPolarity()
        {
            if (this._LimitPolarity != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("LIMPOL " + this.PrintAxis() + " " + this.PackBool(this._LimitPolarity.Value)))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

        /// <summary>
        /// The same RTIME command is used both to read and to write the Reduce value.
        /// </summary>
        private void SetReduce()
        {
            if (this._Reduce != null)
            {
                for (int cnt = 0; cnt < 5; ++cnt)
                {
                    if (this.SendLineGetAck("RTIME " + this.PrintAxis() + " " + this._Reduce.Value.ToString(new CultureInfo("en-US"))))
                        break;
                    this.PortClean();
                }
                this.PortClean();
            }
        }

    }
}
