/*
 * Round-trips LL2Settings through Save and Load on a temporary file, including the list of window
 * positions and their ports. Also checks that Load falls back to the defaults when the file is
 * absent or holds broken XML. Each test removes what it wrote in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using Obvavia.LLII_Core.Util;
using TelleBex.Backend;
using Xunit;

namespace TelleBex.Tests.App
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettingsLoadBackWithTheWindowList()
        {
            // The random folder does not exist yet, so the test also requires Save to create the
            // missing directory.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Settings.xml");
            LL2Settings settings = new LL2Settings();
            settings.KeepOnTop = true;
            settings.MotionUnits = MotionUnits.Milli;
            settings.TerminalShortcuts[2] = "VER";
            settings.WindowsControl.Windows.Add(new WindowInfo { X = 10, Y = 20, Width = 650, Height = 500, Ports = new List<string> { "COM3", "DEMO4" } });
            settings.WindowsControl.Windows.Add(new WindowInfo { X = 700, Y = 20, Width = 400, Height = 300, Maximized = true, Ports = new List<string> { "COM5" } });
            try
            {
                settings.Save(path);
                LL2Settings loaded = LL2Settings.Load(path);

                Assert.True(loaded.KeepOnTop);
                Assert.Equal(MotionUnits.Milli, loaded.MotionUnits);
                Assert.Equal("VER", loaded.TerminalShortcuts[2]);
                List<WindowInfo> windows = loaded.WindowsControl.Windows;
                Assert.Equal(2, windows.Count);
                Assert.Equal(new[] { "COM3", "DEMO4" }, windows[0].Ports);
                // The four coordinates are compared as one array, so a failure shows all of them
                // at once.
                Assert.Equal(new[] { 10.0, 20.0, 650.0, 500.0 }, new[] { windows[0].X, windows[0].Y, windows[0].Width, windows[0].Height });
                Assert.Equal(new[] { "COM5" }, windows[1].Ports);
                Assert.True(windows[1].Maximized);
            }
            finally
            {
                // Deleting the random folder recursively removes the settings file with it.
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void MissingOrUnreadableSettingsGiveTheDefaults()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Nothing exists at this random path, so the true StatusBar can only come from the
            // defaults.
            Assert.True(LL2Settings.Load(path).StatusBar);

            // The XML is left unclosed, so Load must absorb the parse failure and still return
            // defaults: KeepOnTop false and no windows.
            File.WriteAllText(path, "<LL2Settings><KeepOnTop>maybe");
            try
            {
                LL2Settings loaded = LL2Settings.Load(path);
                Assert.False(loaded.KeepOnTop);
                Assert.Empty(loaded.WindowsControl.Windows);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
