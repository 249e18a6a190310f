using System;

namespace TelleBex.UI_Classes
{
    /// <summary>
    /// The width a control now needs.
    /// </summary>
    public class WidthChangedEventArgs : EventArgs
    {
        public WidthChangedEventArgs(double width)
        {
            Width = width;
        }

        public double Width { get; private set; }
    }
}
