using Obvavia.LLII_Core;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;

using TelleBex.Backend;
using TelleBex.Controller;
using TelleBex.Windows;


namespace TelleBex.UI_Classes
{
    /// <summary>
    /// What the menus (uC_MenuLinked) and a card's tab call: the base of the functions of each card type, and the
    /// actions of the menus that are about no one card.
    /// </summary>
    public abstract class MenuFunctions
    {
        #region Fields

        /// <summary>
        /// Milliseconds between two readings of the Xbox controller.
        /// </summary>
        private const int CONTROLLER_POLL_TIME = 50;

        private static WinSettings winSettings;
        private static WinFollow winFollow;
        private static WinForce winForce;
        private static WinReleaseNotes winReleaseNotes;
        private static WinTerminal winTerminal;

        /// <summary>
        /// The points stored by the user, for each motion card.
        /// </summary>
        private static Dictionary<IMotionCard, Obvavia.LLII_Core.StoredPoints> storedPoints = new Dictionary<IMotionCard, Obvavia.LLII_Core.StoredPoints>();

        /// <summary>
        /// The functions of the card whose tab was shown last.
        /// </summary>
        private static MenuFunctions selected;

        private static CancellationTokenSource controllerPoll;

        private WinStoredPoints winStoredPoints;

        #endregion

        #region Card

        /// <summary>
        /// The card these functions are for.
        /// </summary>
        public abstract Card GetCard();

        /// <summary>
        /// The card's tab is shown: the menus and the Xbox controller act on this card.
        /// </summary>
        public void Selected()
        {
            selected = this;
        }

        /// <summary>
        /// Asks for a new description of the card and stores it in the card.
        /// </summary>
        protected void RenameCard(Card card)
        {
            Tuple<string, bool?> name = WindowControl.InputDialog("Rename", "Please enter the new name", card.Description, InputDialog.InputType_t.STRING);
            if (name.Item2.GetValueOrDefault())
            {
                card.Description = name.Item1;
            }
        }

        /// <summary>
        /// Opens the list of the points stored for the card: a point is added at the card's position, gone to, deleted.
        /// </summary>
        protected void StoredPoints(IMotionCard card)
        {
            if (!storedPoints.ContainsKey(card))
            {
                storedPoints.Add(card, new Obvavia.LLII_Core.StoredPoints(card));
            }
            if (winStoredPoints == null || winStoredPoints.WindowClosed())
            {
                winStoredPoints = new WinStoredPoints();
            }
            winStoredPoints.Connect2Card(card, storedPoints[card]);
            winStoredPoints.Show();
            winStoredPoints.Activate();
        }

        /// <summary>
        /// Asks for a number.
        /// </summary>
        /// <returns>The number entered, null when cancelled.</returns>
        protected static double? NumberDialog(string title, string message, double value)
        {
            Tuple<string, bool?> input = WindowControl.InputDialog(title, message, value.ToString(), InputDialog.InputType_t.NUMERIC);
            if (input.Item2.GetValueOrDefault())
            {
                return Convert.ToDouble(input.Item1);
            }
            return null;
        }

