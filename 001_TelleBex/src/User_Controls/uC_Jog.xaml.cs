/*
 * Lets the user jog a motion card by fixed steps and edit those step sizes. Connect2Card binds the
 * control to a card and fills each axis box with its step size. It also decides whether the fourth
 * group drives the card's A axis or, for card types 111 and 118, the Z axis of the first type 112
 * card in Core.Cards, relabelled C. Each jog button reads its step from a box and runs one
 * relative move on a background task, with _quickClick letting only one move run at a time. Save
 * writes the edited steps back to the same cards.
 */
using Obvavia.LLII_Core;
using Obvavia.LLII_Core.Util;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelleBex.User_Controls
{
    /// <summary>
    /// Interaction logic for uC_Jog.xaml
    /// </summary>
    public partial class uC_Jog : UserControl
    {

        public uC_Jog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Card moved by the X, Y and Z buttons and whose step sizes fill the X, Y and Z boxes. It
        /// stays null until Connect2Card receives an IMotionCard, and the jog handlers and Save use
        /// it without a null check.
        /// </summary>
        private IMotionCard DisplayCard;
        /// <summary>
        /// When set, the A/C group moves this card's Z axis instead of DisplayCard's approach axis,
        /// and its Z step is shown and saved through stbAC.
        /// </summary>
        private IMotionCard CondensorCard;
        /// <summary>
        /// Set only when a connected card is a Motion2Card; its StepSizeA fills and receives the
        /// A/C box when no condensor card is set.
        /// </summary>
        private Motion2Card M2Card;

        /// <summary>
        /// Cards that are not IMotionCard are ignored. Labels start as A and the group's visibility
        /// is settled before the condensor search, which may then switch the labels to C and show
        /// the group.
        /// </summary>
        public void Connect2Card(Card TheCard)
        {
            if (TheCard is IMotionCard)
            {
                DisplayCard = (IMotionCard)TheCard;
                if (TheCard is Motion2Card)
                {
                    M2Card = (Motion2Card)TheCard;
                }
                Units();
                AnotC(true);
                HideAC(!(DisplayCard.AExists));

                // Each HideAC call raises WidthChanged, so a subscriber can get 400 or 510 more
                // than once during one connection. The visibility left by this test stays unless a
                // condensor card is found below.
                if (DisplayCard is MotionCard) // The Motion1 has no a axis
                {
                    HideAC(true);
                }
                else
                {
                    HideAC(false);
                }

                if  ((DisplayCard.Type == 111) || (DisplayCard.Type == 118))
                {
                    // Cleared before the search so a condensor card from an earlier connection is
                    // not kept. The first non-null card with Type 112 wins, and the cast throws if
                    // that card is not an IMotionCard.
                    CondensorCard = null;
                    foreach (Card C in Core.Cards)
                    {
                        if (C != null)
                        {
                            if (C.Type == 112)
                            {
                                CondensorCard = (IMotionCard)C;
                                stbAC.TextContent = UnitConvert.PrintMicronsToUnits(CondensorCard.StepSizeZ);
                                AnotC(false);
                                HideAC(false);
                                break;
                            }
                        }
                    }
                }

            }
        }

        public event EventHandler<UI_Classes.WidthChangedEventArgs> WidthChanged;
        /// <summary>
        /// Converts the cards' micron step sizes to display text with UnitConvert. The A/C box
        /// takes the condensor Z step when one is set, else the Motion2Card A step, and is left
        /// unchanged if neither exists.
        /// </summary>
        private void Units()
        {
            stbX.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.StepSizeX);
            stbY.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.StepSizeY);
            stbZ.TextContent = UnitConvert.PrintMicronsToUnits(DisplayCard.StepSizeZ);
            if (CondensorCard == null)
            {
                if (M2Card != null)
                {
                    stbAC.TextContent = UnitConvert.PrintMicronsToUnits(M2Card.StepSizeA);
                }
            }
            else
            {
                stbAC.TextContent = UnitConvert.PrintMicronsToUnits(CondensorCard.StepSizeZ);
            }
        }

        /// <summary>
        /// Shows or hides the A/C box and group together and tells any WidthChanged subscriber the
        /// width needed: 400 without the group and 510 with it.
        /// </summary>
        private void HideAC(bool hide)
        {
            if (hide)
            {
                stbAC.Visibility = Visibility.Hidden;
                grpAC.Visibility = Visibility.Hidden;
                if (WidthChanged != null)
                {
                    WidthChanged(this, new UI_Classes.WidthChangedEventArgs(400));
                }
            }
            else
            {
                stbAC.Visibility = Visibility.Visible;
                grpAC.Visibility = Visibility.Visible;
                if (WidthChanged != null)
                {
                    WidthChanged(this, new UI_Classes.WidthChangedEventArgs(510));
                }
            }
        }

        /// <summary>
        /// Relabels the fourth box, group and button tooltips as A when true or C when false. Only
        /// the text changes; which card the buttons move is decided in the click handlers.
        /// </summary>
        private void AnotC(bool A)
        {
            if (A)
            {
                stbAC.LabelContent = "A";
                grpAC.Header = "A";
                btnACm.ToolTip = "A-";
                btnACp.ToolTip = "A+";
            }
            else
            {
                stbAC.LabelContent = "C";
                grpAC.Header = "C";
                btnACm.ToolTip = "C-";
                btnACp.ToolTip = "C+";
            }
        }

        /// <summary>
        /// Must follow Connect2Card, because DisplayCard is used without a null check. The A/C
        /// value is routed the same way Units reads it: condensor Z first, else Motion2Card A, else
        /// nowhere.
        /// </summary>
        public void Save()
        {
            DisplayCard.StepSizeX = X();
            DisplayCard.StepSizeY = Y();
            DisplayCard.StepSizeZ = Z();
            if (CondensorCard == null)
            {
                if (M2Card != null)
                {
                    M2Card.StepSizeA = AC();
                }
            }
            else
            {
                CondensorCard.StepSizeZ = AC();
            }
        }

        /// <summary>
        /// Called inside the jog tasks, so a move uses whatever value the box holds when its task
        /// runs.
        /// </summary>
        private double X()
        {
            return stbX.MicronValue;
        }

        private double Y()
        {
            return stbY.MicronValue;
        }

        private double Z()
        {
            return stbZ.MicronValue;
        }

        private double AC()
        {
            return stbAC.MicronValue;
        }

        /// <summary>
        /// 0 when no jog is running and 1 while one is. Handlers claim it with CompareExchange and
        /// their tasks release it in finally.
        /// </summary>
        private int _quickClick;

        private void btnXpYm_Click(object sender, RoutedEventArgs e)
        {
            // Only the click that swaps 0 to 1 starts a move; clicks that arrive while a move runs
            // are dropped, not queued. For example, an X step of 10 and a Y step of 5 move by
            // (+10, -5, 0).
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC XpYm");
                // The move runs off the UI thread. Exceptions are logged, not rethrown, and
                // finally clears the flag even when the move fails; otherwise every jog button
                // would stay locked.
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(X(), -Y(), 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC XpYm " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        /// <summary>
        /// The remaining jog handlers repeat this gate-and-task pattern and differ only in the log
        /// text and in which signed steps go to MoveRelative.
        /// </summary>
        private void btnXp_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC Xp");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(X(), 0, 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC Xp " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnXpYp_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC XpYp");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(X(), Y(), 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC XpYp " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnYm_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC Ym");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(0, -Y(), 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC Ym " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnYp_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC Yp");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(0, Y(), 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC Yp " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnXmYm_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC XmYm");
                Task T = new Task(() =>
                {
                    try
                    {
                        // Both steps are negated, so an X step of 10 and a Y step of 5 move by
                        // (-10, -5, 0).
                        DisplayCard.MoveRelative(-X(), -Y(), 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC XmYm " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnXm_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC Xm");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(-X(), 0, 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC Xm " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnXmYp_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC XmYp");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(-X(), Y(), 0);
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC XmYp " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnZp_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC Zp");
                Task T = new Task(() =>
                {
                    try
                    {
                        // Z jogs pass the step as the third MoveRelative argument, with X and Y at
                        // zero.
                        DisplayCard.MoveRelative(0, 0, Z());
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC Zp " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        private void btnZm_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC Zm");
                Task T = new Task(() =>
                {
                    try
                    {
                        DisplayCard.MoveRelative(0, 0, -Z());
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC Zm " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        /// <summary>
        /// Without a condensor card the step goes to DisplayCard.MoveRelativeApproach. With one, it
        /// becomes a Z move of the condensor card, matching the C label set in Connect2Card.
        /// </summary>
        private void btnACp_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC ACp");
                Task T = new Task(() =>
                {
                    try
                    {
                        if (CondensorCard == null)
                        {
                            DisplayCard.MoveRelativeApproach(AC());
                        }
                        else
                        {
                            CondensorCard.MoveRelative(0, 0, AC());
                        }
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC ACp " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        /// <summary>
        /// Same routing as btnACp, with the step negated.
        /// </summary>
        private void btnACm_Click(object sender, RoutedEventArgs e)
        {
            if (0 == Interlocked.CompareExchange(ref this._quickClick, 1, 0))
            {
                Core.Log("Jog UC ACm");
                Task T = new Task(() =>
                {
                    try
                    {
                        if (CondensorCard == null)
                        {
                            DisplayCard.MoveRelativeApproach(-AC());
                        }
                        else
                        {
                            CondensorCard.MoveRelative(0, 0, -AC());
                        }
                    }
                    catch (Exception ex)
                    {
                        Core.Log("Jog UC ACm " + ex.ToString());
                    }
                    finally
                    {
                        Interlocked.Exchange(ref this._quickClick, 0);
                    }
                });
                T.Start();
            }
        }

        /// <summary>
        /// Marking the double-click handled stops it routing on to later handlers.
        /// </summary>
        private void btnXpYm_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
