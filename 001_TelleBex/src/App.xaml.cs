using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using Obvavia.LLII_Core;
using Obvavia.LLII_Server;
using TelleBex.Backend;
using TelleBex.Server;

namespace TelleBex
{
    /// <summary>
    /// The program. Its start: the log and the saved settings, the splash, the card search (with the firmware
    /// update, and the choice of Retry, Demo or Close when no card is found) on a background thread, then the
    /// main windows with the cards on the UI thread. It ends when a main window closes (MainWindow.Window_Closing:
    /// <see cref="LL2Control.Close"/>, <see cref="Core.Close"/>).
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Days a log file is kept.
        /// </summary>
        private const int LOG_DAYS = 30;

        /// <summary>
        /// Heater readings kept for the graphs: an hour, the heater cards reading twice a second.
        /// </summary>
        private const int HEATER_HISTORY = 7200;

        public static App Instance { get; private set; }

        /// <summary>
        /// The texts of the resources have changed: the controls that copied them read them again.
        /// </summary>
        public event EventHandler LanguageChangedEvent;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Instance = this;

            // 1. The log, and the settings saved when the program last closed
            Core.LogDirectory = Path.Combine(Path.GetDirectoryName(LL2Settings.FilePath), "Logs");
            Core.ExceptionDirectory = Path.Combine(Path.GetDirectoryName(LL2Settings.FilePath), "Exceptions");
            Directory.CreateDirectory(Core.LogDirectory);
            Directory.CreateDirectory(Core.ExceptionDirectory);
            Core.DeleteOldLogs(LOG_DAYS);
            Core.StartNewLog();
            Core.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Core.Log("TelleBex " + Core.Version + ", LLII_Core " + Core.CoreVersion());

            LL2Settings settings = LL2Control.Settings;
            Core.MUnits = settings.MotionUnits;
            Core.HUnits = settings.HeaterUnits;
            Core.AutoZeroFollow = settings.AutoZeroFollow;
            Core.HeaterHistory = HEATER_HISTORY;
            Core.Log(settings.ToString());

            // An exception nothing catches ends the program; its log is kept in the exception directory
            DispatcherUnhandledException += (s, args) => Core.LogIsException(args.Exception);

            // 2. The splash shows the search; the search waits on the splash's buttons, so it runs beside the UI
            WinSplash splash = new WinSplash();
            splash.Show();
            Task.Factory.StartNew(() => FindCards(splash)).ContinueWith(
                t => Dispatcher.BeginInvoke(new Action(() => { throw t.Exception; })),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Searches the ports for cards and opens the main windows with them.
        /// </summary>
        private void FindCards(WinSplash splash)
        {
            bool checkUpdates = true;
            while (true)
            {
                Core.SearchAll(checkUpdates);
                if (Core.UpdateNeeded())
                {
                    // Cards that need new firmware are left closed for the update; then all are searched again
                    splash.StartUpdate(Core.Update());
                    splash.WhileUpdating();
                    Core.DisposeCards();
                    checkUpdates = false;
                    continue;
                }
                if (Core.Cards.Count > 0)
                {
                    break;
                }
                // No card: Retry searches again, Demo goes on with the demo cards, Close ends the program
                if (!splash.NoCards())
                {
                    Core.PopulateDemo();
                    break;
                }
                checkUpdates = true;
            }

            // 3. The main windows, as they were saved, on the UI thread; the splash closes with the first
            Dispatcher.Invoke(new Action(() =>
            {
                LL2Control.CheckCondenserOnly();
                LL2Control.CheckSauronTurretOnly();
                LL2Control.Settings.WindowsControl.StartWindows();
            }));

            // 4. The command server for other programs, on its default port; it stops when Core closes
            LL2Server server = new LL2Server(new ServerOptions());
            try
            {
                server.Start();
                Core.Closing += server.Stop;
            }
            catch (SocketException e)
            {
                // Another program has the port: TelleBex runs on without the server
                Core.Log("Command server not started: " + e.Message);
            }
        }
    }
}
