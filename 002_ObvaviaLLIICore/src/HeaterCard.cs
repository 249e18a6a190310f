using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// The first heater card (TYPE 12 to 19), which heats the bath through an inline heater. The card talks in hundredths of a degree Celsius
    /// (3300 is 33.00 °C); this class gives its temperatures in degrees Celsius and keeps the history the heater graphs draw.
    /// </summary>
    public class HeaterCard : Card, IHeaterCard
    {
        #region Fields

        /// <summary>
        /// Milliseconds between two readings of the card.
        /// </summary>
        private const double UPDATE_TIME = 500;

        /// <summary>
        /// State bits the card answers to S.
        /// </summary>
        private const int STATE_VALVE = 1, STATE_ENABLED = 2, STATE_DRY = 4;

        private Timer _Timer;

        private object timerLock = new object();

        private Queue<HeaterPoint> _History = new Queue<HeaterPoint>();

        private bool _Connected;

        private int _State;

        private int _BathTemp;

        private int _HeaterTemp;

        private int _HeaterTarget;

        private int _TargetTemperature;

        private int _MaxTemperature;

        private int _MaxLoss;

        private int _TubeDelay;

        private int _Scale;

        private PID_t _HeaterGain;

        private PID_t _BathGain;

        #endregion

        #region Constructors

        /// <summary>
        /// Downloads the card's values and starts reading its temperatures.
        /// </summary>
        /// <param name="connection">The connection to the card</param>
        public HeaterCard(IConnection connection) : base(connection)
        {
            Talk2Card();

            _Timer = new Timer(UPDATE_TIME);
            _Timer.Elapsed += Timer_Tick;
            _Timer.Start();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The bath temperature the card holds, in degrees Celsius. Setting it sends TARGET.
        /// </summary>
        public double TargetTemperature
        {
            get { return _TargetTemperature / 100.0; }
            set { SendValue(ref _TargetTemperature, value * 100, "TARGET"); }
        }

        /// <summary>
        /// The temperature the card drives the heater to so that the bath reaches <see cref="TargetTemperature"/>, in degrees Celsius.
        /// </summary>
        public double HeaterTarget
        {
            get { return _HeaterTarget / 100.0; }
        }

        /// <summary>
        /// The heater temperature in degrees Celsius.
        /// </summary>
        public double HeaterTemp
        {
            get { return _HeaterTemp / 100.0; }
        }

        /// <summary>
        /// The bath temperature in degrees Celsius.
        /// </summary>
        public double BathTemp
        {
            get { return _BathTemp / 100.0; }
        }

        /// <summary>
        /// The state bits the card answers to S: 1 valve, 2 enabled, 4 bath dry.
        /// </summary>
        public int State
        {
            get { return _State; }
        }

        /// <summary>
        /// True if the heater is heating. Setting it sends ENABLE and raises <see cref="HeaterEnabledDisabled"/> when the card's state changes.
        /// </summary>
        public bool Enabled
        {
            get { return (_State & STATE_ENABLED) != 0; }
            set
            {
                lock (timerLock)
                {
                    try
                    {
                        m_Connection.SendLine(value ? "ENABLE 1" : "ENABLE 0");
                        UpdateState(m_Connection.SendLineGetLine("S"));
                    }
                    catch (TimeoutException)
                    {
                        TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                    }
                    catch (FormatException)
                    {
                        FormatErrorIncrement();
                    }
                }
            }
        }

        /// <summary>
        /// True if the card reports the bath dry.
        /// </summary>
        public bool DryWarn
        {
            get { return (_State & STATE_DRY) != 0; }
        }

        /// <summary>
        /// True if the card reports its valve bit.
        /// </summary>
        public bool FlowWarn
        {
            get { return (_State & STATE_VALVE) != 0; }
        }

        /// <summary>
        /// True while the card answers with the bath temperature.
        /// </summary>
        public bool BathConnected
        {
            get { return _Connected; }
        }

        /// <summary>
        /// True while the card answers with the heater temperature.
        /// </summary>
        public bool HeaterConnected
        {
            get { return _Connected; }
        }

        /// <summary>
        /// The highest temperature the heater may reach, in degrees Celsius (HEATMAX).
        /// </summary>
        public double MaxTemperature
        {
            get { return _MaxTemperature / 100.0; }
            set { SendValue(ref _MaxTemperature, value * 100, "HEATMAX"); }
        }

        /// <summary>
        /// The most the bath may lose to the room, in degrees Celsius (MAX).
        /// </summary>
        public double MaxLoss
        {
            get { return _MaxLoss / 100.0; }
            set { SendValue(ref _MaxLoss, value * 100, "MAX"); }
        }

        /// <summary>
        /// The time the liquid takes from the heater to the bath, in seconds (TUBE, in tenths of a second).
        /// </summary>
        public double TubeDelay
        {
            get { return _TubeDelay / 10.0; }
            set { SendValue(ref _TubeDelay, value * 10, "TUBE"); }
        }

        /// <summary>
        /// Calibrates the bath sensor: set it to the bath temperature measured by other means, in degrees Celsius (SCALE).
        /// Gives the last temperature so set, 0 when the calibration has been reset.
        /// </summary>
        public double Scale
        {
            get { return _Scale / 100.0; }
            set { SendValue(ref _Scale, value * 100, "SCALE"); }
        }

        /// <summary>
        /// The gains of the heater loop (HP, HI, HD).
        /// </summary>
        public PID_t HeaterGain
        {
            get { return _HeaterGain; }
            set
            {
                SendValue(ref _HeaterGain.Proportional, value.Proportional, "HP");
                SendValue(ref _HeaterGain.Integral, value.Integral, "HI");
                SendValue(ref _HeaterGain.Differential, value.Differential, "HD");
            }
        }

        /// <summary>
        /// The gains of the bath loop (BP, BI, BD).
        /// </summary>
        public PID_t BathGain
        {
            get { return _BathGain; }
            set
            {
                SendValue(ref _BathGain.Proportional, value.Proportional, "BP");
                SendValue(ref _BathGain.Integral, value.Integral, "BI");
                SendValue(ref _BathGain.Differential, value.Differential, "BD");
            }
        }

        /// <summary>
        /// The card type (<see cref="SubType_t"/>, 1200 for TYPE 12). Setting it sends TYPE.
        /// </summary>
        public override ushort Type
        {
            get { return m_Type; }
            set
            {
                try
                {
                    m_Connection.SendLine("TYPE " + (value / 100.0).ToString(new CultureInfo("en-US")));
                    m_Type = value;
                }
                catch (TimeoutException)
                {
                    TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                }
                NotifyPropertyChanged("Type");
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after every reading of the card.
        /// </summary>
        public event EventHandler<EventArgs> NewValues;

        /// <summary>
        /// Raised when the heater is enabled or disabled, from here or on the card.
        /// </summary>
        public event EventHandler<HeaterStateEventArgs> HeaterEnabledDisabled;

        #endregion

        #region Methods

        /// <summary>
        /// Downloads all the values from the card.
        /// </summary>
        public override void Talk2Card()
        {
            UpdateType(); //Read/Write

            UpdateVersion(); //Read Only

            UpdateID(); //Read Only

            UpdateDescription(); //Read/Write

            UpdateTargetTemperature(); //Read/Write

            UpdateMaxTemperature(); //Read/Write

            UpdateMaxLoss(); //Read/Write

            UpdateTubeDelay(); //Read/Write

            UpdateHeaterGain(); //Read/Write

            UpdateBathGain(); //Read/Write

            VolitileInfo(); //Read Only
        }

        /// <summary>
        /// Resets the calibration of the bath sensor (SCALE without a temperature).
        /// </summary>
        public void SetResetScale()
        {
            try
            {
                m_Connection.SendLine("SCALE");
                _Scale = 0;
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            NotifyPropertyChanged("Scale");
        }

        /// <summary>
        /// Converts a temperature from <paramref name="units"/> to the user's units (<see cref="Core.HUnits"/>).
        /// </summary>
        public double ConvertTempFrom(double value, HeaterUnits units)
        {
            return UnitConvert.Temperature(units, Core.HUnits, value);
        }

        /// <summary>
        /// The readings kept, oldest first: at most <see cref="Core.HeaterHistory"/>.
        /// </summary>
        public HeaterPoint[] GetHistory()
        {
            lock (_History)
            {
                return _History.ToArray();
            }
        }

        /// <summary>
        /// True if the card timer has been disabled for external purposes.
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

                if (_Connected)
                {
                    lock (_History)
                    {
                        _History.Enqueue(new HeaterPoint(DateTime.Now, _BathTemp, _HeaterTemp, _HeaterTarget));
                        while (_History.Count > Core.HeaterHistory)
                        {
                            _History.Dequeue();
                        }
                    }
                }

                if (this.NewValues != null)
                    this.NewValues(this, new EventArgs());
            }
        }

        #endregion

        #region Property Update Methods

        /// <summary>
        /// Reads the temperatures (TEMP: heater target, heater, bath) and the state (S).
        /// </summary>
        private void VolitileInfo()
        {
            try
            {
                string[] temps = m_Connection.SendLineGetLineVolitile("TEMP").Split('\t');
                string state = m_Connection.SendLineGetLineVolitile("S");

                Reading(ref _HeaterTarget, temps[0], "HeaterTarget");
                Reading(ref _HeaterTemp, temps[1], "HeaterTemp");
                Reading(ref _BathTemp, temps[2], "BathTemp");
                UpdateState(state);
                _Connected = true;
            }
            catch (TimeoutException)
            {
                _Connected = false;
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                _Connected = false;
                FormatErrorIncrement();
            }
        }

        private void Reading(ref int field, string answer, string property)
        {
            int value = TypeConvert.FromStringTo<int>(answer);
            if (field != value)
            {
                field = value;
                NotifyPropertyChanged(property);
            }
        }

        /// <summary>
        /// Takes the state bits the card answered to S; raises <see cref="HeaterEnabledDisabled"/> if the heater was enabled or disabled.
        /// </summary>
        private void UpdateState(string answer)
        {
            bool enabled = Enabled;
            int state = _State;
            Reading(ref _State, answer, "State");
            if (state != _State)
            {
                NotifyPropertyChanged("Enabled");
                NotifyPropertyChanged("DryWarn");
                NotifyPropertyChanged("FlowWarn");
            }
            if (enabled != Enabled && HeaterEnabledDisabled != null)
            {
                HeaterEnabledDisabled(this, new HeaterStateEventArgs(Enabled));
            }
        }

        private void UpdateType()
        {
            try
            {
                m_Type = UnitConvert.Card2SystemType(m_Connection.SendLineGetDouble("TYPE"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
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

        private void UpdateDescription()
        {
            Update(ref m_Description, "DESC");
        }

        private void UpdateTargetTemperature()
        {
            Update(ref _TargetTemperature, "TARGET");
        }

        private void UpdateMaxTemperature()
        {
            Update(ref _MaxTemperature, "HEATMAX");
        }

        private void UpdateMaxLoss()
        {
            Update(ref _MaxLoss, "MAX");
        }

        private void UpdateTubeDelay()
        {
            Update(ref _TubeDelay, "TUBE");
        }

        private void UpdateHeaterGain()
        {
            Update(ref _HeaterGain.Proportional, "HP");
            Update(ref _HeaterGain.Integral, "HI");
            Update(ref _HeaterGain.Differential, "HD");
        }

        private void UpdateBathGain()
        {
            Update(ref _BathGain.Proportional, "BP");
            Update(ref _BathGain.Integral, "BI");
            Update(ref _BathGain.Differential, "BD");
        }

        /// <summary>
        /// Stores <paramref name="value"/> (rounded) in <paramref name="field"/> and sends "<paramref name="cmd"/> value";
        /// the property that calls it is notified.
        /// </summary>
        private void SendValue(ref int field, double value, string cmd, [CallerMemberName] string caller = "")
        {
            try
            {
                field = Convert.ToInt32(value);
                m_Connection.SendLine(cmd + " " + field.ToString(new CultureInfo("en-US")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(caller);
            }
            NotifyPropertyChanged(caller);
        }

        #endregion
    }
}
