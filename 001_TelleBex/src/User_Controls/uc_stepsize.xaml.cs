/*
 * Edits the step size of a connected motion card. The card's signed value is split into a
 * magnitude shown in the text box and a direction shown by the Reverse toggle. Connect stores the
 * card and calls Refresh, which reads the card into the controls. SetStepSize goes the other way:
 * it writes the box's micron value back, negated when Reverse is set. Enter, losing focus and
 * toggling Reverse all write back, but only Enter raises StepSizeChanged.
 */
using TelleBex.UI_Classes;
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_StepSize.xaml
    /// </summary>
    public partial class uC_StepSize : UserControl
    {
        private bool _Reverse = false;

        private IMotionCard _Card;

        public uC_StepSize()
        {
            InitializeComponent();
        }
        
        public void Connect(IMotionCard card)
        {
            this._Card = card;
            this.Refresh();
        }


        public bool Reverse 
        {
            get { return _Reverse; }
            set 
            { 
                _Reverse = value;
                // When the toggle's checked state actually changes, its Checked or Unchecked
                // handler calls SetStepSize, so a Refresh can write the value back to the card.
                this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.btnReverse.IsChecked = _Reverse;
                    }));
            }
        }

        public event EventHandler<EventArgs> StepSizeChanged;

        public void Refresh()
        {
            if (_Card != null)
            {
                // A negative card value means reverse: StepSize -250 shows the text for 250
                // microns and sets Reverse to true.
                if (_Card.StepSize < 0)
                {
                    stbSize.TextContent = UnitConvert.PrintMicronsToUnits(Math.Abs(_Card.StepSize));
                    Reverse = true;
                }
                else
                {
                    stbSize.TextContent = UnitConvert.PrintMicronsToUnits(_Card.StepSize);
                    Reverse = false;
                }

                // Selecting all the text lets the next typing replace the whole value.
                stbSize.Focus();
                stbSize.SelectAll();
            }
            
        }

        public void SetStepSize()
        {             
            double size = stbSize.MicronValue;

            if (Reverse)
            {
                size = -size; 
            }

            // Requires Connect first; with no card stored, this throws a NullReferenceException.
            _Card.StepSize = size;
        }

        #region events

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TelleBex.UI_Classes.ValidationFunctions.ReplaceOldSeperators(sender, e);
            TelleBex.UI_Classes.ValidationFunctions.CheckIsUNumeric(e);
        }

        private void btnReverse_Unchecked(object sender, RoutedEventArgs e)
        {
            // Sets the field rather than the Reverse property, so the toggle is not updated again
            // from its own event.
            _Reverse = false;
            SetStepSize();
        }

        private void btnReverse_Checked(object sender, RoutedEventArgs e)
        {
            _Reverse = true;
            SetStepSize();
        }

        private void stbSize_TextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SetStepSize();
        }

        private void stbSize_EnterPressed(object sender, EventArgs e)
        {
            this.SetStepSize();
            if(StepSizeChanged != null) StepSizeChanged(this, new EventArgs());
        }

        private void UserControl_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Prevents flipping through controls when attempting to edit.
            e.Handled = true;
        }

        #endregion
    }
}
