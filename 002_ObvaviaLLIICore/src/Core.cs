/*
 * Holds program-wide static state behind a single class. It keeps the card list, filled either by
 * the finder (which also returns the updater) or by PopulateDemo, and offers queries and claiming
 * of cards by port. It also manages logging through Trace to a time-named file, motion and heater
 * unit settings that raise events on change, a shutdown sequence that other threads can wait on,
 * and a subtype ordering table. LogDirectory must be set before StartNewLog, and StartNewLog must
 * run before LogIsException. _Cards must be a list, from SearchAll or DisposeCards, before
 * PopulateDemo or the card queries are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using Obvavia.LLII_Core.Util;
using System.Reflection;
using System.Threading;

using System.Threading.Tasks;
using System.IO;
using Obvavia.LLII_Core.Find;
using Obvavia.Update;
using System.Security.Cryptography;

namespace Obvavia.LLII_Core
{
    public class Core
    {
        private static object _LogLock=new object();

        private static string _LogDirectory;

        private static string _LogPath;

        /// <summary>
        /// Null until SearchAll or DisposeCards assigns it. Has, Count and DisposeCards tolerate
        /// null; the other members do not.
        /// </summary>
        private static List<Card> _Cards;

        private static MotionUnits _MotionUnits;

        private static HeaterUnits _HeaterUnits;
        
        private static Updater _Updater;

        private static bool _DevMode=false;

        private static bool _Demo;

        [DllImport("user32.dll", SetLastError = false)]
        public static extern int MessageBox(
        int hWnd,
        string text,
        string caption,
        uint type);

        #region Cards

        public static List<Card> Cards
        {
            get { return _Cards; }
        }

        /// <summary>
        /// Works in two passes. The first pass decides what to hide, and the second copies
        /// everything else. For example, if both UMS and BRAIN_CONTROL cards are present, only the
        /// UMS card is shown; a CONDENSER card hides IBSC cards the same way.
        /// </summary>
        public static List<Card> CardsForDisplay
        {
            get
            {
                List<Card> display = new List<Card>();
                bool hideBrainControl = false;
                bool hideIbsc = false;

                foreach (Card card in _Cards)
                {
                    if (card.Type == CardType_t.UMS || card.Type == CardType_t.SLICE_SCOPE_2) hideBrainControl = true;
                    if (card.Type == CardType_t.CONDENSER) hideIbsc = true;
                }
                foreach (Card card in _Cards)
                {
                    if ((card.Type == CardType_t.BRAIN_CONTROL && hideBrainControl) || (card.Type == CardType_t.IBSC && hideIbsc)) { }
                    else display.Add(card);
                }
                return display;
            }
        }

        /// <summary>
        /// Each existing card is disposed, then the field is replaced with an empty list, so it is
        /// never null after this call.
        /// </summary>
        public static void DisposeCards()
        {
            if (Cards != null)
            {
                foreach(var card in _Cards)
                {
                    card.Dispose();
                }
            }
            _Cards = new List<Card>();
        }

        /// <summary>
        /// Replaces both the card list and the updater with the finder's result. The previous cards
        /// are not disposed here.
        /// </summary>
        public static void SearchAll(bool checkUpdates = true)
        {
            _Demo = false;
            var tuple = Finder.FindCards(checkUpdates);
            _Cards = tuple.Item1;
            _Updater = tuple.Item2;
        }

        public static bool UpdateNeeded()
        {
            if (_Updater != null)
            {
                if (_Updater.Count() > 0) return true;
                return false;
            }
            return false;
        }

        public static Updater Update()
        {
            return _Updater;
        }

        /// <summary>
        /// Adds seven simulated cards to the existing list, so Cards must already be non-null. Each
        /// simulator is connected before it is wrapped in its card.
        /// </summary>
        public static void PopulateDemo()
        {
            Log("<-- DEMO MODE -->");
            _Demo = true;
            MotionDemo demo = new MotionDemo(1.03);
            demo.Connect("DEMO 1", 38400);
            MotionCard motion = new MotionCard(demo);
            Cards.Add(motion);

            MotionDemo demo_2 = new MotionDemo(1.05);
            demo_2.Connect("DEMO2", 38400);
            MotionCard motion_2 = new MotionCard(demo_2);
            Cards.Add(motion_2);

            MotionDemo demo_3 = new MotionDemo(1.05);
            demo_3.Connect("DEMO3", 38400);
            MotionCard motion_3 = new MotionCard(demo_3);
            Cards.Add(motion_3);

            HeaterDemo demo_4 = new HeaterDemo();
            demo_4.Connect("DEMO4", 38400);
            HeaterCard heater = new HeaterCard(demo_4);
            Cards.Add(heater);

            PerfusionDemo demo_5 = new PerfusionDemo();
            demo_5.Connect("DEMO5", 38400);
            PerfusionCard perfusion = new PerfusionCard(demo_5);
            Cards.Add(perfusion);

            StAmp2Demo demo_6 = new StAmp2Demo();
            demo_6.Connect("DEMO6", 38400);
            StAmp2Card stamp = new StAmp2Card(demo_6);
            Cards.Add(stamp);

            Demo_2.Cards.Motion_2.M2DemoCard demo_7 = new Demo_2.Cards.Motion_2.M2DemoCard();
            demo_7.Connect("DEMO7", 38400);
            Cards.Add(new Motion2Card(demo_7, true));
        }

        public static void SortCards()
        {
            Cards.Sort((x, y) => x.CompareTo(y));
        }

        /// <summary>
        /// Cards are checked in list order. Every BRAIN_CONTROL card passed before a match is
        /// marked used and is never returned. The method returns null when no other card has this
        /// port.
        /// </summary>
        public static Card FindCardFromPort(string port)
        {
            foreach (Card c in Cards)
            {
                if (c.Type == CardType_t.BRAIN_CONTROL)
                {
                    c.IsUsed = true;
                    continue;
                }
                else
                {
                    if (c.Port == port) return c;
                }
            }
            return null;
        }

        /// <summary>
        /// The result follows the order of ports, and IsUsed ensures each card is claimed at most
        /// once across calls. For example, if two ports both match one unused card, only the first
        /// port adds it. BRAIN_CONTROL and IBSC cards are never returned; non-demo ones are marked
        /// used anyway.
        /// </summary>
        public static Card[] FindCardsFromPorts(List<string> ports)
        {
            List<Card> cards = new List<Card>();
            foreach (string port in ports)
                foreach (Card c in Cards)
                    if (!c.IsUsed && c.Port.Equals(port) && c.Type != CardType_t.BRAIN_CONTROL && c.Type != CardType_t.IBSC) 
                        { cards.Add(c); c.IsUsed = true; }

            foreach (var c in Cards.Where(i => (i.Type == CardType_t.BRAIN_CONTROL || i.Type == CardType_t.IBSC) && !i.Port.Contains("DEMO")))
                c.IsUsed = true;

            // An empty match gives null, not an empty array.
            if (cards.Count <= 0) return null;
            return cards.ToArray();
        }

        public static bool Demo
        {
            get { return _Demo; }
        }

        public static bool CondenserOnly { get; set; }

        public static bool SauronTurretOnly { get; set; }

        /// <summary>
        /// Returns the first motion card in list order that is not one of the four Z-only types, or
        /// null if there is none.
        /// </summary>
        public static IMotionCard GetFollowCard()
        {
            foreach (Card c in Cards)
            {
                if ((c is IMotionCard) && c.Type != CardType_t.IVM_3000_ZF && c.Type != CardType_t.IVM_3000_Z && c.Type != CardType_t.UMS_2_Z && c.Type != CardType_t.SAURON_Z)
                    return c as IMotionCard;
            }
            return null;
        }

        /// <summary>
        /// One bit per card family. For example, a MotionCard plus a HeaterCard gives 0b101, which
        /// is 5. Several cards of the same family set the same bit once.
        /// </summary>
        public static byte HasFlags()
        {
            byte flags = 0;

            foreach (var card in _Cards)
            {
                if (card is MotionCard)
                    flags |= 0b1;
                else if (card is Motion2Card)
                    flags |= 0b10;
                else if (card is HeaterCard)
                    flags |= 0b100;
                else if (card is Heater2Card)
                    flags |= 0b1000;
                else if (card is PerfusionCard)
                    flags |= 0b10000;
                else if (card is StAmp2Card)
                    flags |= 0b100000;
            }
            return flags;
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass of t does not count.
        /// </summary>
        public static bool Has(Type t)
        {
            if (Cards == null) return false;
            foreach (Card c in Cards)
                if (c.GetType() == t) return true;
            return false;
        }

        public static int Count()
        {
            if (Cards == null) return 0;
            return Cards.Count();
        }

        /// <summary>
        /// Returns true when any two motion cards with a non-blank PPLUID share both the PPLUID and
        /// the ID. Every pair is compared once.
        /// </summary>
        public static bool CheckPPLIDChash()
        {
            List<IMotionCard> ppl_cards = new List<IMotionCard>();
            foreach (var card in _Cards)
            {
                IMotionCard imc = card as IMotionCard;
                if (imc != null && !String.IsNullOrWhiteSpace(imc.PPLUID))
                    ppl_cards.Add(card as IMotionCard);
            }
            if (ppl_cards.Count > 1)
            {
                for (int i = 0; i < ppl_cards.Count; i++)
                {
                    for (int j = i + 1; j < ppl_cards.Count; j++)
                    {
                        var first = ppl_cards[i];
                        var second = ppl_cards[j];
                        if (first.PPLUID.Equals(second.PPLUID) && first.ID == second.ID)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        #region Logging
        private static TextWriterTraceListener logListener;

        /// <summary>
        /// Writing happens on a pool task, so the caller never waits for the file. The lock stops
        /// entries from interleaving, but it does not order the tasks.
        /// </summary>
        public static void Log(string text)
        {
            Task.Factory.StartNew(() => { 
                lock(_LogLock)
                {
                    try
                    {
                        // Text containing a newline starts on the line after the timestamp; other
                        // text follows the timestamp after tabs.
                        if (text.Contains("\n")) // We're logging a packet!
                            System.Diagnostics.Trace.WriteLine(string.Format("{0} \r\n {1}",
                                    System.DateTime.Now, text));
                        else
                            System.Diagnostics.Trace.WriteLine(string.Format("{0} \t\t {1}",
                                    System.DateTime.Now, text));
                    }
                    catch (IOException)
                    {
                        return;
                    }
                }
            });
        }

        public static string LogDirectory
        {
            get { return _LogDirectory; }
            set { _LogDirectory = value; }
        }

        /// <summary>
        /// Uses creation time. With days = 7, files created more than seven days before now are
        /// deleted, and a file that cannot be read or deleted is skipped.
        /// </summary>
        public static void DeleteOldLogs(int days)
        {
            foreach (var i in Directory.GetFiles(_LogDirectory))
            {
                try
                {
                    FileInfo fi = new FileInfo(i);
                    if (fi.CreationTime < DateTime.Now.AddDays(-days))
                        fi.Delete();
                }
                catch { }
            }
        }

        public static void StartNewLog()
        {
            try
            {
                // The file name comes from the current time down to hundredths of a second, so
                // each start normally gets its own file.
                _LogPath = System.IO.Path.Combine(_LogDirectory, string.Format("{0:d - MM - yy - HH - mm - ss - ff}.txt", DateTime.Now));
                logListener =
                     new TextWriterTraceListener(new FileStream(_LogPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite));
                Trace.Listeners.Add(logListener);
                // AutoFlush pushes each Trace write to the file immediately.
                Trace.AutoFlush = true;
            }
            catch (Exception e)
            {
                // Shows the startup error box, which may copy the error and exit the process. If
                // it does not exit, the exception is rethrown.
                PreLogError(e);
                throw e;
            }
        }

        /// <summary>
        /// The listener is closed before copying so the copy holds everything written so far. The
        /// copy is named from the exception type and the log content's hash, and it overwrites an
        /// existing file of the same name.
        /// </summary>
        public static void LogIsException(Exception e)
        {
            logListener.Close();
            string type = e.GetType().Name;
            string name = "EXP-" + type + "-" + LogHash(_LogPath) + ".txt";
            string epath = Path.Combine(ExceptionDirectory, name);
            File.Copy(_LogPath, epath, true);

        }

        /// <summary>
        /// Reads the text as ASCII, re-encodes it as UTF-16 and hashes it with SHA-256. Each of the
        /// 32 hash bytes is appended as a decimal number with no separator, so bytes 7 and 200
        /// become "7200" and the result runs to 32–96 digits.
        /// </summary>
        public static string LogHash(string path)
        {
            string content = File.ReadAllText(path, Encoding.ASCII);
            UnicodeEncoding ue = new UnicodeEncoding();
            byte[] byteArray = ue.GetBytes(content);
            var sha256 = SHA256.Create();
            byte[] hash = sha256.ComputeHash(byteArray);
            StringBuilder strb = new StringBuilder();
            foreach (var b in hash)
                strb.AppendFormat("{0}", b);
            return strb.ToString();

        }

        public static string LogFilePath()
        {
            return _LogPath;
        }

        #endregion

        #region Units

        /// <summary>
        /// Goes through the MUnits property, so MUnits_Changed fires only when the value actually
        /// changes.
        /// </summary>
        public static void SetMotionUnits(MotionUnits units)
        {
            MUnits = units;
        }

        public static void SetHeaterUnits(HeaterUnits units)
        {
            HUnits = units;
        }

        /// <summary>
        /// Returns the display suffix for the current motion unit, or "" for any value not listed.
        /// </summary>
        public static string MotionUnits()
        {
            switch (_MotionUnits)
            {
                case Util.MotionUnits.Micro:
                    return "µm";
                case Util.MotionUnits.Milli:
                    return "mm";
            }
            return "";
        }

        public static string HeaterUnits()
        {
            switch (_HeaterUnits)
            {
                case Util.HeaterUnits.Celsius:
                    return "°C";
                case Util.HeaterUnits.Fahrenheit:
                    return "°F";
                case Util.HeaterUnits.Kelvin:
                    return "K";
            }
            return "";
        }

        public static event EventHandler<EventArgs> MUnits_Changed;

        public static MotionUnits MUnits
        {
            get { return _MotionUnits; }
            set {
                // Assigning the same value does nothing, including raising no event. Handlers are
                // called with a null sender.
                if (_MotionUnits != value)
                {
                    _MotionUnits = value;
                    if (MUnits_Changed != null)
                        MUnits_Changed(null, new EventArgs());
                } 
            }
        }

        public static event EventHandler<EventArgs> HUnits_Changed;

        public static HeaterUnits HUnits
        {
            get { return _HeaterUnits; }
            set {
                if (_HeaterUnits != value)
                {
                    _HeaterUnits = value;
                    if (HUnits_Changed != null)
                        HUnits_Changed(null, new EventArgs());
                }
            }
        }

        #endregion

        #region Misc.

        public static string Version { get; set; }

        public static bool GetFeedback { get; set; }

        public static int HeaterHistory { get; set; }

        public static event EventHandler<EventArgs> DevModeChanged;

        /// <summary>
        /// Unlike the unit properties, every assignment raises DevModeChanged, even when the value
        /// is unchanged.
        /// </summary>
        public static bool DevMode 
        { 
            get { return _DevMode; } 
            set 
            { 
                _DevMode = value;
                if (DevModeChanged != null)
                    DevModeChanged(null, new EventArgs());
            } 
        }

        public static string BaseDirectory { get; set; }

        public static string ExceptionDirectory { get; set; }

        public static string UseagePath { get; set; }

        public static bool NewVersion { get; set; }

        public static bool AutoZeroFollow { get; set; }

        #endregion
        #region Close

        public static event Action FirstClose;
        public static event Action Closing;

        static bool _closing;
        static ManualResetEvent untilClosed = new ManualResetEvent(false);

        public static bool HasClosed
        {
            get {return _closing;}
        }
        /// <summary>
        /// Runs shutdown in a fixed order. It sets the closed flag, runs FirstClose handlers and
        /// then Closing handlers, switches each card to 9600 baud before closing it (a failure on
        /// one card does not stop the others), disposes the cards, flushes the trace, releases
        /// WaitTillClosed callers, and queues application shutdown on the UI dispatcher. Exceptions
        /// from any step are swallowed.
        /// </summary>
        public static void Close()
        {
            try
            {
                _closing = true;
                Core.Log("Closing " + DateTime.Now.ToString());
                if (FirstClose != null)
                    FirstClose();
                if (Closing != null)
                    Closing();
                foreach (Card c in Cards)
                {
                    try
                    {
                        c.Baud9k6();
                        c.Close();
                    }
                    catch { }
                }
                DisposeCards();
                Trace.Flush();
                untilClosed.Set();
                Log("UCS SET");
                if (Application.Current != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Application.Current.Shutdown();
                        return;
                    }));
                }
            }
            catch (Exception)
            {
            }
            
        }
        /// <summary>
        /// Blocks the calling thread until Close has set the event. Once set, it stays set, so
        /// later callers return at once.
        /// </summary>
        public static void WaitTillClosed()
        {
            untilClosed.WaitOne();
            Core.Log("UCS CLEARED");
            Trace.Flush();
        }

        #endregion

        public static string CoreVersion()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.ToString();
        }

        /// <summary>
        /// Maps each subtype to a sort rank, and several subtypes share a rank. An unlisted subtype
        /// gets 500, which is above every listed value.
        /// </summary>
        public static short SubTypePriority(SubType_t type)
        {
            switch (type)
            {
                case SubType_t.LINEAR:
                    return 9;
                case SubType_t.UMS:
                    return 3;
                case SubType_t.MMTP:
                    return 4;
                case SubType_t.SLICEMASTER:
                    return 13;
                case SubType_t.PATCHSTAR:
                    return 10;
                case SubType_t.PATCHSTAR_EXT:
                    return 10;
                case SubType_t.MMSP:
                    return 7;
                case SubType_t.MMSP_Z:
                    return 8;
                case SubType_t.MICROSTAR:
                    return 11;
                case SubType_t.UMS_2:
                    return 4;
                case SubType_t.IMTP:
                    return 5;
                case SubType_t.SLICE_SCOPE:
                    return 1;
                case SubType_t.CONDENSER:
                    return 2;
                case SubType_t.MMBP:
                    return 6;
                case SubType_t.IVM_MANIPULATOR:
                    return 12;
                case SubType_t.CUSTOM:
                    return 12;
                case SubType_t.IVM_MINI:
                    return 12;
                case SubType_t.IVM_3000:
                    return 12;
                case SubType_t.SLICE_SCOPE_2:
                    return 1;
                case SubType_t.SAURON:
                    return 1;
                case SubType_t.SAURON_TURRET:
                    return 2;
                case SubType_t.IVM_3000_XYZ:
                    return 12;
                case SubType_t.IBSC:
                    return 14;
                case SubType_t.HEATERPELT:
                    return 15;
                case SubType_t.HEATERRES:
                    return 16;
                case SubType_t.HEATERSLICEMATE:
                    return 17;
                case SubType_t.PERFDRUG10:
                    return 18;
                case SubType_t.PERFDRUG:
                    return 19;
                case SubType_t.PERFDRUGADC:
                    return 20;
                case SubType_t.STAMP2_SMA:
                    return 21;
                case SubType_t.STAMP2_SM:
                    return 22;
                case SubType_t.STAMP2_AM:
                    return 23;
                case SubType_t.STAMP2_M:
                    return 24;
                default:
                    return 500;
            }
        }

        public static void PreLogError(Exception e)
        {
            // The native MessageBox blocks until the user dismisses it.
            int mBox = MessageBox(0,
                "LinLab 2 was unable to start due to an error. Cause will be copied to the clipboard",
                "LinLab Unable to start",
                0x00040000);

            // When the box returns 1, the full exception text is put on the clipboard and the
            // process exits with code 1. Any other result returns to the caller.
            if (mBox == 1)
            {
                Clipboard.SetText(e.ToString());
                System.Environment.Exit(1);
            }
        }
    }
}
