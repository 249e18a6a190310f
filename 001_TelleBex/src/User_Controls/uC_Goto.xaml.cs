using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Obvavia.LLII_Core;
using TelleBex.UI_Classes;
using Util = Obvavia.LLII_Core.Util;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// A User Control with a bunch of Textboxes to allow the user to goto x,y,z+c values
    /// </summary>
    public partial class uC_Goto : UserControl
    {
        public uC_Goto()
        {
            InitializeComponent();
        }

        private IMotionCard DisplayCard;
        private IMotionCard CondensorCard;

        /// <summary>
        /// Connecting up this object to a Card to ensure we get the 'right' values etc
        /// </summary>
        /// <param name="TheCard"></param>
        public void Connect2Card(Card TheCard)
        {
            // Only motion cards are handled. Any other Card leaves the control as it was, and
            // DisplayCard stays null if it was never connected.
            if (TheCard is IMotionCard)
            {
                DisplayCard = TheCard as IMotionCard;
                // Starts with the C row collapsed and the Approach row shown. Only finding a type
                // 112 card below reverses that.
                HideC(true);

                //Now we need to HIDE rows depending on what Card type we are looking at
                if (DisplayCard.Type == 111 ||
                    DisplayCard.Type == 118)
                {
                    // Types 111 and 118 hide the Approach checkbox. The first non-null type 112
                    // card in Core.Cards becomes the condenser and brings in the C row. If there
                    // is none, the C row stays hidden.
                    cboxApp.Visibility = Visibility.Hidden;
                    // Cleared first so that reconnecting to a card with no type 112 partner does
                    // not keep a condenser found on an earlier connect.
                    CondensorCard = null;
                    foreach(Card C in Core.Cards)
                    {
                        if(C != null)
                        {
                            if(C.Type == 112)
                            {
                                CondensorCard = C as IMotionCard;
                                HideC(false);
                                break;
                            }
                        }
                    }                    
                }
                else
                {
                    //If we are Nano-XYZ or slider, should we not have the 
                    //Approach option selected.
                    if (DisplayCard.APresent == false)
                    {
                        // Unchecked before it is hidden, so Move cannot take the approach path
                        // through a box the user can no longer see.
                        cboxApp.IsChecked = false;
                        cboxApp.Visibility = Visibility.Hidden;
                    }
                }

                //We need to set the values
                Position P = DisplayCard.Position;

                // The label is reset to "X" because checking Approach switches it to "A".
                stbXA.LabelContent = "X";
                stbXA.TextContent = Util.UnitConvert.PrintMicronsToUnits(P.X);
                if (DisplayCard.XPresent)
                    HideXA(false);
                else
                    HideXA(true);

                stbY.TextContent = Util.UnitConvert.PrintMicronsToUnits(P.Y);
                if (DisplayCard.YPresent)
                    HideY(false);
                else
                    HideY(true);

                stbZ.TextContent = Util.UnitConvert.PrintMicronsToUnits(P.Z);
                if (DisplayCard.ZPresent)
                    HideZ(false);
                else
                    HideZ(true);

                // The control always opens in X,Y,Z mode, to match the label and rows set above.
                cboxApp.IsChecked = false;

                // stbC is only filled when a condenser was found, which is when the C row is
                // visible.
                if (CondensorCard != null)
                    stbC.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionC);
            }
        }

        /// <summary>
        /// Hides the row for XA
        /// </summary>
        /// <param name="hide"></param>
        private void HideXA(bool hide)
        {
            // A height of 0 star collapses the row but keeps it in the grid. 1 star gives it an
            // equal share with the other visible star rows.
            if (hide)
                rowXA.Height = new GridLength(0, GridUnitType.Star);
            else
                rowXA.Height = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Hides or show the row for Y
        /// </summary>
        /// <param name="hide"></param>
        private void HideY(bool hide)
        {
            if (hide)
                rowY.Height = new GridLength(0, GridUnitType.Star);
            else
                rowY.Height = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Hides or show the row for Z
        /// </summary>
        /// <param name="hide"></param>
        private void HideZ(bool hide)
        {
            if (hide)
                rowZ.Height = new GridLength(0, GridUnitType.Star);
            else
                rowZ.Height = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Shows or hides the row for C
        /// </summary>
        /// <param name="hide"></param>
        private void HideC(bool hide)
        {
            // The C row and the Approach row are never shown together: one is always visible and
            // the other collapsed.
            if (hide)
            {
                rowC.Height = new GridLength(0, GridUnitType.Star);
                rowApp.Height = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                rowC.Height = new GridLength(1, GridUnitType.Star);
                rowApp.Height = new GridLength(0, GridUnitType.Star);
            }            
        }

        /// <summary>
        /// Bit of code to ensure we can actually move what we want to Move
        /// </summary>
        private void Move()
        {
            #region Approach
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as unchecked.
            if(cboxApp.IsChecked == true)
            {
                //We are doing our approach go to setup, so we need to check the
                //Textbox for XA is valid only
                if (stbXA.Error)
                {
                    // An invalid A entry is replaced by the current A position and no move is sent
                    // this time. Pressing Move again then uses that value.
                    stbXA.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionA);
                }
                else
                {
                    DisplayCard.MoveAbsoluteApproach(stbXA.MicronValue);
                }
            }
            #endregion
            #region XYZC
            else
            {
                try
                {
                    //We are straight going to a X,Y,Z,C position
                    //Are we valid?
                    if (stbXA.Error)
                    {
                        // An invalid entry is replaced by the card's current position for that
                        // axis, so the move below sends that axis to where it already is.
                        stbXA.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionX);
                    }
                    if (stbY.Error)
                    {
                        stbY.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionY);
                    }
                    if (stbZ.Error)
                    {
                        stbZ.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionZ);
                    }

                    //Now we create a Position structure and issue the MOVE
                    Position P = new Position();

                    P.X = stbXA.MicronValue;
                    P.Y = stbY.MicronValue;
                    P.Z = stbZ.MicronValue;

                    DisplayCard.MoveAbsolute(P.X, P.Y, P.Z);

                    //If we are MULTIPLE or NANO-XYZA - condensor used
                    if (CondensorCard != null)
                    {
                        if (stbC.Error)
                        {
                            stbC.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionC);
                        }
                        else
                        {
                            // Starts from the condenser's own position so that only its Z changes.
                            // X and Y are sent back as they were read.
                            P = CondensorCard.Position;
                            P.Z = stbC.MicronValue;
                            CondensorCard.MoveAbsolute(P.X, P.Y, P.Z);
                        }
                    }
                }
                catch (System.FormatException)
                {
                    // A FormatException while reading the values shows a localised message. Every
                    // step after the throwing one is skipped, including any move not yet issued.
                    MessageBox.Show(System.Windows.Application.Current.Resources["EnterValidNumber"].ToString(),
                       System.Windows.Application.Current.Resources["Error"].ToString(),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            #endregion

            // Both paths return focus to XA and select its text, so the next value can be typed
            // and sent with Enter straight away.
            stbXA.Focus();
            stbXA.SelectAll();
        }
        #region Controls
        /// <summary>
        /// When we check the approach box we only show XA and the done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is read here, so the same handler serves both checking and unchecking.
            if (cboxApp.IsChecked == true)
            {
                Core.Log("Goto UC Approach Checked");
                // Approach mode uses only the XA row, which holds the A position. The Y and Z rows
                // are collapsed.
                rowZ.Height = new GridLength(0, GridUnitType.Star);
                rowY.Height = new GridLength(0, GridUnitType.Star);
                stbXA.LabelContent = "A";
                stbXA.TextContent = Util.UnitConvert.PrintMicronsToUnits(DisplayCard.PositionA);          
            }
            else
            {
                Core.Log("Goto UC Approach Unchecked");
                // Leaving approach mode refills X, Y and Z from the card, so anything typed before
                // is discarded.
                rowZ.Height = new GridLength(1, GridUnitType.Star);
                rowY.Height = new GridLength(1, GridUnitType.Star);
                stbXA.LabelContent = "X";
                Position P = DisplayCard.Position;
                stbXA.TextContent = Util.UnitConvert.PrintMicronsToUnits(P.X);
                stbY.TextContent = Util.UnitConvert.PrintMicronsToUnits(P.Y);
                stbZ.TextContent = Util.UnitConvert.PrintMicronsToUnits(P.Z);                
            }
        }

        /// <summary>
        /// wrapper for Removing Old Seperators
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The order matters: separators are replaced first, then minus signs are checked, then
            // the numeric check runs on the result.
            ValidationFunctions.ReplaceOldSeperators(sender, e);
            ValidationFunctions.CheckMinuses(sender, e);
            ValidationFunctions.CheckIsNumeric(e);
        }

        /// <summary>
        /// Simple wrapper for triggering the 
        /// moves.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            Core.Log("Goto UC Move Clicked");
            Move();
        }

        /// <summary>
        /// Another wrapper to catch the 'ENTER' key
        /// press
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tboxXA_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Every text box moves on Return in the same way, so the move can be triggered from
            // any axis.
            if (e.Key == Key.Return)
                Move();
        }

        private void tboxY_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                Move();
        }

        private void tboxZ_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                Move();
        }

        private void tboxC_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                Move();
        }

        /// <summary>
        /// At the point of LOADING we need to ensure that the XA text box is focused and the 
        /// test is 'highlighted'. This will guide the user in entering a value and pressing enter
        /// to carry out the move.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //We need to ensure that the XA text box is focused and the text is highlighted. This
            //will allow the user to simply enter a number.
            stbXA.Focus();
            stbXA.SelectAll();
        }
        #endregion

    }
}
