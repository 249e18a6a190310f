/*
 * A labelled settings input box that filters keystrokes by ContentType, checks the whole text when
 * keyboard focus leaves, and shows an animated error line beneath it. Text reaches the inner box
 * through TextContent or SetStoredValue, both queued on the dispatcher. It is read back through
 * getters that parse it and convert it from the units it is held in into microns, millimetres or a
 * chosen temperature scale. When MotionUnits or HeaterUnits is set, the box follows Core's
 * unit-change events: it rewrites the suffix, converts the shown number and records the new units.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using TelleBex.UI_Classes;

namespace TelleBex.User_Controls.Misc
{
    /// <summary>
    /// Interaction logic for SettingsTextBox.xaml
    /// </summary>
    public partial class SettingsTextBox : UserControl
    {
        /// <summary>
        /// Set only by TextBoxError, so it holds the outcome of the most recent focus-loss check
        /// and stays false until the first check runs.
        /// </summary>
        private bool _Errors = false;

        /// <summary>
        /// Units the number in the box is taken to be written in; MicronValue and MilliValue
        /// convert from this field, not from Core.MUnits.
        /// </summary>
        private MotionUnits _CurrentUnits;
        /// <summary>
        /// Temperature counterpart of _CurrentUnits, used by the Celsius, Fahrenheit and Kelvin
        /// getters.
        /// </summary>
        private HeaterUnits _CurrentHUnits;

        /// <summary>
        /// Shared by both unit-changed handlers, so their compare-and-convert steps never run at
        /// the same time.
        /// </summary>
        private object _Lock = new object();

        public static readonly DependencyProperty LabelWidthProperty = DependencyProperty.Register("LabelWidth", typeof(double), typeof(SettingsTextBox), new UIPropertyMetadata(100.0));
        public static readonly DependencyProperty LabelContentProperty = DependencyProperty.Register("LabelContent", typeof(string), typeof(SettingsTextBox), new UIPropertyMetadata("Label"));
        public static readonly DependencyProperty LabelMarginProperty = DependencyProperty.Register("LabelMargin", typeof(Thickness), typeof(SettingsTextBox), new UIPropertyMetadata(new Thickness(20, 0, 0, 0)));
        public static readonly DependencyProperty TextWidthProperty = DependencyProperty.Register("TextWidth", typeof(double), typeof(SettingsTextBox), new UIPropertyMetadata(80.0));

        /// <summary>
        /// The change callback pushes each new value into the inner box.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register("TextContent", typeof(string), typeof(SettingsTextBox), new FrameworkPropertyMetadata("0", FrameworkPropertyMetadataOptions.None, OnTextContentPropertyChanged));

        public static readonly DependencyProperty PostContentProperty = DependencyProperty.Register("PostContent", typeof(string), typeof(SettingsTextBox), new UIPropertyMetadata(""));
        public static readonly DependencyProperty PostSubContentProperty = DependencyProperty.Register("PostSubContent", typeof(string), typeof(SettingsTextBox), new UIPropertyMetadata(""));

        /// <summary>
        /// ContentType picks both the keystroke filter and which focus-loss checks run; String, the
        /// default, never parses the text as a number.
        /// </summary>
        public static readonly DependencyProperty ContentTypeProperty = DependencyProperty.Register("ContentType", typeof(InputTypes), typeof(SettingsTextBox), new UIPropertyMetadata(InputTypes.String));

        /// <summary>
        /// For String input these are character counts; otherwise they are numeric bounds, held in
        /// microns or Celsius for unit-aware boxes and converted when checked. Null turns a bound
        /// off.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double?), typeof(SettingsTextBox), new UIPropertyMetadata(null));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double?), typeof(SettingsTextBox), new UIPropertyMetadata(null));

        /// <summary>
        /// MaxWords is checked only for String input, NonZero only for the numeric types.
        /// </summary>
        public static readonly DependencyProperty MaxWordsProperty = DependencyProperty.Register("MaxWords", typeof(int?), typeof(SettingsTextBox), new UIPropertyMetadata(null));
        public static readonly DependencyProperty NonZeroProperty = DependencyProperty.Register("NonZero", typeof(bool), typeof(SettingsTextBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty MotionUnitsProperty = DependencyProperty.Register("MotionUnits", typeof(bool), typeof(SettingsTextBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnMotionUnitsPropertyChanged));
        public static readonly DependencyProperty HeaterUnitsProperty = DependencyProperty.Register("HeaterUnits", typeof(bool), typeof(SettingsTextBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnHeaterUnitsPropertyChanged));
        
        /// <summary>
        /// Seeds both unit fields from Core, so the text is taken to be in the units active when
        /// the control is built. Every box subscribes, and each handler checks its own flag when
        /// the event arrives.
        /// </summary>
        public SettingsTextBox()
        {
            InitializeComponent();

            Core.MUnits_Changed += Core_MUnits_Changed;
            _CurrentUnits = Core.MUnits;

            Core.HUnits_Changed += Core_HUnits_Changed;
            _CurrentHUnits = Core.HUnits;
        }        
            
        public string StringValue
        {
            get
            {
                string value = "0";
                // Dispatcher.Invoke blocks until the UI thread has read the text, so this getter
                // can be called from other threads.
                this.Dispatcher.Invoke(() =>
                    value = textBox.Text);
                return value;
            }
        }

        public double NumericValue
        {
            get
            {
                string text = "0";
                this.Dispatcher.Invoke(() =>
                    text = textBox.Text);
                return Convert.ToDouble(text);
            }
        }

        public double MicronValue
        {
            get
            {
                // Reads the number as being in _CurrentUnits; with text "2" and _CurrentUnits in
                // millimetres, the result is 2 mm expressed in microns.
                return UnitConvert.MotionUnitsFromTo(_CurrentUnits, Obvavia.LLII_Core.Util.MotionUnits.Microns, NumericValue);
            }
        }

        /// <summary>
        /// The value in microns, as the 16-bit number a card takes
        /// </summary>
        public ushort Micron16
        {
            get
            {
                // Convert.ToUInt16 rounds to the nearest whole number with ties to even, so 12.5
                // gives 12 and 13.5 gives 14. It throws OverflowException if the rounded value
                // falls outside 0 to 65535.
                return Convert.ToUInt16(MicronValue);
            }
        }

        public double MilliValue
        {
            get
            {
                return UnitConvert.MotionUnitsFromTo(_CurrentUnits, Obvavia.LLII_Core.Util.MotionUnits.Millimetres, NumericValue);
            }
        }

        public double CelsiusValue
        {
            get
            {
                // Temperatures are read as being in _CurrentHUnits, the same way the motion
                // getters use _CurrentUnits.
                return UnitConvert.Temperature(_CurrentHUnits, Obvavia.LLII_Core.Util.HeaterUnits.Celsius, NumericValue);
            }
        }

        public double FahrenheitValue
        {
            get
            {
                return UnitConvert.Temperature(_CurrentHUnits, Obvavia.LLII_Core.Util.HeaterUnits.Fahrenheit, NumericValue);
            }
        }

        public double KelvinValue
        {
            get
            {
                return UnitConvert.Temperature(_CurrentHUnits, Obvavia.LLII_Core.Util.HeaterUnits.Kelvin, NumericValue);
            }
        }

        public bool Error
        {
            get
            {
                return _Errors;
            }
        }

        public void SetStoredValue(string value)
        {
            // BeginInvoke queues the write and returns at once, so a StringValue read straight
            // afterwards on the UI thread still sees the old text. The write does not run the
            // focus-loss checks, so Error is left as it was.
            this.Dispatcher.BeginInvoke((Action)delegate ()
                { textBox.Text = value; });
        }

        public double LabelWidth
        {
            get { return (double)GetValue(LabelWidthProperty); }
            set { SetValue(LabelWidthProperty, value); }
        }

        public string LabelContent
        {
            get { return (string)GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }

        public Thickness LabelMargin
        {
            get { return (Thickness)GetValue(LabelMarginProperty); }
            set { SetValue(LabelMarginProperty, value); }
        }

        public double TextWidth
        {
            get { return (double)GetValue(TextWidthProperty); }
            set { SetValue(TextWidthProperty, value); }
        }

        public string TextContent
        {
            get { return (string)GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public string PostContent
        {
            get { return (string)GetValue(PostContentProperty); }
            set { SetValue(PostContentProperty, value); }
        }
        public string PostSubContent
        {
            get { return (string)GetValue(PostSubContentProperty); }
            set { SetValue(PostSubContentProperty, value); }
        }

        public InputTypes ContentType
        {
            get { return (InputTypes)GetValue(ContentTypeProperty); }
            set { SetValue(ContentTypeProperty, value); }
        }

        public double? Minimum
        {
            get { return (double?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double? Maximum
        {
            get { return (double?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int? MaxWords
        {
            get { return (int?)GetValue(MaxWordsProperty); }
            set { SetValue(MaxWordsProperty, value); }
        }

        public bool NonZero
        {
            get { return (bool)GetValue(NonZeroProperty); }
            set { SetValue(NonZeroProperty, value); }
        }

        public bool MotionUnits
        {
            // Goes through Dispatcher.Invoke so the unit-changed handlers and other callers can
            // read the flag off the UI thread. The setter does not, so it has to be called on the
            // UI thread.
            get
            {
                bool Units = false;
                this.Dispatcher.Invoke(() =>
                    Units = (bool)GetValue(MotionUnitsProperty));
                return Units;
            }
            set
            {
                SetValue(MotionUnitsProperty, value);
            }
        }

        public bool HeaterUnits
        {
            get
            {
                bool Units = false;
                this.Dispatcher.Invoke(() =>
                   Units = (bool)GetValue(HeaterUnitsProperty));
                return Units;
            }
            set { SetValue(HeaterUnitsProperty, value); }
        }

        /// <summary>
        /// Raised on each Return key-up, whether or not focus actually moved.
        /// </summary>
        public event EventHandler<EventArgs> EnterPressed;

        /// <summary>
        /// Passes on the original focus-change args, with this control as sender.
        /// </summary>
        public event EventHandler<KeyboardFocusChangedEventArgs> TextBoxLostKeyboardFocus;

        /// <summary>
        /// Sets the visuals to show if there is an error or not, also displays an error message
        /// </summary>
        /// <param name="error">True if there is an error</param>
        /// <param name="message">Message to accompany the error (optional)</param>
        private void TextBoxError(bool error, string message = null)
        {
            _Errors = error;

            if (error)
            {
                // Styles are looked up in this control's own Resources. If a key is missing, the
                // as-cast yields null and the box falls back to its default style.
                textBox.Style = this.Resources["TextBoxRedStyle"] as Style;               
                lblError.Content = message;
                lblError.Visibility = Visibility.Visible;

                double errorheight = lblError.Height;
                // The grow runs from 0 to the label's Height each time an error is shown, so a
                // repeated error replays the slide-in even when one was already visible.
                DoubleAnimation growAnimation = new DoubleAnimation(0, errorheight, TimeSpan.FromSeconds(0.5));
                grdError.BeginAnimation(FrameworkElement.HeightProperty, growAnimation);
            }
            else
            {
                textBox.Style = this.Resources["TextBoxStyle"] as Style;

                // This method only ever makes the label Visible or Hidden. After the first error,
                // this test therefore always passes and the shrink runs on every later clear.
                // Before the first error it depends on the label's starting visibility.
                if (lblError.Visibility != Visibility.Collapsed)
                {
                    // Hidden, unlike Collapsed, keeps the label's layout space while grdError's
                    // height animates down to 0.
                    lblError.Visibility = Visibility.Hidden;

                    DoubleAnimation shrinkAnimation = new DoubleAnimation(lblError.Height, 0, TimeSpan.FromSeconds(0.5));
                    grdError.BeginAnimation(FrameworkElement.HeightProperty, shrinkAnimation);
                }
            }
        }

        /// <summary>
        /// Validates input defore text is added
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The checks run before the typed text reaches the box. String has no case here, so
            // any typed text is left alone.
            switch (ContentType)
            {
                //STRING: Any printable character from UTF-8
                case InputTypes.Int:
                    ValidationFunctions.CheckIsInt(e);
                    ValidationFunctions.CheckMinuses(sender, e);
                    break;

                case InputTypes.UInt:
                    ValidationFunctions.CheckIsUInt(e);
                    break;

                case InputTypes.Double:
                    // For both double types, the separator replacement is called before the
                    // numeric check.
                    ValidationFunctions.ReplaceOldSeperators(sender, e);
                    ValidationFunctions.CheckIsNumeric(e);
                    ValidationFunctions.CheckMinuses(sender, e);
                    break;

                case InputTypes.UDouble:
                    ValidationFunctions.ReplaceOldSeperators(sender, e);
                    ValidationFunctions.CheckIsUNumeric(e);
                    break;
            }
        }

        /// <summary>
        /// Validates input after the control has lost focus
        /// </summary>
        private void textBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Raised before any checking, so a subscriber reading Error sees the result of the
            // previous focus loss, not this one.
            if (TextBoxLostKeyboardFocus != null)
            {
                TextBoxLostKeyboardFocus(this, e);
            }

            // Checks stop at the first failure. Strings are tested for minimum, maximum, then word
            // count; numbers for minimum, maximum, then NonZero. Only the numeric branch parses,
            // so only it can reach the FormatException catch.
            try
            {
                double numeric;
                switch (ContentType)
                {
                    //STRING
                    case InputTypes.String:
                        int numChars = textBox.Text.Length;
                        int numWords = ValidationFunctions.NumberOfWords(textBox.Text);

                        // Example: with Minimum 3 and text "ab", numChars is 2, which is below 3,
                        // so the ErrorGreaterThanChars message is filled with 3 and the later
                        // checks are skipped.
                        if (Minimum != null && numChars < Minimum)
                        {
                            TextBoxError(true, String.Format(Application.Current.Resources["ErrorGreaterThanChars"].ToString(), Minimum));
                            return;
                        }
                        if (Maximum != null && numChars > Maximum)
                        {
                            TextBoxError(true, String.Format(Application.Current.Resources["ErrorLessThanChars"].ToString(), Maximum));
                            return;
                        }
                        if (MaxWords != null && numWords > MaxWords)
                        {
                            TextBoxError(true, String.Format(Application.Current.Resources["ErrorNoMoreThanWords"].ToString(), MaxWords));
                            return;
                        }

                        TextBoxError(false);
                        break;

                    default:
                        // Empty or non-numeric text throws here and shows ErrorValidNumber, so an
                        // empty numeric box is an error even with no bounds set.
                        numeric = Convert.ToDouble(textBox.Text);

                        //MINIMUM CHECK
                        if (Minimum != null)
                        {
                            double min = (double)Minimum;
                            // MotionUnits is tested first, so a box with both flags converts its
                            // bounds only as motion values. The target is Core.MUnits, the units
                            // now in force, not _CurrentUnits.
                            if (MotionUnits)
                            {
                                min = UnitConvert.MotionUnitsFromTo(Obvavia.LLII_Core.Util.MotionUnits.Microns, Core.MUnits, (double)Minimum);
                            }
                            else if (HeaterUnits)
                            {
                                min = UnitConvert.Temperature(Obvavia.LLII_Core.Util.HeaterUnits.Celsius, Core.HUnits, (double)Minimum);
                            }

                            if (numeric < min)
                            {
                                // The message shows the converted bound, so the limit appears in
                                // the units shown in the box's suffix.
                                TextBoxError(true, String.Format(Application.Current.Resources["ErrorGreaterThan"].ToString(), min));
                                return;
                            }
                        }

                        //MAXIMUM CHECK
                        if (Maximum != null)
                        {
                            double max = (double)Maximum;
                            if (MotionUnits)
                            {
                                max = UnitConvert.MotionUnitsFromTo(Obvavia.LLII_Core.Util.MotionUnits.Microns, Core.MUnits, (double)Maximum);
                            }
                            else if (HeaterUnits)
                            {
                                max = UnitConvert.Temperature(Obvavia.LLII_Core.Util.HeaterUnits.Celsius, Core.HUnits, (double)Maximum);
                            }

                            if (numeric > max)
                            {
                                TextBoxError(true, String.Format(Application.Current.Resources["ErrorLessThan"].ToString(), max));
                                return;
                            }
                        }

                        //NONZERO CHECK
                        if (NonZero && numeric == 0)
                        {
                            // Example: with NonZero, Minimum 5 and text "0", the minimum check
                            // fails first because 0 is below 5, so ErrorGreaterThan is shown
                            // instead of ErrorNonZero.
                            TextBoxError(true, Application.Current.Resources["ErrorNonZero"].ToString());
                            return;
                        }

                        TextBoxError(false);
                        break;
                }
            }
            catch (FormatException)
            {
                //Not a number
                TextBoxError(true, Application.Current.Resources["ErrorValidNumber"].ToString());
            }
        }

        /// <summary>
        /// The callback runs only on a real change, so the "0" default is not pushed into the box
        /// unless TextContent is set. Nothing in this class copies typed text back into
        /// TextContent.
        /// </summary>
        private static void OnTextContentPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SettingsTextBox).SetStoredValue(e.NewValue.ToString());
        }

        /// <summary>
        /// Moves to the next control on enter
        /// </summary>
        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                // On Return, focus moves to the next element in tab order. When the move succeeds,
                // the key is marked handled, and if the newly focused element is a TextBox its
                // text is selected so typing replaces it.
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                // Starts from whatever element holds keyboard focus at key-up time, not from
                // textBox itself.
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    if (keyboardFocus.MoveFocus(tRequest))
                    {
                        e.Handled = true;
                        keyboardFocus = Keyboard.FocusedElement as UIElement;
                        if (keyboardFocus is TextBox)
                        {
                            (keyboardFocus as TextBox).SelectAll();
                        }
                    }
                }

                // Raised even when nothing is focused or MoveFocus fails.
                if (EnterPressed != null)
                {
                    EnterPressed(this, new EventArgs());
                }
            }
        }

        public void SelectAll()
        {
            textBox.SelectAll();
        }

        private static void OnMotionUnitsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SettingsTextBox).RefreshMotionUnitsUI();
        }

        public void RefreshMotionUnitsUI()
        {
            // The suffix is set only while the flag is on, so turning MotionUnits off leaves the
            // last suffix in place. The write is queued on the dispatcher, so this can be called
            // from any thread.
            if (MotionUnits)
            {
                this.Dispatcher.BeginInvoke((Action)delegate ()
                    { PostContent = Core.MotionUnits(); });
            }
        }

        /// <summary>
        /// Updates this control's settings when settings are updated
        /// </summary>
        private void Core_MUnits_Changed(object sender, EventArgs e)
        {
            // Boxes not showing motion values ignore the event, and their _CurrentUnits keeps the
            // value set in the constructor.
            if (!MotionUnits)
            {
                return;
            }

            lock(_Lock)
            {
                MotionUnits unitsNow = Core.MUnits;

                // A change to the units already recorded leaves the text untouched.
                if (unitsNow != _CurrentUnits)
                {
                    RefreshMotionUnitsUI();

                    //Convert value to new unit type
                    double originalValue;
                    try
                    {
                        // Parses the text as it stands, in the old units. If parsing fails, the
                        // new units are adopted without touching the text, so later reads treat
                        // that text as already being in the new units.
                        originalValue = NumericValue;
                    }
                    catch (FormatException)
                    {
                        _CurrentUnits = unitsNow;
                        Core.Log("STB: Cannot convert value to new units FE");
                        return;
                    }
                    catch (OverflowException)
                    {
                        _CurrentUnits = unitsNow;
                        Core.Log("STB: Cannot convert value to new units OE");
                        return;
                    }

                    // The old number is converted from the recorded units to unitsNow, and the
                    // result becomes the new text.
                    double newValue = UnitConvert.MotionUnitsFromTo(_CurrentUnits, unitsNow, originalValue);

                    // _CurrentUnits is switched in the same queued step that sets TextContent.
                    // TextContent's callback then queues a further step that writes the box.
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        TextContent = newValue.ToString();

                        //Update saved settings
                        _CurrentUnits = unitsNow;
                    });
                }
            }
        }

        private static void OnHeaterUnitsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as SettingsTextBox).RefreshHeaterUnitsUI();
        }

        public void RefreshHeaterUnitsUI()
        {
            // Same rule as RefreshMotionUnitsUI: the temperature suffix changes only while
            // HeaterUnits is on.
            if (HeaterUnits)
            {
                this.Dispatcher.BeginInvoke((Action)delegate ()
                    { PostContent = Core.HeaterUnits(); });
            }
        }

        private void Core_HUnits_Changed(object sender, EventArgs e)
        {
            // Mirrors the motion handler, using HUnits, _CurrentHUnits and UnitConvert.Temperature
            // under the same lock.
            if (!HeaterUnits)
            {
                return;
            }

            lock(_Lock)
            {
                HeaterUnits unitsNow = Core.HUnits;

                if (unitsNow != _CurrentHUnits)
                {
                    RefreshHeaterUnitsUI();

                    //Convert value to new unit type
                    double originalValue;
                    try
                    {
                        // On a parse failure, the new temperature units are adopted and the text
                        // is left as it is, just as in the motion handler.
                        originalValue = NumericValue;
                    }
                    catch (FormatException)
                    {
                        _CurrentHUnits = unitsNow;
                        Core.Log("STB: Cannot convert value to new units FE");
                        return;
                    }
                    catch (OverflowException)
                    {
                        _CurrentHUnits = unitsNow;
                        Core.Log("STB: Cannot convert value to new units OE");
                        return;
                    }

                    double newValue = UnitConvert.Temperature(_CurrentHUnits, unitsNow, originalValue);

                    // The temperature units are recorded in the same queued step that sets
                    // TextContent, as in the motion handler.
                    this.Dispatcher.BeginInvoke((Action)delegate ()
                    {
                        TextContent = newValue.ToString();

                        //Update saved settings
                        _CurrentHUnits = unitsNow;
                    });
                }
            }
        }
    }
}
