using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// The base of every card: its connection, its identity, and the query and error-counting helpers the cards share.
    /// </summary>
    public abstract class Card : INotifyPropertyChanged, IDisposable, IComparable
    {
        #region Fields

        /// <summary>
        /// Timeouts in a row after which the connection is re-established.
        /// </summary>
        private const int MAX_TIMEOUTS = 5;

        /// <summary>
        /// The connection the card is talked to through.
        /// </summary>
        protected IConnection m_Connection;

        protected ushort m_Type;

        protected ushort m_SubType;

        protected string m_Description = "";

        protected byte m_ID;

        protected double m_Version;

        private int m_TimeOuts;

        private int m_FormatErrors;

        #endregion

        #region Constructors

        protected Card()
        {
        }

        protected Card(IConnection connection)
        {
            m_Connection = connection;
            m_Connection.TimeoutClear += ClearTimeOuts;
        }

        #endregion

        #region Properties

        /// <summary>
        /// How the first motion cards follow.
        /// </summary>
        public static FollowMode MotionCardFollowMode { get; set; }

        /// <summary>
        /// The port the card is on.
        /// </summary>
        public string Port
        {
            get { return m_Connection == null ? null : m_Connection.Port; }
        }

        /// <summary>
        /// The card type (see <see cref="SubType_t"/>).
        /// </summary>
        public virtual ushort Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                NotifyPropertyChanged("Type");
            }
        }

        public virtual ushort SubType
        {
            get { return m_SubType; }
            set
            {
                m_SubType = value;
                NotifyPropertyChanged("SubType");
            }
        }

        /// <summary>
        /// The description stored in the card; setting it sends DESC.
        /// </summary>
        public virtual string Description
        {
            get { return m_Description; }
            set
            {
                try
                {
                    m_Connection.SendLine("DESC " + value);
                    m_Description = value;
                }
                catch (TimeoutException)
                {
                    TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
                }
                NotifyPropertyChanged("Description");
            }
        }

        public virtual byte ID
        {
            get { return m_ID; }
        }

        /// <summary>
        /// Firmware version.
        /// </summary>
        public double Version
        {
            get { return m_Version; }
        }

        /// <summary>
        /// True once the card has been given to a window.
        /// </summary>
        public bool IsUsed { get; set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        public IConnection GetConnection()
        {
            return m_Connection;
        }

        /// <summary>
        /// Downloads all the values from the card.
        /// </summary>
        public virtual void Talk2Card()
        {
        }

        /// <summary>
        /// True if the card's polling is stopped.
        /// </summary>
        public virtual bool Paused()
        {
            return false;
        }

        /// <summary>
        /// Stops (true) or restarts (false) the card's polling.
        /// </summary>
        public virtual void PauseTick(bool pause)
        {
        }

        /// <summary>
        /// The card type number as the LinLab API knows it.
        /// </summary>
        public virtual ushort GetRawType()
        {
            return m_Type;
        }

        /// <summary>
        /// Sets the card back to 9600 baud, where the next search looks for it first.
        /// </summary>
        public virtual void Baud9k6()
        {
            try
            {
                m_Connection.SendLine("BAUD 96");
                m_Connection.Baud(9600);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
        }

        public void Close()
        {
            m_Connection.Close();
        }

        public virtual void Dispose()
        {
            m_Connection.TimeoutClear -= ClearTimeOuts;
            Close();
        }

        /// <summary>
        /// Orders cards by <see cref="Core.SubTypePriority"/> of their type.
        /// </summary>
        public int CompareTo(object obj)
        {
            Card card = obj as Card;
            if (card == null)
            {
                return -1;
            }
            return Core.SubTypePriority((SubType_t)Type).CompareTo(Core.SubTypePriority((SubType_t)card.Type));
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sends the query <paramref name="cmd"/>, parses the answer as a <typeparamref name="T"/> and stores it in <paramref name="field"/>.
        /// A changed value is notified under the caller's name less "Update" (UpdateTopSpeed notifies TopSpeed), or under the name given.
        /// A timeout or an answer that does not parse leaves the field as it was and is counted.
        /// </summary>
        protected void Update<T>(ref T field, string cmd, [CallerMemberName] string caller = "")
        {
            Update(ref field, cmd, m_Connection.SendLineGetLine, caller);
        }

        /// <summary>
        /// As <see cref="Update{T}(ref T, string, string)"/>, for a poll: the query is sent as a volatile line.
        /// </summary>
        protected void UpdateVolitile<T>(ref T field, string cmd, [CallerMemberName] string caller = "")
        {
            Update(ref field, cmd, m_Connection.SendLineGetLineVolitile, caller);
        }

        private void Update<T>(ref T field, string cmd, Func<string, string> send, string caller)
        {
            try
            {
                T value = TypeConvert.FromStringTo<T>(send(cmd));
                if (!EqualityComparer<T>.Default.Equals(field, value))
                {
                    field = value;
                    NotifyPropertyChanged(caller.StartsWith("Update") ? caller.Substring(6) : caller);
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(caller);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
            catch (InvalidCastException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Counts a timeout; after <see cref="MAX_TIMEOUTS"/> in a row the connection is re-established.
        /// </summary>
        /// <param name="method">Where it timed out</param>
        protected void TimeOutIncrement(string method)
        {
            Core.Log(Port + ": Timeout in " + method);
            if (Interlocked.Increment(ref m_TimeOuts) < MAX_TIMEOUTS || m_Connection.Reconnecting())
            {
                return;
            }
            m_Connection.SetReconnecting(true);
            try
            {
                if (m_Connection.Reconnect())
                {
                    m_TimeOuts = 0;
                }
            }
            finally
            {
                m_Connection.SetReconnecting(false);
            }
        }

        /// <summary>
        /// Counts an answer that could not be read.
        /// </summary>
        protected void FormatErrorIncrement()
        {
            Core.Log(Port + ": Format error " + Interlocked.Increment(ref m_FormatErrors));
        }

        /// <summary>
        /// The card's values, as the developer menu's Debug Output logs them.
        /// </summary>
        public override string ToString()
        {
            return PropertyStringOutput();
        }

        /// <summary>
        /// Lists the card's public properties and their values, except those marked <see cref="DoNotPrintAttribute"/>.
        /// </summary>
        protected string PropertyStringOutput()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(GetType().Name + " " + Port);
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(DoNotPrintAttribute), true))
                {
                    continue;
                }
                try
                {
                    sb.AppendLine(property.Name + ": " + property.GetValue(this, null));
                }
                catch (TargetInvocationException)
                {
                }
            }
            return sb.ToString();
        }

        private void ClearTimeOuts()
        {
            m_TimeOuts = 0;
        }

        #endregion
    }
}
