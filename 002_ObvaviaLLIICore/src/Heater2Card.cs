using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Timers;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// The second heater card (TYPE 4.xx, ST firmware). It heats the bath with a PID loop on the heater current; temperatures are in degrees Celsius.
    /// The card is read every <see cref="UPDATE_TIME"/> milliseconds, each reading raising <see cref="NewValues"/> and kept for the graph (<see cref="GetHistory"/>).
    /// </summary>
    public class Heater2Card : Card
    {
        #region Fields

        /// <summary>
        /// Milliseconds between two readings of the card.
        /// </summary>
        private const double UPDATE_TIME = 500;

        private Timer _Timer;

        private object timerLock = new object();

        private Queue<Heater2Point> _History = new Queue<Heater2Point>();

        private double _BathTemp;

        private bool _BathConnected;

        private double _HeaterTemp;

        private bool _HeaterConnected;

        private double _ACurrent;

        private double _TCurrent;

        private byte _Valve;

        private double _TargetTemperature;

        private bool _Enabled;

        private double _RDebug;

        private double _PDebug;

        private double _IDebug;

        private double _DDebug;

        private byte _Stable;

        private byte _Dry;

        private string _Serial = "";

        private string _UID = "";

        private string _HWRev = "";

        private PID2 _Gains;

        private double _BathOffset;

        private double _HeaterOffset;

        private ushort _MaxCurrent;

        private double _MaxHeaterTemp;

        private double _MaxTempDif;

        private uint _PIDTick;

        private double _VLow;

        private double _VHigh;

        private uint _VTime;

        private byte _VMode;

        private byte _VOnState;

        private bool _VTTL;

        private byte _ValvesPresent;

        private ushort _SensTime;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts reading the card.
        /// </summary>
        /// <param name="connection">The connection to the card</param>
        /// <param name="talk">True to download all the card's values first</param>
        public Heater2Card(IConnection connection, bool talk) : base(connection)
        {
            if (talk)
            {
                Talk2Card();
            }

            _Timer = new Timer(UPDATE_TIME);
            _Timer.Elapsed += Timer_Tick;
            _Timer.Start();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The card type (<see cref="SubType_t"/> 401 to 499). Setting it sends TYPE.
        /// </summary>
        public override ushort Type
        {
            get { return m_Type; }
            set
            {
                SetValue(ref m_Type, value, "TYPE", value / 100.0);
            }
        }

        /// <summary>
        /// Bath temperature in degrees Celsius.
        /// </summary>
        public double BathTemp { get => _BathTemp; }

        /// <summary>
        /// True if the bath sensor is connected.
        /// </summary>
        public bool BathConnected { get => _BathConnected; }

        /// <summary>
        /// Heater temperature in degrees Celsius.
        /// </summary>
        public double HeaterTemp { get => _HeaterTemp; }

        /// <summary>
        /// True if the heater sensor is connected.
        /// </summary>
        public bool HeaterConnected { get => _HeaterConnected; }

        /// <summary>
        /// The actual heater current.
        /// </summary>
        public double ACurrent { get => _ACurrent; }

        /// <summary>
        /// The heater current the PID loop asks for.
        /// </summary>
        public double TCurrent { get => _TCurrent; }

        /// <summary>
        /// The state of the valve.
        /// </summary>
        public byte Valve { get => _Valve; set => SetValue(ref _Valve, value, "VALVE"); }

        /// <summary>
        /// The bath temperature the card holds, in degrees Celsius.
        /// </summary>
        public double TargetTemperature { get => _TargetTemperature; set => SetValue(ref _TargetTemperature, value, "TARGET"); }

        /// <summary>
        /// True if the heater is on.
        /// </summary>
        public bool Enabled { get => _Enabled; set => SetValue(ref _Enabled, value, "ENABLE", value ? 1 : 0); }

        /// <summary>
        /// The PID loop's result.
        /// </summary>
        public double RDebug { get => _RDebug; }

        /// <summary>
        /// The PID loop's proportional term.
        /// </summary>
        public double PDebug { get => _PDebug; }

        /// <summary>
        /// The PID loop's integral term.
        /// </summary>
        public double IDebug { get => _IDebug; }

        /// <summary>
        /// The PID loop's differential term.
        /// </summary>
        public double DDebug { get => _DDebug; }

        /// <summary>
        /// Non zero once the bath temperature is stable at the target.
        /// </summary>
        public byte Stable { get => _Stable; }

        /// <summary>
        /// Non zero if the bath has run dry.
        /// </summary>
        public byte Dry { get => _Dry; }

        /// <summary>
        /// Serial number.
        /// </summary>
        public string Serial { get => _Serial; }

        /// <summary>
        /// Unique ID of the processor.
        /// </summary>
        public string UID { get => _UID; }

        /// <summary>
        /// Hardware revision.
        /// </summary>
        public string HWRev { get => _HWRev; }

        /// <summary>
        /// The gains of the bath PID loop. Setting them sends BP, BI and BD.
        /// </summary>
        public PID2 Gains
        {
            get { return _Gains; }
            set
            {
                SetValue(ref _Gains.P, value.P, "BP");
                SetValue(ref _Gains.I, value.I, "BI");
                SetValue(ref _Gains.D, value.D, "BD");
            }
        }

        /// <summary>
        /// Offset added to the bath sensor, in degrees Celsius.
        /// </summary>
        public double BathOffset { get => _BathOffset; set => SetValue(ref _BathOffset, value, "BOFFSET"); }

        /// <summary>
        /// Offset added to the heater sensor, in degrees Celsius.
        /// </summary>
        public double HeaterOffset { get => _HeaterOffset; set => SetValue(ref _HeaterOffset, value, "HOFFSET"); }

        /// <summary>
        /// The most current the heater is given.
        /// </summary>
        public ushort MaxCurrent { get => _MaxCurrent; set => SetValue(ref _MaxCurrent, value, "MAXCURRENT"); }

        /// <summary>
        /// The hottest the heater may get, in degrees Celsius.
        /// </summary>
        public double MaxHeaterTemp { get => _MaxHeaterTemp; set => SetValue(ref _MaxHeaterTemp, value, "MAXHTEMP"); }

        /// <summary>
        /// The most the heater may be above the bath, in degrees Celsius.
        /// </summary>
        public double MaxTempDif { get => _MaxTempDif; set => SetValue(ref _MaxTempDif, value, "MAXTDIF"); }

        /// <summary>
        /// Period of the PID loop.
        /// </summary>
        public uint PIDTick { get => _PIDTick; set => SetValue(ref _PIDTick, value, "PIDTICK"); }

        /// <summary>
        /// Valve low voltage.
        /// </summary>
        public double VLow { get => _VLow; set => SetValue(ref _VLow, value, "VLOW"); }

        /// <summary>
        /// Valve high voltage.
        /// </summary>
        public double VHigh { get => _VHigh; set => SetValue(ref _VHigh, value, "VHIGH"); }

        /// <summary>
        /// Time the valve is held at <see cref="VHigh"/>.
        /// </summary>
        public uint VTime { get => _VTime; set => SetValue(ref _VTime, value, "VTIME"); }

        /// <summary>
        /// How the valve is driven.
        /// </summary>
        public ValveMode VMode { get => (ValveMode)_VMode; set => SetValue(ref _VMode, (byte)value, "VMODE"); }

        /// <summary>
        /// The valve state that means on.
        /// </summary>
        public byte VOnState { get => _VOnState; set => SetValue(ref _VOnState, value, "VONSTATE"); }

        /// <summary>
        /// True if the valve follows the TTL input.
        /// </summary>
        public bool VTTL { get => _VTTL; set => SetValue(ref _VTTL, value, "VTTL", value ? 1 : 0); }

        /// <summary>
        /// The valves fitted.
        /// </summary>
        public byte ValvesPresent { get => _ValvesPresent; }

        /// <summary>
        /// Time the sensors are read over.
        /// </summary>
        public ushort SensTime { get => _SensTime; set => SetValue(ref _SensTime, value, "SENSTIME"); }

        #endregion

        #region Events

        /// <summary>
        /// Raised after each reading of the card.
        /// </summary>
        public event EventHandler<Heater2NewValueEventArgs> NewValues;

        #endregion

        #region Methods

        /// <summary>
        /// Sets <see cref="BathOffset"/> so that the bath reads <paramref name="temperature"/>.
        /// </summary>
        /// <param name="temperature">The bath's actual temperature, in degrees Celsius</param>
        public void CalibrateBathOffset(float temperature)
        {
            BathOffset = _BathOffset + temperature - _BathTemp;
        }

        /// <summary>
        /// The readings kept, oldest first: at most <see cref="Core.HeaterHistory"/>.
        /// </summary>
        public Heater2Point[] GetHistory()
        {
            lock (_History)
            {
                return _History.ToArray();
            }
        }

        /// <summary>
        /// Downloads all the details from the device.
        /// </summary>
        public override void Talk2Card()
        {
            #region Download Values.

            UpdateType(); //Read Only

            UpdateVersion(); //Read Only

            UpdateID(); //Read Only

            UpdateSerial(); //Read Only

            UpdateHWRev(); //Read Only

            UpdateUID(); //Read Only

            UpdateDescription(); //Read/Write

            VolitileInfo();

            UpdateGains();

            UpdateBathOffset();

            UpdateHeaterOffset();

            UpdateMaxCurrent();

            UpdateMaxHeaterTemp();

            UpdateMaxTempDif();

            UpdatePIDTick();

            UpdateVLow();

            UpdateVHigh();

            UpdateVTime();

            UpdateVMode();

            UpdateVOnState();

            UpdateVTTL();

            UpdateValvesPresent(); //Read Only

            UpdateSensTime();

            #endregion Download Values
        }

        /// <summary>
        /// True if the card timer has been stopped.
        /// </summary>
        public override bool Paused()
        {
            return !_Timer.Enabled;
        }

        /// <summary>
        /// Stops (true) or restarts (false) the reading of the card.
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

        private void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            lock (timerLock)
            {
                VolitileInfo();

                Heater2Point point = new Heater2Point(DateTime.Now, _BathTemp, _HeaterTemp, _ACurrent, _TCurrent, _RDebug, _PDebug, _IDebug, _DDebug, HeaterUnits.Celsius);
                lock (_History)
                {
                    _History.Enqueue(point);
                    while (_History.Count > Core.HeaterHistory)
                    {
                        _History.Dequeue();
                    }
                }

                if (this.NewValues != null)
                    this.NewValues(this, new Heater2NewValueEventArgs(point));
            }
        }

        #endregion

        #region Property Update Methods

        /// <summary>
        /// Reads the values that change as the card runs.
        /// </summary>
        private void VolitileInfo()
        {
            UpdateBathTemp();
            UpdateBathConnected();
            UpdateHeaterTemp();
            UpdateHeaterConnected();
            UpdateACurrent();
            UpdateTCurrent();
            UpdateValve();
            UpdateTargetTemperature();
            UpdateEnabled();
            UpdateRDebug();
            UpdatePDebug();
            UpdateIDebug();
            UpdateDDebug();
            UpdateStable();
            UpdateDry();
        }

        private void UpdateType()
        {
            double type = 0;
            Update(ref type, "TYPE");
            if (type != 0)
            {
                m_Type = UnitConvert.Card2SystemType(type);
            }
        }

        private void UpdateVersion()
        {
            Update(ref m_Version, "VER");
        }

        private void UpdateID()
        {
            Update(ref m_ID, "ID");
        }

        private void UpdateSerial()
        {
            Update(ref _Serial, "SERIAL");
        }

        private void UpdateHWRev()
        {
            Update(ref _HWRev, "HWREV");
        }

        private void UpdateUID()
        {
            Update(ref _UID, "UID");
        }

        private void UpdateDescription()
        {
            Update(ref m_Description, "DESC");
        }

        private void UpdateBathTemp()
        {
            UpdateVolitile(ref _BathTemp, "BATHTEMP");
        }

        private void UpdateBathConnected()
        {
            UpdateVolitile(ref _BathConnected, "BATHCON");
        }

        private void UpdateHeaterTemp()
        {
            UpdateVolitile(ref _HeaterTemp, "HEATERTEMP");
        }

        private void UpdateHeaterConnected()
        {
            UpdateVolitile(ref _HeaterConnected, "HEATERCON");
        }

        private void UpdateACurrent()
        {
            UpdateVolitile(ref _ACurrent, "ACURRENT");
        }

        private void UpdateTCurrent()
        {
            UpdateVolitile(ref _TCurrent, "TCURRENT");
        }

        private void UpdateValve()
        {
            UpdateVolitile(ref _Valve, "VALVE");
        }

        private void UpdateTargetTemperature()
        {
            UpdateVolitile(ref _TargetTemperature, "TARGET");
        }

        private void UpdateEnabled()
        {
            UpdateVolitile(ref _Enabled, "ENABLE");
        }

        private void UpdateRDebug()
        {
            UpdateVolitile(ref _RDebug, "RDEBUG");
        }

        private void UpdatePDebug()
        {
            UpdateVolitile(ref _PDebug, "PDEBUG");
        }

        private void UpdateIDebug()
        {
            UpdateVolitile(ref _IDebug, "IDEBUG");
        }

        private void UpdateDDebug()
        {
            UpdateVolitile(ref _DDebug, "DDEBUG");
        }

        private void UpdateStable()
        {
            UpdateVolitile(ref _Stable, "STABLE");
        }

        private void UpdateDry()
        {
            UpdateVolitile(ref _Dry, "DRY");
        }

        private void UpdateGains()
        {
            Update(ref _Gains.P, "BP");
            Update(ref _Gains.I, "BI");
            Update(ref _Gains.D, "BD");
        }

        private void UpdateBathOffset()
        {
            Update(ref _BathOffset, "BOFFSET");
        }

        private void UpdateHeaterOffset()
        {
            Update(ref _HeaterOffset, "HOFFSET");
        }

        private void UpdateMaxCurrent()
        {
            Update(ref _MaxCurrent, "MAXCURRENT");
        }

        private void UpdateMaxHeaterTemp()
        {
            Update(ref _MaxHeaterTemp, "MAXHTEMP");
        }

        private void UpdateMaxTempDif()
        {
            Update(ref _MaxTempDif, "MAXTDIF");
        }

        private void UpdatePIDTick()
        {
            Update(ref _PIDTick, "PIDTICK");
        }

        private void UpdateVLow()
        {
            Update(ref _VLow, "VLOW");
        }

        private void UpdateVHigh()
        {
            Update(ref _VHigh, "VHIGH");
        }

        private void UpdateVTime()
        {
            Update(ref _VTime, "VTIME");
        }

        private void UpdateVMode()
        {
            Update(ref _VMode, "VMODE");
        }

        private void UpdateVOnState()
        {
            Update(ref _VOnState, "VONSTATE");
        }

        private void UpdateVTTL()
        {
            Update(ref _VTTL, "VTTL");
        }

        private void UpdateValvesPresent()
        {
            Update(ref _ValvesPresent, "VPRES");
        }

        private void UpdateSensTime()
        {
            Update(ref _SensTime, "SENSTIME");
        }

        /// <summary>
        /// Sends "<paramref name="cmd"/> value" (the card answers A) and keeps <paramref name="value"/>.
        /// </summary>
        /// <param name="sent">What is sent for the value, if not the value itself (1/0 for a bool)</param>
        private void SetValue<T>(ref T field, T value, string cmd, object sent = null, [CallerMemberName] string caller = "")
        {
            try
            {
                m_Connection.SendLine(cmd + " " + Convert.ToString(sent ?? value, new CultureInfo("en-US")));
                field = value;
                NotifyPropertyChanged(caller);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(caller);
            }
        }

        #endregion
    }
}
