using System.Runtime.InteropServices;
using System.Windows;

namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The mouse as the system sees it: read from any thread (the card dragging between windows polls it on a timer).
    /// </summary>
    public static class InputFunctions
    {
        private const int VK_LBUTTON = 0x01;

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        /// <summary>
        /// True while the left mouse button is down.
        /// </summary>
        public static bool LeftMouse()
        {
            return (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;
        }

        /// <summary>
        /// The mouse position on the screen, in WPF units as the windows are placed (the cursor is in device pixels).
        /// </summary>
        public static Point GetMouse()
        {
            POINT p;
            GetCursorPos(out p);
            double pixelsPerUnit = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth;
            return new Point(p.X / pixelsPerUnit, p.Y / pixelsPerUnit);
        }
    }
}
