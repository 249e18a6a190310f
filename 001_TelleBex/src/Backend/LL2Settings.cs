using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;

namespace TelleBex.Backend
{
    /// <summary>
    /// The user's settings: how the program looks, the units, the terminal's shortcuts and the main windows with
    /// their cards. Saved as XML in the user's application data by <see cref="Save()"/>, loaded at start
    /// (<see cref="LL2Control.Settings"/>).
    /// </summary>
    [Serializable()]
    public class LL2Settings : INotifyPropertyChanged
    {
        #region Fields and Constants
        private const int TERMINAL_SHORTCUTS = 8;

        private bool m_KeepOnTop;
        private bool m_StatusBar = true;
        private bool m_MotionZero = true;
        private bool m_MotionButtons = true;
        private bool m_AutoZeroFollow;
        private bool m_FollowSave;
        private bool m_FollowMessageDontShow;
        private bool m_HeaterLine = true;
        private bool m_HeaterPIDGraph;
        private ushort m_HeaterGraphScroll;
        private HeaterUnits m_HeaterUnits = HeaterUnits.Celsius;
        private MotionUnits m_MotionUnits = MotionUnits.Microns;
        private string[] m_TerminalShortcuts = new string[TERMINAL_SHORTCUTS];
        private WindowsControl m_WindowsControl = new WindowsControl();
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The settings in use (<see cref="LL2Control.Settings"/>).
        /// </summary>
        public static LL2Settings Settings { get { return LL2Control.Settings; } }

        /// <summary>
        /// Where <see cref="Save()"/> writes the settings and the program reads them at start.
        /// </summary>
        public static string FilePath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    "Obvavia", "TelleBex", "Settings.xml");
            }
        }

        #region Properties
        /// <summary>
        /// Main windows stay above other windows.
        /// </summary>
        public bool KeepOnTop { get { return m_KeepOnTop; } set { Set(ref m_KeepOnTop, value); } }

        /// <summary>
        /// Main windows show their status bar (port and firmware version of the card).
        /// </summary>
        public bool StatusBar { get { return m_StatusBar; } set { Set(ref m_StatusBar, value); } }

        /// <summary>
        /// The position displays show their zero buttons.
        /// </summary>
        public bool MotionZero { get { return m_MotionZero; } set { Set(ref m_MotionZero, value); } }

        /// <summary>
        /// The motion cards' views show their button bar.
        /// </summary>
        public bool MotionButtons { get { return m_MotionButtons; } set { Set(ref m_MotionButtons, value); } }

        public bool AutoZeroFollow { get { return m_AutoZeroFollow; } set { Set(ref m_AutoZeroFollow, value); } }

        public bool FollowSave { get { return m_FollowSave; } set { Set(ref m_FollowSave, value); } }

        public bool FollowMessageDontShow { get { return m_FollowMessageDontShow; } set { Set(ref m_FollowMessageDontShow, value); } }

        /// <summary>
        /// The heater graph draws the heater's temperature.
        /// </summary>
        public bool HeaterLine { get { return m_HeaterLine; } set { Set(ref m_HeaterLine, value); } }

        /// <summary>
        /// The heater graph draws the controller's P, I and D terms.
        /// </summary>
        public bool HeaterPIDGraph { get { return m_HeaterPIDGraph; } set { Set(ref m_HeaterPIDGraph, value); } }

        /// <summary>
        /// Minutes the heater graphs show; 0 shows all.
        /// </summary>
        public ushort HeaterGraphScroll { get { return m_HeaterGraphScroll; } set { Set(ref m_HeaterGraphScroll, value); } }

        public HeaterUnits HeaterUnits { get { return m_HeaterUnits; } set { Set(ref m_HeaterUnits, value); } }

        public MotionUnits MotionUnits { get { return m_MotionUnits; } set { Set(ref m_MotionUnits, value); } }

        /// <summary>
        /// The text the terminal's shortcut keys 1 to 8 send.
        /// </summary>
        public string[] TerminalShortcuts { get { return m_TerminalShortcuts; } set { Set(ref m_TerminalShortcuts, value); } }

        /// <summary>
        /// The main windows and the ports of their cards.
        /// </summary>
        public WindowsControl WindowsControl { get { return m_WindowsControl; } set { Set(ref m_WindowsControl, value); } }
        #endregion

        #region Save and Load
        public void Save()
        {
            Save(FilePath);
        }

        public void Save(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(LL2Settings)).Serialize(writer, this);
            }
            Core.Log("Settings saved " + path);
        }

        /// <summary>
        /// The settings saved at <paramref name="path"/>; the defaults when there are none or they cannot be read.
        /// </summary>
        public static LL2Settings Load(string path)
        {
            if (!File.Exists(path))
            {
                return new LL2Settings();
            }
            try
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    return (LL2Settings)new XmlSerializer(typeof(LL2Settings)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                Core.Log("Settings not read, defaults used: " + e.Message);
                return new LL2Settings();
            }
        }
        #endregion

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region String Chunk
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("\r\n\t<Settings>\r\n");
            builder.AppendFormat("\t\t<KeepOnTop>{0}</KeepOnTop> <StatusBar>{1}</StatusBar> <MotionZero>{2}</MotionZero>\r\n", KeepOnTop, StatusBar, MotionZero);
            builder.AppendFormat("\t\t<MotionUnits>{0}</MotionUnits> <HeaterUnits>{1}</HeaterUnits>", MotionUnits, HeaterUnits);
            builder.Append(m_WindowsControl.ToString());
            builder.AppendFormat("\r\n\t</Settings>");
            return builder.ToString();
        }
        #endregion
    }
}
