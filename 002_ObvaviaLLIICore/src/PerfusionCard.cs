using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Timers;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A perfusion card: eight valves (opened one at a time, or in pairs or fours when the valves are split into banks),
    /// two two-way valves, a pump whose speed is shown in ml/min through the pipe fitted, four stored pump speeds, and
    /// a protocol of valve steps that the card runs by itself.
    /// </summary>
    public class PerfusionCard : Card
    {
        #region Fields

        /// <summary>
        /// ml/min that one unit of pump speed gives through pipe 1; pipe n gives n times as much.
        /// </summary>
        private const double ML_MIN_PER_SPEED = 0.01;

        /// <summary>
        /// How many stored speeds the panel offers.
        /// </summary>
        private const int STORED_SPEEDS = 4;

        private ushort _PumpSpeed;

        private ushort _PumpSpeedWhenPaused;

        private ushort _Low;

        private ushort _Banks = 1;

        /// <summary>
        /// 1 until the card reports its pipe, so the ml/min equations never divide by zero before
        /// the download.
        /// </summary>
        private byte _Pipe = 1;

        private int _Valve;

        private int _TwoWayValve;

        private ushort _Valves;

        /// <summary>
        /// 0 in a place means nothing is stored there, and its button is hidden.
        /// </summary>
        private ushort[] _StoredSpeeds = new ushort[STORED_SPEEDS];

        private List<ProtocolStep> _Protocol = new List<ProtocolStep>();

        /// <summary>
        /// Polls the card every 200 ms.
        /// </summary>
        private Timer _Timer = new Timer(200);

        private object timerLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Downloads the card's values and starts polling its valves and pump.
        /// </summary>
        /// <param name="connection">The connection the card answers on.</param>
        public PerfusionCard(IConnection connection) : base(connection)
        {
            // Values are downloaded before polling starts, so the first tick already has the pipe
            // and banks.
            Talk2Card();
            _Timer.Elapsed += Timer_Tick;
            _Timer.Start();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The pump speed in the card's units (0 stops the pump).
        /// </summary>
        public ushort PumpSpeed
        {
            get { return _PumpSpeed; }
            set
            {
                SetPumpSpeed(value);
                NotifyPropertyChanged("PumpSpeed");
                // MlMin depends on the pump speed, so it changes too.
                NotifyPropertyChanged("MlMin");
            }
        }

        /// <summary>
        /// The pump speed to go back to when the pump is restarted after a pause.
        /// </summary>
        public ushort PumpSpeedWhenPaused
        {
            get { return _PumpSpeedWhenPaused; }
            set
            {
                _PumpSpeedWhenPaused = value;
                NotifyPropertyChanged("PumpSpeedWhenPaused");
            }
        }

        /// <summary>
        /// The pump speed in ml/min through the pipe fitted (see <see cref="MlMinEquation"/>).
        /// </summary>
        public double MlMin
        {
            get { return MlMinEquation(_PumpSpeed); }
            // Goes through PumpSpeed, so the speed is sent and both properties are notified.
            set { PumpSpeed = PumpSpeedEquation(value); }
        }

        /// <summary>
        /// The card's low power setting (LOW).
        /// </summary>
        public ushort Low
        {
            get { return _Low; }
            set
            {
                SetLow(value);
                NotifyPropertyChanged("Low");
            }
        }

        /// <summary>
        /// Into how many banks the eight valves are split: 1, 2 (valve n opens with n+4) or 4 (odd or even valves open together).
        /// </summary>
        public ushort Banks
        {
            get { return _Banks; }
            set
            {
                SetBanks(value);
                NotifyPropertyChanged("Banks");
            }
        }

        /// <summary>
        /// The pipe fitted to the pump, 1 to 8.
        /// </summary>
        public byte Pipe
        {
            get { return _Pipe; }
            set
            {
                SetPipe(value);
                NotifyPropertyChanged("Pipe");
                // MlMin depends on the pipe, so it changes too.
                NotifyPropertyChanged("MlMin");
            }
        }

        /// <summary>
        /// The open valve, 1 to 8 (the first of its bank), or 0 when all are closed.
        /// </summary>
        public int Valve
        {
            get { return _Valve; }
            set
            {
                _Valve = value;
                // Sends the open valve together with the two-way valves, so both reach the card in
                // one command.
                SendValves();
                NotifyPropertyChanged("Valve");
            }
        }

        /// <summary>
        /// The two-way valves switched over: bit 0 the first, bit 1 the second.
        /// </summary>
        public int TwoWayValve
        {
            get { return _TwoWayValve; }
            set
            {
                _TwoWayValve = value;
                SendValves();
                NotifyPropertyChanged("TwoWayValve");
            }
        }

        /// <summary>
        /// The protocol last uploaded. Its first step holds the valves while no protocol runs; the card runs the
        /// others in order, each for its <see cref="ProtocolStep.Time"/>.
        /// </summary>
        [DoNotPrint()]
        public List<ProtocolStep> Protocol
        {
            get { return _Protocol; }
            set
            {
                SetProtocol(value);
                NotifyPropertyChanged("Protocol");
            }
        }

        /// <summary>
        /// Stored speed 1 in ml/min, as its button shows it.
        /// </summary>
        public string StoredSpeed1Content { get => StoredSpeedContent(0); }
        /// <summary>
        /// Stored speed 2 in ml/min, as its button shows it.
        /// </summary>
        public string StoredSpeed2Content { get => StoredSpeedContent(1); }
        /// <summary>
        /// Stored speed 3 in ml/min, as its button shows it.
        /// </summary>
        public string StoredSpeed3Content { get => StoredSpeedContent(2); }
        /// <summary>
        /// Stored speed 4 in ml/min, as its button shows it.
        /// </summary>
        public string StoredSpeed4Content { get => StoredSpeedContent(3); }

        /// <summary>
        /// True if a speed is stored in place 1.
        /// </summary>
        public bool StoredSpeed1Visibility { get => _StoredSpeeds[0] != 0; }
        /// <summary>
        /// True if a speed is stored in place 2.
        /// </summary>
        public bool StoredSpeed2Visibility { get => _StoredSpeeds[1] != 0; }
        /// <summary>
        /// True if a speed is stored in place 3.
        /// </summary>
        public bool StoredSpeed3Visibility { get => _StoredSpeeds[2] != 0; }
        /// <summary>
        /// True if a speed is stored in place 4.
        /// </summary>
        public bool StoredSpeed4Visibility { get => _StoredSpeeds[3] != 0; }

        #endregion

        #region Methods

        /// <summary>
        /// The valves open, as the card last reported them: bits 0-7 the eight valves, bits 8-9 the two-way valves.
        /// While a protocol runs they are those of its current step.
        /// </summary>
        public ushort Valves()
        {
            return _Valves;
        }

        /// <summary>
        /// Switches the two-way valve <paramref name="valve"/> (1 or 2) over.
        /// </summary>
        public void TWOpen(int valve)
        {
            // Valve 1 is bit 0 and valve 2 is bit 1.
            TwoWayValve = _TwoWayValve | (1 << (valve - 1));
        }

        /// <summary>
        /// Switches the two-way valve <paramref name="valve"/> (1 or 2) back.
        /// </summary>
        public void TWClose(int valve)
        {
            TwoWayValve = _TwoWayValve & ~(1 << (valve - 1));
        }

        /// <summary>
        /// The pump speed stored in place <paramref name="i"/> (0 to 3).
        /// </summary>
        public ushort GetStoredSpeed(int i)
        {
            return _StoredSpeeds[i];
        }

        /// <summary>
        /// Stores the pump speed <paramref name="speed"/> in place <paramref name="i"/> (0 to 3) of the card.
        /// </summary>
        public void SetStoredSpeed(int i, ushort speed)
        {
            try
            {
                // A place outside 0 to 3 throws here, before anything is sent.
                _StoredSpeeds[i] = speed;
                // A fixed culture keeps the command text independent of the machine's culture.
                m_Connection.SendLine("SPEED " + i.ToString(new CultureInfo("en-US")) + " " + speed.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            // Places are numbered from 0, but the property names from 1.
            NotifyPropertyChanged("StoredSpeed" + (i + 1) + "Content");
            NotifyPropertyChanged("StoredSpeed" + (i + 1) + "Visibility");
        }

        /// <summary>
        /// The ml/min that the pump speed <paramref name="pumpSpeed"/> gives through the pipe fitted.
        /// </summary>
        public double MlMinEquation(ushort pumpSpeed)
        {
            // Example: speed 250 through pipe 2 gives 250 * 2 * 0.01 = 5 ml/min.
            return pumpSpeed * _Pipe * ML_MIN_PER_SPEED;
        }

        /// <summary>
        /// The pump speed that gives <paramref name="mlMin"/> ml/min through the pipe fitted.
        /// </summary>
        public ushort PumpSpeedEquation(double mlMin)
        {
            // Math.Min caps the result so Convert.ToUInt16 does not overflow on large flows;
            // Convert rounds to the nearest speed. Example: 1.5 ml/min through pipe 3 gives 1.5 /
            // (3 * 0.01) = 50.
            return Convert.ToUInt16(Math.Min(mlMin / (_Pipe * ML_MIN_PER_SPEED), ushort.MaxValue));
        }

        /// <summary>
        /// Starts the protocol uploaded.
        /// </summary>
        public void Start()
        {
            try
            {
                m_Connection.SendLine("START");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Stops the protocol running.
        /// </summary>
        public void Stop()
        {
            try
            {
                m_Connection.SendLine("STOP");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Downloads all the values from the card.
        /// </summary>
        public override void Talk2Card()
        {
            UpdateType(); //Read Only

            UpdateVersion(); //Read Only

            UpdateID(); //Read Only

            UpdateDescription(); //Read/Write

            UpdatePumpSpeed(); //Read/Write

            UpdateLow(); //Read/Write

            UpdatePipe(); //Read/Write

            UpdateBanks(); //Read/Write

            for (int i = 0; i < STORED_SPEEDS; i++)
            {
                UpdateStoredSpeed(i); //Read/Write
            }

            UpdateStatus(); //Read Only
        }

        /// <summary>
        /// True if the card's polling is stopped.
        /// </summary>
        public override bool Paused()
        {
            // Paused only reflects whether the polling timer is enabled.
            return !_Timer.Enabled;
        }

        /// <summary>
        /// Stops (true) or restarts (false) the polling of the valves and pump.
        /// </summary>
        public override void PauseTick(bool pause)
        {
            if (pause)
            {
                _Timer.Stop();
            }
            else
            {
                _Timer.Start();
            }
        }

        /// <summary>
        /// Disposes the card, stops the timer fully disposing it.
        /// </summary>
        public override void Dispose()
        {
            lock (timerLock)
            {
                _Timer.Stop();
                _Timer.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so the notifications from polling come from
        /// that thread.
        /// </summary>
        private void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            // Shares its lock with Dispose, so a poll in progress finishes before the timer is
            // disposed.
            lock (timerLock)
            {
                UpdateStatus();

                UpdatePumpSpeed();
            }
        }

        private string StoredSpeedContent(int i)
        {
            // One decimal: speed 250 through pipe 1 shows "2.5 ml/min".
            return MlMinEquation(_StoredSpeeds[i]).ToString("0.0") + " ml/min";
        }

        #endregion

        #region Property Update Methods

        private void UpdateType()
        {
            // The type is passed to Update scaled down by 100 and turned back into m_Type's form
            // by Card2SystemType.
            double type = m_Type / 100.0;
            Update(ref type, "TYPE");
            m_Type = UnitConvert.Card2SystemType(type);
        }

        private void UpdateVersion()
        {
            Update(ref m_Version, "VER");
        }

        private void UpdateID()
        {
            Update(ref m_ID, "ID");
        }

        private void UpdateDescription()
        {
            Update(ref m_Description, "DESC");
        }

        private void UpdatePumpSpeed()
        {
            // UpdateVolitile is used because the pump speed can change on the card itself.
            UpdateVolitile(ref _PumpSpeed, "PUMP");
        }

        private void SetPumpSpeed(ushort speed)
        {
            try
            {
                // The field is set before sending, so after a timeout the local value can differ
                // from the card's until the next poll of PUMP.
                _PumpSpeed = speed;
                m_Connection.SendLine("PUMP " + speed.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UpdateLow()
        {
            Update(ref _Low, "LOW");
        }

        private void SetLow(ushort low)
        {
            try
            {
                _Low = low;
                m_Connection.SendLine("LOW " + low.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UpdatePipe()
        {
            Update(ref _Pipe, "PIPE");
        }

        private void SetPipe(byte pipe)
        {
            try
            {
                _Pipe = pipe;
                m_Connection.SendLine("PIPE " + pipe.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UpdateBanks()
        {
            Update(ref _Banks, "BANKS");
        }

        private void SetBanks(ushort banks)
        {
            try
            {
                _Banks = banks;
                m_Connection.SendLine("BANKS " + banks.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        private void UpdateStoredSpeed(int i)
        {
            Update(ref _StoredSpeeds[i], "SPEED " + i.ToString(new CultureInfo("en-US")));
        }

        /// <summary>
        /// Reads the status (time, step, valves) and from its valves the open valve and the two-way valves.
        /// </summary>
        private void UpdateStatus()
        {
            try
            {
                string[] str = m_Connection.SendLineGetLineVolitile("?").Split('\t');
                // An answer with fewer than three tab-separated fields is ignored and the last
                // values are kept.
                if (str.Count() >= 3)
                {
                    ushort valves = Convert.ToUInt16(str[2], new CultureInfo("en-US"));
                    // Fields are rewritten and notifications raised only when the reported bits
                    // change. A Valve or TwoWayValve set locally therefore stays as set until the
                    // card reports bits different from those last seen.
                    if (valves != _Valves)
                    {
                        _Valves = valves;
                        // Everything from bit 8 up becomes TwoWayValve: 0x0301 gives 3, both
                        // two-way valves switched over.
                        _TwoWayValve = valves >> 8;
                        _Valve = 0;
                        // The loop stops at the lowest bit set, so with banks the first valve of
                        // the bank is reported: valves 0x22 (valves 2 and 6) give Valve 2.
                        for (int v = 1; v <= 8 && _Valve == 0; v++)
                        {
                            if ((valves & (1 << (v - 1))) != 0)
                                _Valve = v;
                        }
                        NotifyPropertyChanged("Valve");
                        NotifyPropertyChanged("TwoWayValve");
                    }
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Sends the open valve, as its bank's number (101-104 a pair, 201-202 four), and the two-way valves.
        /// </summary>
        private void SendValves()
        {
            int valve = _Valve;
            if (valve != 0 && _Banks == 2)
                valve = 100 + (valve - 1) % 4 + 1;
            else if (valve != 0 && _Banks == 4)
                valve = 200 + (valve - 1) % 2 + 1;
            try
            {
                m_Connection.SendLine("VALVE " + valve.ToString(new CultureInfo("en-US")) + " " + _TwoWayValve.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Uploads a protocol: IDLE with the valves of its first step, then INFO, a NEXT for each other step and END.
        /// </summary>
        private void SetProtocol(List<ProtocolStep> protocol)
        {
            try
            {
                // The local copy is replaced before the upload, so a timeout part way keeps it
                // even though the card may hold only some of the steps.
                _Protocol = protocol;
                // An empty protocol sends no IDLE, but INFO and END are still sent.
                if (protocol.Count > 0)
                    m_Connection.SendLine("IDLE " + protocol[0].ValveState.ToString(new CultureInfo("en-US")));
                m_Connection.SendLine("INFO");
                foreach (ProtocolStep step in protocol.Skip(1))
                {
                    // Time is sent as whole minutes and the seconds part; hours fold into the
                    // minutes and fractions of a second are dropped. Example: 1 h 2 min 30.5 s is
                    // sent as "62 30".
                    m_Connection.SendLine("NEXT " + step.ValveState.ToString(new CultureInfo("en-US")) + " " +
                                                    ((int)step.Time.TotalMinutes).ToString(new CultureInfo("en-US")) + " " +
                                                    step.Time.Seconds.ToString(new CultureInfo("en-US")));
                }
                m_Connection.SendLine("END");
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        #endregion
    }
}
