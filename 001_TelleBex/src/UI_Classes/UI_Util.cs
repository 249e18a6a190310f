using System;
using System.Windows;

namespace TelleBex.UI_Classes
{
    public static class UI_Util
    {
        /// <summary>
        /// Left and top of a window of the given size in the middle of the primary screen.
        /// </summary>
        public static Tuple<double, double> CenterWindow(double width, double height)
        {
            return new Tuple<double, double>((SystemParameters.PrimaryScreenWidth - width) / 2,
                                             (SystemParameters.PrimaryScreenHeight - height) / 2);
        }
    }
}
