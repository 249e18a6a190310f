using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A StAmp II stimulus and amplifier card. Each channel has an amplifier (pre-gain, main gain, high-pass and
    /// low-pass filters, resistance test) and a stimulus (trigger source, edge and duration, DAC value and source,
    /// current or voltage); the amplifier is switched to one of the stations.
    /// <para />
    /// The Get methods ask the card, so a value the card refused is not read back.
    /// </summary>
    public class StAmp2Card : Card
    {
        #region Fields

        /// <summary>
        /// The channels of a card that does not say how many it has.
        /// </summary>
        private const ushort DEFAULT_CHANNELS = 4;

        private ushort m_Station;

        private ushort m_Channels = DEFAULT_CHANNELS;

        private Amp_t[] m_Amps;

        private Stim_t[] m_Stims;

        private List<ushort> m_HPFreqs = new List<ushort>();

        private List<ushort> m_LPFreqs = new List<ushort>();

        #endregion

        #region Constructors

        /// <summary>
        /// A StAmp II card on <paramref name="connection"/>; its values are downloaded at once.
        /// </summary>
        /// <param name="connection">The connection the card is on</param>
        public StAmp2Card(IConnection connection) : base(connection)
        {
            Talk2Card();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The station the amplifier is switched to: 0 to 3, or 4 for the empty station.
        /// </summary>
        public ushort Station
        {
            get { return m_Station; }
            set
            {
                SendLine("STATION " + value.ToString(new CultureInfo("en-US")));
                UpdateStation();
            }
        }

        /// <summary>
        /// How many channels the card has.
        /// </summary>
        public ushort Channels
        {
            get { return m_Channels; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Downloads the card's identity, station and filter tables.
        /// </summary>
        public override void Talk2Card()
        {
            UpdateType();
            UpdateVersion();
            UpdateDescription();
            UpdateStation();
            UpdateChannels();

            m_Amps = new Amp_t[m_Channels];
            m_Stims = new Stim_t[m_Channels];
            for (int i = 0; i < m_Channels; i++)
            {
                m_Amps[i].m_Resistance = double.NaN;
            }

            m_HPFreqs = GetTable("HPF");
            m_LPFreqs = GetTable("LPF");
        }

        #region Amplifier

        /// <summary>
        /// The main gain of channel <paramref name="ch"/>: 0, 1, 2, 5, 10, 20, 50 or 100.
        /// </summary>
        public ushort GetMainGain(ushort ch)
        {
            Update(ref m_Amps[ch].m_MainGain, "GAIN " + ch);
            return m_Amps[ch].m_MainGain;
        }

        /// <summary>
        /// Sets the main gain of channel <paramref name="ch"/>; the card refuses a gain out of its table.
        /// </summary>
        public void SetMainGain(ushort ch, ushort gain)
        {
            SendLine("GAIN " + ch + " " + gain);
        }

        /// <summary>
        /// The pre-gain of channel <paramref name="ch"/>: 10 or 100.
        /// </summary>
        public ushort GetPreGain(ushort ch)
        {
            Update(ref m_Amps[ch].m_PreGain, "PREGAIN " + ch);
            return m_Amps[ch].m_PreGain;
        }

        /// <summary>
        /// Sets the pre-gain of channel <paramref name="ch"/>; the card refuses a gain other than 10 or 100.
        /// </summary>
        public void SetPreGain(ushort ch, ushort gain)
        {
            SendLine("PREGAIN " + ch + " " + gain);
        }

        /// <summary>
        /// The high-pass frequencies the card has, in Hz.
        /// </summary>
        public List<ushort> GetHPFreq()
        {
            return m_HPFreqs;
        }

        /// <summary>
        /// The high-pass frequency of channel <paramref name="ch"/> in Hz.
        /// </summary>
        public ushort GetHPFreq(ushort ch)
        {
            Update(ref m_Amps[ch].m_HighPassFreq, "HP " + ch);
            return m_Amps[ch].m_HighPassFreq;
        }

        /// <summary>
        /// Sets the high-pass frequency of channel <paramref name="ch"/>; the card takes the nearest of its table (<see cref="GetHPFreq()"/>).
        /// </summary>
        public void SetHPFreq(ushort ch, ushort freq)
        {
            SendLine("HP " + ch + " " + freq);
        }

        /// <summary>
        /// The low-pass frequencies the card has, in Hz.
        /// </summary>
        public List<ushort> GetLPFreq()
        {
            return m_LPFreqs;
        }

        /// <summary>
        /// The low-pass frequency of channel <paramref name="ch"/> in Hz.
        /// </summary>
        public ushort GetLPFreq(ushort ch)
        {
            Update(ref m_Amps[ch].m_LowPassFreq, "LP " + ch);
            return m_Amps[ch].m_LowPassFreq;
        }

        /// <summary>
        /// Sets the low-pass frequency of channel <paramref name="ch"/>; the card takes the nearest of its table (<see cref="GetLPFreq()"/>).
        /// </summary>
        public void SetLPFreq(ushort ch, ushort freq)
        {
            SendLine("LP " + ch + " " + freq);
        }

        /// <summary>
        /// Starts the resistance test of channel <paramref name="ch"/>; a resistance the card answers is kept for <see cref="PrintResistance"/>.
        /// </summary>
        public void StartTest(ushort ch)
        {
            try
            {
                double resistance;
                if (double.TryParse(m_Connection.SendLineGetLine("RES " + ch), NumberStyles.Float, new CultureInfo("en-US"), out resistance))
                {
                    m_Amps[ch].m_Resistance = resistance;
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// The resistance the test of channel <paramref name="ch"/> found, or "N" when there is none.
        /// </summary>
        public string PrintResistance(ushort ch)
        {
            if (double.IsNaN(m_Amps[ch].m_Resistance))
            {
                return "N";
            }
            return m_Amps[ch].m_Resistance.ToString(new CultureInfo("en-US"));
        }

        #endregion

        #region Stimulus

        /// <summary>
        /// The internal DAC value of channel <paramref name="ch"/>.
        /// </summary>
        public double GetDacValue(ushort ch)
        {
            Update(ref m_Stims[ch].DACValue, "DAC " + ch);
            return m_Stims[ch].DACValue;
        }

        /// <summary>
        /// Sets the internal DAC value of channel <paramref name="ch"/>.
        /// </summary>
        public void SetDAC(ushort ch, double value)
        {
            SendLine("DAC " + ch + " " + value.ToString(new CultureInfo("en-US")));
        }

        /// <summary>
        /// Where the stimulus of channel <paramref name="ch"/> comes from.
        /// </summary>
        public DAC_Source_t GetDACSource(ushort ch)
        {
            ushort source = (ushort)m_Stims[ch].Source;
            Update(ref source, "SOURCE " + ch);
            m_Stims[ch].Source = (DAC_Source_t)source;
            return m_Stims[ch].Source;
        }

        /// <summary>
        /// Sets where the stimulus of channel <paramref name="ch"/> comes from.
        /// </summary>
        public void SetDACSource(ushort ch, DAC_Source_t source)
        {
            SendLine("SOURCE " + ch + " " + (ushort)source);
        }

        /// <summary>
        /// True if channel <paramref name="ch"/> stimulates with a current, false with a voltage.
        /// </summary>
        public bool GetCurrentNotVoltage(ushort ch)
        {
            Update(ref m_Stims[ch].CurrentNVoltage, "CURRENT " + ch);
            return m_Stims[ch].CurrentNVoltage;
        }

        /// <summary>
        /// Makes channel <paramref name="ch"/> stimulate with a current (true) or a voltage (false).
        /// </summary>
        public void SetCurrentNotVoltage(ushort ch, bool current)
        {
            SendLine("CURRENT " + ch + (current ? " 1" : " 0"));
        }

        #endregion

        #region Trigger

        /// <summary>
        /// Sets what triggers the stimulus of channel <paramref name="ch"/>, on which edge, and how long it lasts.
        /// </summary>
        public void SetTrigger(ushort ch, TrigSource_t source, Edge_t edge, ushort duration)
        {
            SendLine("TRIGGER " + ch + " " + Letter(source) + " " + Letter(edge) + " " + duration);
        }

        /// <summary>
        /// What triggers the stimulus of channel <paramref name="ch"/>.
        /// </summary>
        public TrigSource_t GetTriggerSource(ushort ch)
        {
            UpdateTrigger(ch);
            return m_Stims[ch].TrigSource;
        }

        /// <summary>
        /// The edge that triggers the stimulus of channel <paramref name="ch"/>.
        /// </summary>
        public Edge_t GetEdge(ushort ch)
        {
            UpdateTrigger(ch);
            return m_Stims[ch].Edge;
        }

        /// <summary>
        /// How long the stimulus of channel <paramref name="ch"/> lasts.
        /// </summary>
        public ushort GetDuration(ushort ch)
        {
            UpdateTrigger(ch);
            return m_Stims[ch].Duration;
        }

        #endregion

        #region Property Update Methods

        private void UpdateType()
        {
            double type = m_Type / 100.0;
            Update(ref type, "TYPE");
            m_Type = UnitConvert.Card2SystemType(type);
        }

        private void UpdateVersion()
        {
            Update(ref m_Version, "VER");
        }

        private void UpdateDescription()
        {
            Update(ref m_Description, "DESC");
        }

        private void UpdateStation()
        {
            Update(ref m_Station, "STATION");
        }

        private void UpdateChannels()
        {
            Update(ref m_Channels, "CHANNELS");
        }

        /// <summary>
        /// Reads "source edge duration" of channel <paramref name="ch"/>, source and edge as the letters of their descriptions.
        /// </summary>
        private void UpdateTrigger(ushort ch)
        {
            try
            {
                string[] trigger = m_Connection.SendLineGetLine("TRIGGER " + ch).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (trigger.Length != 3)
                {
                    throw new FormatException("TRIGGER " + ch + ": " + string.Join(" ", trigger));
                }
                m_Stims[ch].TrigSource = FromLetter<TrigSource_t>(trigger[0]);
                m_Stims[ch].Edge = FromLetter<Edge_t>(trigger[1]);
                m_Stims[ch].Duration = TypeConvert.FromStringTo<ushort>(trigger[2]);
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

        #endregion

        #region Local Functions

        /// <summary>
        /// Sends a set; a timeout is counted under the caller's name.
        /// </summary>
        private void SendLine(string line, [CallerMemberName] string caller = "")
        {
            try
            {
                m_Connection.SendLine(line);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(caller);
            }
        }

        /// <summary>
        /// Reads a filter table, "<paramref name="cmd"/> i" for i = 0, 1, … until the card answers -1.
        /// </summary>
        private List<ushort> GetTable(string cmd)
        {
            List<ushort> table = new List<ushort>();
            try
            {
                for (ushort i = 0; i < ushort.MaxValue; i++)
                {
                    int freq = TypeConvert.FromStringTo<int>(m_Connection.SendLineGetLine(cmd + " " + i));
                    if (freq < 0)
                    {
                        break;
                    }
                    table.Add((ushort)freq);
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
            return table;
        }

        /// <summary>
        /// The protocol letter of <paramref name="value"/>: the description of its member (an alias takes the one of the member it stands for).
        /// </summary>
        private static string Letter(Enum value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute letter = field.GetCustomAttribute<DescriptionAttribute>();
                if (letter != null && field.GetValue(null).Equals(value))
                {
                    return letter.Description;
                }
            }
            throw new ArgumentException("No protocol letter for " + value);
        }

        /// <summary>
        /// The member of <typeparamref name="T"/> whose description is <paramref name="letter"/>.
        /// </summary>
        private static T FromLetter<T>(string letter)
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute description = field.GetCustomAttribute<DescriptionAttribute>();
                if (description != null && description.Description == letter)
                {
                    return (T)field.GetValue(null);
                }
            }
            throw new FormatException("No " + typeof(T).Name + " for " + letter);
        }

        #endregion

        #endregion
    }
}
