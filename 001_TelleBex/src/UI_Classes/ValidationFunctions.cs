using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelleBex.UI_Classes
{
    /// <summary>
    /// Checks on the text typed into a TextBox (PreviewTextInput): each marks the input handled, so that it is
    /// not typed, when it does not fit. None clears a mark made by another.
    /// </summary>
    public static class ValidationFunctions
    {
        /// <summary>
        /// Digits and the minus sign.
        /// </summary>
        public static void CheckIsInt(TextCompositionEventArgs e)
        {
            Allow(e, "-");
        }

        /// <summary>
        /// Digits only.
        /// </summary>
        public static void CheckIsUInt(TextCompositionEventArgs e)
        {
            Allow(e, "");
        }

        /// <summary>
        /// Digits, the decimal point and the minus sign.
        /// </summary>
        public static void CheckIsNumeric(TextCompositionEventArgs e)
        {
            Allow(e, ".-");
        }

        /// <summary>
        /// Digits and the decimal point.
        /// </summary>
        public static void CheckIsUNumeric(TextCompositionEventArgs e)
        {
            Allow(e, ".");
        }

        /// <summary>
        /// One minus sign, at the start of the text.
        /// </summary>
        public static void CheckMinuses(object sender, TextCompositionEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box == null || !e.Text.Contains("-"))
            {
                return;
            }
            if (box.Text.Contains("-") || box.CaretIndex != 0)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A comma typed as the decimal separator is entered as the point the program reads.
        /// </summary>
        public static void ReplaceOldSeperators(object sender, TextCompositionEventArgs e)
        {
            TextBox box = sender as TextBox;
            if (box == null || e.Text != ",")
            {
                return;
            }
            int caret = box.SelectionStart;
            box.Text = box.Text.Remove(caret, box.SelectionLength).Insert(caret, ".");
            box.CaretIndex = caret + 1;
            e.Handled = true;
        }

        /// <summary>
        /// One decimal point in the text.
        /// </summary>
        public static void CheckPeriods(TextCompositionEventArgs e, string text)
        {
            if (e.Text == "." && NumberOfPeriods(text) != 0)
            {
                e.Handled = true;
            }
        }

        public static int NumberOfPeriods(string text)
        {
            return text.Count(c => c == '.');
        }

        public static int NumberOfWords(string text)
        {
            return text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        private static void Allow(TextCompositionEventArgs e, string others)
        {
            if (!e.Text.All(c => (c >= '0' && c <= '9') || others.IndexOf(c) >= 0))
            {
                e.Handled = true;
            }
        }
    }
}