        public static Visibility bool2Vis(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Windows

        /// <summary>
        /// Opens the settings of all cards.
        /// </summary>
        public static void Settings()
        {
            if (winSettings == null || winSettings.WindowClosed())
            {
                winSettings = new WinSettings();
            }
            winSettings.Show();
            winSettings.Activate();
        }

        /// <summary>
        /// Opens the settings at those of <paramref name="card"/>.
        /// </summary>
        public static void Settings(Card card)
        {
            Settings();
            winSettings.MoveToCard(card);
        }

        /// <summary>
        /// Opens the follow window: the cards that follow a stage, and the calibration.
        /// </summary>
        public static void Follow()
        {
            if (winFollow == null || winFollow.WindowClosed())
            {
                winFollow = new WinFollow();
            }
            winFollow.Show();
            winFollow.Activate();
        }

        /// <summary>
        /// Opens the window that programs a card whatever its firmware.
        /// </summary>
        public static void Force()
        {
            if (winForce == null || winForce.WindowClosed())
            {
                winForce = new WinForce();
            }
            winForce.Show();
            winForce.Activate();
        }

        /// <summary>
        /// Opens the terminal, which talks to a card chosen in it.
        /// </summary>
        public static void Terminal()
        {
            if (winTerminal == null || winTerminal.WindowClosed())
            {
                winTerminal = new WinTerminal();
            }
            winTerminal.Show();
            winTerminal.Activate();
        }

        /// <summary>
        /// Shows the release notes (the window closes itself when there are none).
        /// </summary>
        public static void ReleaseNotes()
        {
            if (winReleaseNotes == null || winReleaseNotes.WindowClosed())
            {
                winReleaseNotes = new WinReleaseNotes();
            }
            else
            {
                winReleaseNotes.Activate();
            }
        }

        public static void About()
        {
            MessageBox.Show("TelleBex " + Core.Version + " " + Properties.Settings.Default.VersionExtra + "\nLLII_Core " + Core.CoreVersion(),
                "About TelleBex", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Shows where the log is written.
        /// </summary>
        public static void LogPaths()
        {
            MessageBox.Show("Log file: " + Core.LogFilePath() + "\nLog folder: " + Core.LogDirectory,
                "Log File Path", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region Developer

        /// <summary>
        /// Writes the values of every card to the log.
        /// </summary>
        public static void Debug()
        {
            foreach (Card card in Core.Cards)
            {
                Core.Log(card.Port + ": " + card.ToString());
            }
        }

        /// <summary>
        /// Connects to each card again, as after too many timeouts, and shows which answered.
        /// </summary>
        public static void Connect()
        {
            string result = "";
            foreach (Card card in Core.Cards)
            {
                IConnection connection = card.GetConnection();
                connection.SetReconnecting(true);
                try
                {
                    result += card.Port + ": " + (connection.Reconnect() ? "connected" : "not connected") + "\n";
                }
                finally
                {
                    connection.SetReconnecting(false);
                }
            }
            Core.Log("Connect\n" + result);
            MessageBox.Show(result, "Connect", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Ends the program with an exception not caught.
        /// </summary>
        public static void Crash()
        {
            throw new Exception("Crash from the developer menu");
        }

        /// <summary>
        /// Starts, or stops, driving the second-generation motion card of the tab shown from an Xbox controller, with the
        /// mapping in M2ControllerMapping.xml beside the settings. Stops when no controller answers.
        /// </summary>
        public static void XBoxController()
        {
            if (controllerPoll != null)
            {
                controllerPoll.Cancel();
                controllerPoll = null;
                return;
            }
            CancellationTokenSource poll = controllerPoll = new CancellationTokenSource();
            Task.Factory.StartNew(() => PollController(poll), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Hands each state of the controller to the mapping for the card of the tab shown, until stopped or until no
        /// controller answers; a card left is stopped.
        /// </summary>
        private static void PollController(CancellationTokenSource poll)
        {
            Motion2Card card = null;
            try
            {
                M2ControllerMapping mapping = ControllerMapping();
                Obvavia.LLII_Core.Util.XInput.XBoxController controller = new Obvavia.LLII_Core.Util.XInput.XBoxController();
                while (!poll.IsCancellationRequested)
                {
                    if (!controller.Poll())
                    {
                        Core.Log("XBox Controller: no controller");
                        MessageBox.Show("No Xbox controller was found.", "XBox Controller", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;
                    }
                    Motion2Card shown = (selected as Motion2Functions)?.Card();
                    if (card != null && card != shown)
                    {
                        card.MoveVelocity(0, 0, 0, 0);
                    }
                    card = shown;
                    if (card != null)
                    {
                        mapping.Process(card, controller);
                    }
                    Thread.Sleep(CONTROLLER_POLL_TIME);
                }
            }
            catch (Exception e)
            {
                Core.Log("XBox Controller: " + e.ToString());
            }
            finally
            {
                try
                {
                    card?.MoveVelocity(0, 0, 0, 0);
                }
                catch (Exception e)
                {
                    Core.Log("XBox Controller: " + e.ToString());
                }
                Interlocked.CompareExchange(ref controllerPoll, null, poll);
            }
        }

        /// <summary>
        /// The mapping saved beside the settings; where there is none, the one shipped beside the program is copied there.
        /// </summary>
        private static M2ControllerMapping ControllerMapping()
        {
            string path = Path.Combine(Path.GetDirectoryName(LL2Settings.FilePath), "M2ControllerMapping.xml");
            if (!File.Exists(path))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "M2ControllerMapping.xml"), path);
            }
            using (FileStream file = File.OpenRead(path))
            {
                return (M2ControllerMapping)new XmlSerializer(typeof(M2ControllerMapping)).Deserialize(file);
            }
        }

        #endregion
    }
}
