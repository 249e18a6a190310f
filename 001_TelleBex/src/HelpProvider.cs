using System.IO;
using System.Windows.Forms;
using Obvavia.LLII_Core;

namespace TelleBex
{
    /// <summary>
    /// Topics of the help file that the program opens by name (F1, the Help menu, the settings window).
    /// </summary>
    public enum HelpTopics
    {
        InstallingLinLab2,
        MotionDevices,
        HeaterDevices,
        PerfusionDevices
    }

    /// <summary>
    /// Opens a topic of the program's help file, TelleBex.chm beside the program.
    /// </summary>
    public static class HelpProvider
    {
        private const string HELP_FILE = "TelleBex.chm";

        public static void ShowHelpTopic(string topic)
        {
            string path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, HELP_FILE);
            if (!File.Exists(path))
            {
                Core.Log("Help file not found: " + path);
                return;
            }
            Help.ShowHelp(null, path, HelpNavigator.Topic, topic + ".htm");
        }
    }
}
