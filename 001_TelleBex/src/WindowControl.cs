namespace TelleBex {
    using Obvavia.LLII_Core;
    using Obvavia.LLII_Core.Util;
    using System;
    using System.Windows;

    /// <summary>
    /// What every window of the program shares: the splash, the dialogs, and the drag states of
    /// <see cref="WindowsControl"/> (<see cref="WindowsControl.DragState"/>, reached as <c>WindowControl.DragState</c>).
    /// Only its static members are used.
    /// </summary>
    public class WindowControl : WindowsControl
    {
        private WindowControl()
        {
        }

        /// <summary>
        /// True until the first main window is built; the splash closes then.
        /// </summary>
        public static bool Splash { get; set; } = true;

        /// <summary>
        /// Main windows are built one at a time.
        /// </summary>
        public static class LockHolder
        {
            public static readonly object ConstructorLock = new object();
        }

        /// <summary>
        /// Asks for a value with the <see cref="TelleBex.InputDialog"/> window.
        /// </summary>
        /// <returns>The text entered, and true when it was confirmed.</returns>
        public static Tuple<string, bool?> InputDialog(string title, string message, string defaultValue, InputDialog.InputType_t type)
        {
            Tuple<string, bool?> result = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                InputDialog dialog = new InputDialog();
                dialog.Setup(title, message, defaultValue, type);
                bool? ok = dialog.ShowDialog();
                result = new Tuple<string, bool?>(dialog.Result(), ok);
            }));
            return result;
        }

        /// <summary>
        /// Asks for a distance in the user's units (<see cref="Core.MUnits"/>).
        /// </summary>
        /// <param name="microns">The distance shown first, in microns.</param>
        /// <returns>The distance entered in microns, and true when it was confirmed.</returns>
        public static Tuple<double, bool?> MUnitDialog(string title, string message, double microns)
        {
            Tuple<string, bool?> input = InputDialog(title, message + " (" + Core.MotionUnits() + ")",
                                                     UnitConvert.MicronsToUnits(microns).ToString(), TelleBex.InputDialog.InputType_t.NUMERIC);
            if (input.Item2 != true)
            {
                return new Tuple<double, bool?>(microns, input.Item2);
            }
            return new Tuple<double, bool?>(UnitConvert.ToMicrons(Convert.ToDouble(input.Item1)), true);
        }

        public static void ErrorMessage(string message, string title)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }));
        }
    }
}
