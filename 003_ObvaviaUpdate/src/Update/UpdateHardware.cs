/*
 * Base class for serial-port firmware updaters. A subclass supplies InternalStart and
 * InternalWaitUntilPowerCycled, and this class supplies the shared progress counting, error
 * record, port helpers and finishing step. Start resets state and runs InternalStart on a worker
 * task, so callers learn the outcome only through the Complete event. Both subclasses end
 * InternalStart by calling ProcessResult, which restores backed-up settings, records the error,
 * may block for a power cycle, closes the port and raises Complete.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Obvavia.Update.Restore;
using Obvavia.Update.Util;
using Obvavia.Update.Enums;

#endregion

namespace Obvavia.Update.Update
{
    public abstract class UpdateHardware
    {
        #region Variables

        /// <summary>
        /// The report step is Total divided by this value, giving about a hundred reports per run.
        /// </summary>
        protected const int PROGRESS_REPORT_LIMITER = 100;

        protected uint _Total;
        protected uint _Compleate;
        /// <summary>
        /// Value of _Compleate at the last ProgressChanged, so each event can carry the increment
        /// since then.
        /// </summary>
        protected uint _LastReported;
        /// <summary>
        /// The step between reports and the _Compleate value at which the next report fires;
        /// SetTotal sets both.
        /// </summary>
        protected uint _ProgressReportFactor;
        protected uint _NextReportValue;

        /// <summary>
        /// Outcome of the current run, where null means success; the failing step sets it and
        /// ProcessResult reads it.
        /// </summary>
        protected UpdateError _Error;
        /// <summary>
        /// Errors with a recovery action, collected by ProcessResult; a run that ends without such
        /// an error empties the list.
        /// </summary>
        protected List<UpdateError> _Errors;

        protected DeviceType _Type;
        protected Backup _Restore;

        protected SerialPort _Port;
        /// <summary>
        /// The port name is copied at construction and stamped onto the error returned by Error.
        /// </summary>
        protected string _PortName;
        protected Files.IUpdateFile _File;

        protected double _OriginalVersion;

        #endregion

        #region Properties

        public bool ForceFail { get; set; }
        public bool PowerCycled { get; set; }
        public bool Checks { get; set; }

        /// <summary>
        /// The file must already be loaded. Its Total becomes the progress total, which a subclass
        /// may rescale after this constructor returns.
        /// </summary>
        public UpdateHardware(SerialPort port, Files.IUpdateFile file, double version)
        {
            Port = port;
			_PortName = port.PortName;
            File = file;
            this._OriginalVersion = version;

            if (!File.Loaded)
                throw new ArgumentException("File must be loaded");

            SetTotal(File.Total);

            _Errors = new List<UpdateError>();

            // Checks is on by default, so the subclasses verify the connected device before
            // programming.
            Checks = true;
        }

        public SerialPort Port
        {
            get { return _Port; }
            set { _Port = value; }
        }
        public Files.IUpdateFile File
        {
            get { return _File; }
            set { _File = value; }
        }
        public UInt32 Total
        {
            get { return _Total; }
        }
        public UInt32 Compleate
        {
            get { return _Compleate; }
        }
        public UpdateError Error
        {
            get
            {
                // Each read stamps the stored port name onto the error, so the caller can tell
                // which port failed.
                if (_Error != null)
					_Error.Port = _PortName;
                return _Error;
            }
        }
        public List<UpdateError> Errors
        {
            get { return _Errors; }
        }
        public double OriginalVersion
        {
            get { return _OriginalVersion; }
        }

        #endregion

        #region Event Raiser

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        /// <summary>
        /// Sends the increment since the previous report with the running and total counts; reports
        /// at 40 and then 60 give an increment of 20.
        /// </summary>
        protected void ReportProgressChanged()
        {
            if (ProgressChanged != null)
                ProgressChanged(this, new ProgressChangedEventArgs(_Compleate - _LastReported, _Compleate, _Total));
            _LastReported = _Compleate;
        }

        public event EventHandler<PowerCycleNeededEventArgs> PowerCycleNeeded;
        /// <summary>
        /// Raises the event and then blocks in WaitUntilPowerCycled until the subclass sees the
        /// device return, so the calling thread stops here.
        /// </summary>
        protected void OnPowerCycleNeeded()
        {
            if (PowerCycleNeeded != null)
                PowerCycleNeeded(this, new PowerCycleNeededEventArgs(Port.PortName, _Error));
            WaitUntilPowerCycled();
        }

        public event EventHandler<UpdateCompleteEventArgs> Complete;
        protected void OnComplete(UpdateCompleteEventArgs e)
        {
            if (Complete != null)
                Complete(this, e);
        }

        #endregion

        #region Private Progress Handler

        protected void SetTotal(UInt32 total)
        {
            _Total = total;
            _Compleate = 0;
            _LastReported = 0;

            // Integer division: a Total of 250 gives a step of 2, so reports fire at 2, 4, 6 and
            // so on. A Total under 100 gives a step of 0, and every line then reports.
            _ProgressReportFactor = _Total / PROGRESS_REPORT_LIMITER;
            _NextReportValue = _ProgressReportFactor;
        }
        protected void LineCompleate()
        {
            LineCompleate(1);
        }
        protected void LineCompleate(UInt32 add)
        {
            _Compleate += add;
            if (_Compleate >= _NextReportValue || _Compleate >= _Total)
            {
                ReportProgressChanged();
                _NextReportValue += _ProgressReportFactor;
            }
        }

        #endregion

        #region Abstract Stubs

        protected abstract void InternalStart();
        protected abstract void InternalWaitUntilPowerCycled();

        #endregion

        #region Public Methods

        public void Start()
        {
            _Error = null;
            PowerCycled = false;
            // Passing the current Total back in keeps any subclass-scaled total and zeroes the
            // counters for a rerun.
            SetTotal(Total);
            // Start returns at once, and the result arrives through Complete.
            Task.Factory.StartNew(() => InternalStart());
        }
        protected void OpenPort()
        {
            if (!Port.IsOpen)
                Port.Open();
            ClearPort();
        }
        /// <summary>
        /// Sends one W8KE line and reads one reply, ignoring a timeout or any other failure, then
        /// empties both buffers so the next exchange starts clean.
        /// </summary>
        protected void ClearPort()
        {
            try
            {
                Port.WriteLine("W8KE");
                Port.ReadLine();
            }
            catch
            {
            }
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
        }
        public void WaitUntilPowerCycled()
        {
            // PowerCycled is false while waiting and true afterwards, and ProcessResult checks it
            // to avoid asking for a second power cycle.
            PowerCycled = false;
            InternalWaitUntilPowerCycled();
            PowerCycled = true;
        }

        #endregion

        #region Protected Methods

        void Restore()
        {
            _Port.ReadTimeout = 1000;
            if (_Restore == null)
                return;

			// If the first attempt fails, the device is power cycled and the restore is tried once
			// more; a second failure replaces any earlier error with RestoreFailed.
			if (!_Restore.TryRestoreSettings())
			{
				OnPowerCycleNeeded();
				if (!_Restore.TryRestoreSettings())
					_Error = new UpdateError(Enums.ErrorCode.RestoreFailed);
            }
        }

        protected void ProcessResult()
        {
            System.Threading.Thread.Sleep(1000);
            Restore();
            // Marks the run as fully done without raising ProgressChanged.
            _Compleate = Total;
            // An error whose recovery is None is treated like success, and the list is cleared.
            if (_Error != null && _Error.Recovery != Recovery.None)
            {
                _Errors.Add(_Error);

                switch (Error.Recovery)
                {
                    case Recovery.FixSetup:
                    case Recovery.ForceReprogram:
                    case Recovery.Unknown:
                        break;

                    // PowerCycle and Reprogram both ask for a power cycle unless one already
                    // happened in this run; FixSetup, ForceReprogram and Unknown only record the
                    // error.
                    case Recovery.PowerCycle:
                        if (!PowerCycled)
                            OnPowerCycleNeeded();
                        break;

                    case Recovery.Reprogram:
                        if (!PowerCycled)
                            OnPowerCycleNeeded();
                        break;
                }
            }
            else
                _Errors.Clear();

            if (_Port.IsOpen)
				_Port.Close();
            // Complete carries the port, whether a power cycle happened and the final error, which
            // is null on success.
            OnComplete(new UpdateCompleteEventArgs(Port.PortName, PowerCycled, Error));
        }

        #endregion

        public override string ToString()
        {
            // Produces text such as <PPL port='COM3' version='1.5'/>, naming the file's device
            // type.
            return String.Format("<{0} port='{1}' version='{2}'/>", Enum.GetName(typeof(DeviceType), _File.Type), _Port.PortName, _OriginalVersion);
        }
    }
}
