// Stand-in for MouseHelper of the outside library PrivoNex.Util, which no package registry here serves.
// Written from the program's calls (User_Controls/uC_Joy.xaml.cs) with only what they use.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace PrivoNex.Util
{
    /// <summary>
    /// Mouse position read from the screen cursor, so that it stays right while a drag that the element does not
    /// capture goes past its edge (Mouse.GetPosition is not updated there).
    /// </summary>
    public static class MouseHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(ref Win32Point pt);

        /// <summary>
        /// Position of the mouse relative to the given element.
        /// </summary>
        public static Point GetPosition(Visual relativeTo)
        {
            Win32Point w32 = new Win32Point();
            GetCursorPos(ref w32);
            return relativeTo.PointFromScreen(new Point(w32.X, w32.Y));
        }
    }
}
