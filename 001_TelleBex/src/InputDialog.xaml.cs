/*
 * Shows a prompt that collects one text value, filters keystrokes while the user types, and checks
 * the whole entry when OK is pressed. Setup stores the input type and optional bounds that both
 * the keystroke filter and the OK handler read, and it clears any earlier result and bounds. On
 * OK, the text is parsed for the chosen type and compared with the bounds. A parse failure shows a
 * message box, and an out-of-range value shows an inline panel that its own button hides again.
 * Only a value that passes every check sets DialogResult to true, after which the caller reads
 * Result().
 */
namespace TelleBex {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using UI_Classes;

    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window {

        /// <summary>
        /// STRING accepts any text. NUMERIC is parsed as double, INT as Int32 and UINT as UInt32,
        /// in both the keystroke filter and the OK handler.
        /// </summary>
        public enum InputType_t { STRING, NUMERIC, INT, UINT };

        private InputType_t currentType;
        private string result = "";
        /// <summary>
        /// A null bound means that side is open: IsInRange checks only the bounds that have a
        /// value.
        /// </summary>
        private double? m_Min;
        private double? m_Max;

        public InputDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// Resets result and both bounds, so a reused dialog never keeps limits from an earlier
        /// Setup. SelectAll lets the first keystroke replace the default text.
        /// </summary>
        public void Setup(string Title, string Message, string Default, InputType_t type) {
            this.Title = Title;
            txtMessage.Text = Message;
            tboxInput.Text = Default;
            currentType = type;
            result = "";
            m_Min = null;
            m_Max = null;
            tboxInput.SelectAll();
        }

        public void Setup(string Title, string Message, string Default, InputType_t type, double min, double max)
        {
            // The base Setup must run first because it nulls both bounds; setting min and max
            // before it would wipe them.
            Setup(Title, Message, Default, type);
            m_Min = min;
            m_Max = max;
        }

        public void Setup(string Title, string Message, string Default, InputType_t type, double min)
        {
            // Only a lower bound is set. For example, min 0 accepts 5 and rejects -1.
            Setup(Title, Message, Default, type);
            m_Min = min;
            m_Max = null;
        }

        /// <summary>
        /// Holds the text from the latest OK press, including a rejected entry, because it is
        /// stored before validation. Check DialogResult to know the entry passed.
        /// </summary>
        public string Result() {
            return result;
        }

        /// <summary>
        /// Both bounds are inclusive. With min 1 and max 10, the value 10 passes and 10.5 fails.
        /// </summary>
        private bool IsInRange(double input)
        {
            if (!m_Min.HasValue && !m_Max.HasValue)
            {
                return true;
            }
            else if (m_Min.HasValue && m_Max.HasValue)
            {
                return (input >= m_Min) && (input <= m_Max);
            }
            else if (!m_Max.HasValue)
            {
                return (input >= m_Min);
            }
            else if (!m_Min.HasValue)
            {
                return (input <= m_Max);
            }
            return true;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e) {
            result = tboxInput.Text;
            switch (currentType) {
                case InputType_t.STRING:
                    break;
                case InputType_t.NUMERIC:
                    double num;
                    // Double.TryParse uses the current culture, so the decimal separator the user
                    // must type depends on system settings.
                    if (!Double.TryParse(tboxInput.Text, out num)) {
                        MessageBox.Show("Please enter a valid number", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else if (!IsInRange(num))
                    {
                        string message;
                        if (m_Max.HasValue)
                        {
                            // Bounds are shown with two decimals, so a min of 0.5 appears as
                            // "0.50".
                            message = "Please enter an integer between " + string.Format("{0:0.00}", m_Min) + " and " + string.Format("{0:0.00}", m_Max);
                        }
                        else
                        {
                            message = "Please enter an integer greater than " + string.Format("{0:0.00}", m_Min);
                        }
                        txtInvalid.Text = message;
                        stkInvalid.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                    break;
                case InputType_t.INT:
                    int number;
                    if (!Int32.TryParse(tboxInput.Text, out number)) {
                        MessageBox.Show("Please enter a valid integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else if (!IsInRange(number))
                    {
                        string message;
                        if (m_Max.HasValue)
                        {
                            // The int casts truncate toward zero, so a min of 2.7 is shown as 2.
                            message = "Please enter an integer between " + ((int)m_Min) + " and " + ((int)m_Max);
                        }
                        else
                        {
                            message = "Please enter an integer greater than " + ((int)m_Min);
                        }
                        txtInvalid.Text = message;
                        stkInvalid.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                    break;
                case InputType_t.UINT:
                    uint positiveNumber;
                    // UInt32.TryParse rejects a minus sign and values above 4294967295. The parsed
                    // uint widens to double for IsInRange.
                    if (!UInt32.TryParse(tboxInput.Text, out positiveNumber))
                    {
                        MessageBox.Show("Please enter a valid positive integer", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else if (!IsInRange(positiveNumber))
                    {
                        string message;
                        if (m_Max.HasValue)
                        {
                            message = "Please enter an integer between " + ((int)m_Min) + " and " + ((int)m_Max);
                        }
                        else
                        {
                            message = "Please enter an integer greater than " + ((int)m_Min);
                        }
                        txtInvalid.Text = message;
                        stkInvalid.Visibility = System.Windows.Visibility.Visible;
                        return;
                    }
                    break;
            }
            // This line is reached only when the STRING case or every parse and range check has
            // passed.
            this.DialogResult = true;
            this.Close();
        }

        private void tboxInput_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Raises the routed Click on the OK button, so Return goes through the same
                // validation as a mouse click.
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Return pressed anywhere in the window also triggers OK, not only while the text
                // box has focus.
                btnOK.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void tboxInput_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // STRING has no case here, so free text is never filtered. For NUMERIC, the separator
            // replacement runs before the numeric check.
            switch (currentType) {
                case InputType_t.NUMERIC: {
                        ValidationFunctions.ReplaceOldSeperators(sender, e);
                        ValidationFunctions.CheckIsNumeric(e);
                        break;
                    }
                case InputType_t.INT:
                    ValidationFunctions.CheckIsInt(e);
                    break;
                case InputType_t.UINT:
                    ValidationFunctions.CheckIsUInt(e);
                    break;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Gives the text box focus on load, so the preselected default can be typed over at
            // once.
            tboxInput.Focus();
        }

        private void btnInvalid_Click(object sender, RoutedEventArgs e) {
            // Hides the inline error panel that a failed range check revealed.
            stkInvalid.Visibility = Visibility.Collapsed;
        }
    }
}
