/*
 * Pushes the latest firmware file for a chosen device type to a board over a selected serial port.
 * Window_Loaded fills the port list and keeps Program disabled until a port is picked.
 * btnProgram_Click opens the port, fetches the file from FileManager, wires the UpdateH8 events
 * and starts the update on a background task. Progress, power-cycle and completion events report
 * into the log control and the progress bar, and Complete closes the port. Static fields shared
 * across instances count open windows to start and stop the usage stopwatch.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using Obvavia.Update.Enums;
using Obvavia.Update.Files;
using Obvavia.Update.Update;
using Obvavia.Update.Util;
using System;
using System.Diagnostics;
using System.IO.Ports;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TelleBex.Windows
{
    /// <summary>
    /// Interaction logic for WinForce.xaml
    /// </summary>
    public partial class WinForce : Window
    {
        /// <summary>
        /// Shared by all open instances, as is m_NumWin below.
        /// </summary>
        private static Obvavia.LLII_Core.Util.PowerStopwatch m_StopWatch = new PowerStopwatch();
        private static int m_NumWin = 0;


        /// <summary>
        /// Replaced on every Program click; closed by _Updater_Complete, or right away when the
        /// device type is invalid.
        /// </summary>
        private SerialPort _Port;
        private UpdateH8 _Updater;
        private A20File _File;
        private FileManager _Manager;
        private bool _closed;

        /// <summary>
        /// Initialize the window.
        /// </summary>
        public WinForce()
        {
            InitializeComponent();
            if (WinForce.m_NumWin == 0)
            {
                Core.Closing += CloseUseage;
            }
            Interlocked.Increment(ref WinForce.m_NumWin);
            _Manager = new FileManager();
        }

        /// <summary>
        /// Starts Stopwatch when the window is loaded up and add all the ports into the combo box
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
            // Port names are read once at load, so ports added later appear only after the window
            // is reopened.
            foreach (string S in SerialPort.GetPortNames())
            {
                cboPorts.Items.Add(S);
            }
            // Stays disabled until cboPorts_SelectionChanged fires, so a port is chosen before
            // programming.
            btnProgram.IsEnabled = false;
            if (!m_StopWatch.IsRunning)
            {
                m_StopWatch.Start();
            }
        }

        /// <summary>
        /// Enable the program button, so that the button does not stay disabled until the window is reopened.
        /// </summary>
        private void cboPorts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnProgram.IsEnabled = true;
        }

        /// <summary>
        /// Make all the connectoins to the port and call update.h8
        /// </summary>
        private void btnProgram_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Core.Log("Force Programing");
                this.twlLog.AddLine(Application.Current.Resources["W_FRC_FrcPrg"].ToString(), new Boolean?(true));
                this.prgProgress.Value = 0;
                //open the port
                this._Port = new SerialPort(this.cboPorts.SelectedItem.ToString());
                // 9600 baud, no parity, one stop bit, a carriage-return line end and a 500 ms read
                // timeout; Open throws if the port is missing or in use, which lands in the catch
                // below.
                this._Port.BaudRate = 9600;
                this._Port.Parity = Parity.None;
                this._Port.StopBits = StopBits.One;
                this._Port.NewLine = "\r";
                this._Port.ReadTimeout = 500;
                this._Port.Open();
                this._File = null;
                // The type combo index picks the device: 0 MC4, 1 PatchC2, 2 PatchC8. Any other
                // index, including -1 for no selection, logs, closes the port and returns before
                // an updater is made.
                switch (cboType.SelectedIndex)
                {
                    case 0:
                        // The cast to A20File throws InvalidCastException if the manager returns
                        // another file type, and the catch logs it.
                        this._File = (A20File)_Manager.GetLatestFile(DeviceType.MC4);
                        break;
                    case 1:
                        this._File = (A20File)_Manager.GetLatestFile(DeviceType.PatchC2);
                        break;
                    case 2:
                        this._File = (A20File)_Manager.GetLatestFile(DeviceType.PatchC8);
                        break;
                    default:
                        Core.Log("Force Program Incorrect Type");
                        this.twlLog.AddLine(Application.Current.Resources["W_FRC_Incorrect"].ToString(), new Boolean?(true));
                        this._Port.Close();
                        return;
                }
                this._Updater = new UpdateH8(this._Port, this._File, 0.0);
                // Checks is set and all handlers are attached before Start, so no event is raised
                // before a handler exists.
                this._Updater.Checks = false;
                this._Updater.ProgressChanged += _Updater_ProgressChanged;
                this._Updater.PowerCycleNeeded += _Updater_PowerCycleNeeded;
                this._Updater.Complete += _Updater_Complete;
                // Start runs on a thread-pool task so the UI stays responsive, which means the
                // updater's events are raised off the UI thread.
                Task t = new Task(() =>
                {
                    this._Updater.Start();
                });
                t.Start();
            }
            catch (Exception ex)
            {
                // Covers failures before the task starts, such as no port selected or a port that
                // will not open; errors thrown inside the task do not reach this catch.
                Core.Log("Force Program Exception");
                Core.Log(ex.ToString());
                this.twlLog.AddLine("Exception", new Boolean?(true));
                this.twlLog.AddLine(ex.ToString(), new Boolean?(true));
            }
        }

        private void _Updater_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            prgProgress.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke moves the update to the UI thread; the float cast makes this a
                // fractional division, so 50 of 200 gives 25.0 percent.
                prgProgress.Value = e.Compleate / (float)e.Total * 100.0;
            });
        }

        private void _Updater_PowerCycleNeeded(object sender, PowerCycleNeededEventArgs e)
        {
            this.twlLog.AddLine(Application.Current.Resources["W_FRC_PwrCycle"].ToString(), new Boolean?(true));
        }

        private void _Updater_Complete(object sender, UpdateCompleteEventArgs e)
        {
            this.twlLog.AddLine(Application.Current.Resources["W_FRC_Compleate"].ToString(), new Boolean?(true));
            UpdateError Error = e.Error;
            // A null Error means success; otherwise the code, the message and any non-blank extra
            // detail are logged.
            if (Error != null)
            {
                this.twlLog.AddLine("Code: " + Error.Code.ToString(), new Boolean?(true));
                this.twlLog.AddLine("Message: " + Error.Message, new Boolean?(true));
                if (!string.IsNullOrWhiteSpace(Error.Extra))
                {
                    this.twlLog.AddLine("Extra: " + Error.Extra, new Boolean?(true));
                }
            }
            // The port is closed here whether or not the update failed.
            this._Port.Close();
        }

        /// <summary>
        /// stop the stopwatch.
        /// </summary>
        private static void CloseUseage()
        {
            m_StopWatch.Stop();
        }

        /// <summary>
        /// Stop the Window from useing the stopwatch.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The last window to close detaches from Core.Closing and stops the stopwatch itself.
            Interlocked.Decrement(ref m_NumWin);
            if (m_NumWin <= 0)
            {
                Core.Closing -= CloseUseage;
                CloseUseage();
            }
        }



        public bool WindowClosed()
        {
            return _closed;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _closed = true;
        }
    }
}
