#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Obvavia.Update.Update;
using Obvavia.Update.Util;

#endregion

namespace Obvavia.Update
{
    /// <summary>
    /// The cards found with firmware older than the firmware shipped with the program (<see cref="FileManager"/>).
    /// <see cref="Start"/> programs them one at a time in the order of <see cref="UpdaterStates"/>: the ACC CAN boards,
    /// then the PPLs, then the cards.
    /// </summary>
    public class Updater : INotifyPropertyChanged
    {
        #region Variables

        private static readonly Dictionary<UpdateFamily, ErrorCode> FILENOTLOADED = new Dictionary<UpdateFamily, ErrorCode>
        {
            { UpdateFamily.H8, ErrorCode.H8FileNotLoaded },
            { UpdateFamily.ST, ErrorCode.STFileNotLoaded },
            { UpdateFamily.PPL, ErrorCode.PPLFileNotLoaded },
            { UpdateFamily.AccCan, ErrorCode.AccCanFileNotLoaded }
        };

        private readonly FileManager _Manager;
        private readonly List<UpdateCard> _Cards = new List<UpdateCard>();
        private readonly List<UpdateError> _Errors = new List<UpdateError>();
        private int _Done;
        private double _Progress;
        private string _Status;

        #endregion

        #region Constructors

        public Updater()
        {
            _Manager = new FileManager();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Progress of the whole update, 0 to 100.
        /// </summary>
        public double Progress
        {
            get { return _Progress; }
            private set
            {
                _Progress = value;
                NotifyPropertyChanged("Progress");
            }
        }

        /// <summary>
        /// What the update is doing.
        /// </summary>
        public string Status
        {
            get { return _Status; }
            private set
            {
                _Status = value;
                NotifyPropertyChanged("Status");
            }
        }

        /// <summary>
        /// The errors of the cards that failed to update.
        /// </summary>
        public List<UpdateError> Errors
        {
            get { return _Errors; }
        }

        #endregion

        #region Event Raiser

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public event EventHandler<PowerCycleNeededEventArgs> PowerCycleNeeded;
        public event EventHandler<UpdaterCompleteEventArgs> Complete;

        /// <summary>
        /// A card starts updating; the line is the <see cref="Status"/>.
        /// </summary>
        public event EventHandler<LogEventArgs> Updating;

        #endregion

        #region Public Methods

        /// <summary>
        /// Queues the card when the firmware shipped for its type is newer than its version.
        /// </summary>
        public void AddCard(string port, int baud, DeviceType type, double version)
        {
            if (!NeedsUpdating(type, version))
                return;
            lock (_Cards)
                _Cards.Add(new UpdateCard(port, baud, type, version));
        }

        /// <summary>
        /// Number of cards queued.
        /// </summary>
        public int Count()
        {
            lock (_Cards)
                return _Cards.Count;
        }

        /// <summary>
        /// Version of the newest firmware shipped for the type, 0 when none ships.
        /// </summary>
        public double LatestVersion(DeviceType type)
        {
            return _Manager.LatestVersion(type);
        }

        /// <summary>
        /// Whether firmware newer than the version ships for the type. Versions are compared to two decimals, as the
        /// finder reads them as float.
        /// </summary>
        public bool NeedsUpdating(DeviceType type, double version)
        {
            return Math.Round(version, 2) < Math.Round(LatestVersion(type), 2);
        }

        /// <summary>
        /// Updates the queued cards in the background; <see cref="Complete"/> is raised at the end.
        /// </summary>
        public void Start()
        {
            Task.Factory.StartNew(() => Run());
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("<Updater>\r");
            lock (_Cards)
            {
                foreach (UpdateCard card in _Cards)
                    builder.AppendFormat("\t<{0} port='{1}' baud='{2}' version='{3}'/>\r", card.Type, card.Port, card.Baud, card.Version.To_US_String());
            }
            builder.Append("</Updater>");
            return builder.ToString();
        }

        #endregion

        #region Private Methods

        private void Run()
        {
            _Errors.Clear();
            _Done = 0;
            Progress = 0;

            UpdateFamilies(UpdateFamily.AccCan);
            UpdateFamilies(UpdateFamily.PPL);
            UpdateFamilies(UpdateFamily.H8, UpdateFamily.ST);

            Progress = 100;
            Status = "Finished";
            if (Complete != null)
                Complete(this, new UpdaterCompleteEventArgs(_Errors));
        }

        /// <summary>
        /// Updates the queued cards of the families one after the other.
        /// </summary>
        private void UpdateFamilies(params UpdateFamily[] families)
        {
            List<UpdateCard> cards;
            lock (_Cards)
                cards = _Cards.Where(c => families.Contains(c.Type.ToUpdateFamily().Family)).ToList();

            foreach (UpdateCard card in cards)
            {
                Status = String.Format("Updating {0} on {1} ({2} of {3})", card.Type, card.Port, _Done + 1, Count());
                if (Updating != null)
                    Updating(this, new LogEventArgs(Status));

                UpdateHardware hardware = CreateHardware(card);
                if (hardware != null)
                {
                    using (ManualResetEvent complete = new ManualResetEvent(false))
                    {
                        hardware.ProgressChanged += (s, e) => Progress = (_Done + (double)e.Compleate / e.Total) * 100 / Count();
                        hardware.PowerCycleNeeded += (s, e) =>
                        {
                            Status = "Power cycle the card on " + e.Port;
                            if (PowerCycleNeeded != null)
                                PowerCycleNeeded(this, e);
                        };
                        hardware.Complete += (s, e) => complete.Set();
                        hardware.Start();
                        complete.WaitOne();
                    }
                    _Errors.AddRange(hardware.Errors);
                }
                _Done++;
                Progress = _Done * 100.0 / Count();
            }
        }

        /// <summary>
        /// The programmer of the card's family with the newest shipped file, or null with an error when that file does not load.
        /// </summary>
        private UpdateHardware CreateHardware(UpdateCard card)
        {
            UpdateFamily family = card.Type.ToUpdateFamily().Family;
            IUpdateFile file = _Manager.GetLatestFile(card.Type);
            if (file == null || !file.Loaded)
            {
                UpdateError error = new UpdateError(FILENOTLOADED[family], file == null ? null : file.Name + ": " + file.Error);
                error.Port = card.Port;
                _Errors.Add(error);
                return null;
            }

            SerialPort port = new SerialPort(card.Port, card.Baud);
            port.NewLine = "\r";
            port.ReadTimeout = 500;
            switch (family)
            {
                case UpdateFamily.H8:
                    return new UpdateH8(port, (A20File)file, card.Version);
                case UpdateFamily.PPL:
                    return new UpdatePPL(port, file, card.Version);
                case UpdateFamily.AccCan:
                    return new UpdateAccCan(port, file, card.Version);
                default:
                    return new UpdateSTM32(port, file, card.Version);
            }
        }

        #endregion

        /// <summary>
        /// A card queued for updating, as the finder found it.
        /// </summary>
        private class UpdateCard
        {
            public UpdateCard(string port, int baud, DeviceType type, double version)
            {
                Port = port;
                Baud = baud;
                Type = type;
                Version = version;
            }

            public string Port { get; private set; }
            public int Baud { get; private set; }
            public DeviceType Type { get; private set; }
            public double Version { get; private set; }
        }
    }
}
