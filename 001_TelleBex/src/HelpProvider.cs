using System.Diagnostics;
using System.IO;
using Obvavia.LLII_Core;

namespace TelleBex
{
    /// <summary>
    /// Topics of the help pages that the program opens by name (F1, the Help menu, the settings window).
    /// </summary>
    public enum HelpTopics
    {
        InstallingLinLab2,
        MotionDevices,
        HeaterDevices,
        PerfusionDevices
    }

    /// <summary>
    /// Opens a topic of the program's help, Help\&lt;topic&gt;.htm beside the program, in the system's browser.
    /// </summary>
    public static class HelpProvider
    {
        private const string HELP_FOLDER = "Help";

        public static void ShowHelpTopic(string topic)
        {
            string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, HELP_FOLDER, topic + ".htm");
            if (!File.Exists(path))
            {
                Core.Log("Help file not found: " + path);
                return;
            }
            Process.Start(path);
        }
    }
}
