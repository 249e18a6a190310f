using System.Windows.Controls;
using System.Windows.Input;

namespace TelleBex.User_Controls.Misc
{
    /// <summary>
    /// A TextBox that selects all its text when it is clicked into or gets the focus, so a new value replaces the old.
    /// </summary>
    public class ClickSelectTextBox : TextBox
    {
        /// <summary>
        /// The first click focuses the box (and so selects its text) rather than placing the caret.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsKeyboardFocusWithin)
            {
                Focus();
                e.Handled = true;
                return;
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            SelectAll();
        }
    }
}
