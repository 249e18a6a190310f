/*
 * Two classes turn menu commands into actions on one motion card each: Motion2Functions drives a
 * Motion2Card and MotionFunctions drives a MotionCard, and both extend MenuFunctions and implement
 * IMotionFunctions. Most commands either set or toggle a card property, ask for a Yes/No or
 * OK/Cancel confirmation before calling the card, or open a tool window. Tool windows are cached
 * in fields, replaced once closed, and then connected to the card and shown on their own
 * dispatcher. The joystick window is built on a dedicated STA thread, and a lock plus a reset
 * event make callers wait until it exists. Visibility queries read the card's subtype, presence
 * flags and firmware version.
 */
using Obvavia.LLII_Core;

using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using TelleBex.Windows;


namespace TelleBex.UI_Classes
{
    /// <summary>
    /// Menu command handler for a Motion2Card; every command targets DisplayCard, and the tool
    /// windows it opens are cached one per field.
    /// </summary>
    public class Motion2Functions : MenuFunctions, IMotionFunctions
    {
        /// <summary>
        /// Set once in a constructor and never reassigned in this class, so every command below
        /// reaches the same card.
        /// </summary>
        Motion2Card DisplayCard;
        /// <summary>
        /// Set only by the two-card constructor and left null by the single-card one.
        /// </summary>
        Motion2Card CondensorCard;
        /// <summary>
        /// Each window field holds the last window opened for that tool, so a repeated menu click
        /// brings the same window forward instead of opening another.
        /// </summary>
        WinCreeperSlide winCreeper;
        WinGoto winGoto;
        WinJoy winJoy;
        WinJog winJog;
        WinAngle2 winAngle;
        WinMOC2 winMoc;
        WinLimits winLimits;
        WinM2Temperatures winM2Temperatures;
        WinZ2Calibrate winZCal;

        /// <summary>
        /// Starts unset. NewJoy resets it, and the window thread sets it right after assigning
        /// winJoy, so a waiter knows the field holds the new window.
        /// </summary>
        ManualResetEvent joySignal = new ManualResetEvent(false);
        /// <summary>
        /// Serializes Joy so that two concurrent callers cannot each spawn a window thread and race
        /// on winJoy.
        /// </summary>
        Object joyLock = new object();

        public Motion2Functions(Motion2Card TheCard)
        {
            if (TheCard == null)
            {
                throw new ArgumentNullException("Motion2Card cannot be null");
            }
            DisplayCard = TheCard;
        }

        /// <summary>
        /// Chains to the single-card constructor, so a null TheCard throws before ConCard is
        /// checked.
        /// </summary>
        public Motion2Functions(Motion2Card TheCard, Motion2Card ConCard) : this(TheCard)
        {
            if (ConCard == null)
            {
                throw new ArgumentNullException("Motion2Card cannot be null");
            }
            CondensorCard = ConCard;
        }

        public Motion2Card Card()
        {
            return DisplayCard;
        }

        public override Card GetCard()
        {
            return DisplayCard;
        }

        /// <summary>
        /// Both constructors reject null and nothing here reassigns DisplayCard, so this returns
        /// true for any constructed instance.
        /// </summary>
        public Boolean CardConnected()
        {
            if (DisplayCard == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops every card in Core.Cards that implements IMotionCard, not only DisplayCard, so one
        /// Stop halts all motion hardware; other card types are skipped.
        /// </summary>
        public void Stop()
        {
            foreach (Card aCard in Core.Cards)
            {
                if (aCard is IMotionCard)
                    ((IMotionCard)aCard).Stop();
            }

        }

        public void HomeIn()
        {
            DisplayCard.HomeIn();
        }

        public void HomeOut()
        {
            DisplayCard.HomeOut();
        }

        public void StepIn()
        {
            DisplayCard.StepIn();
        }

        public void StepOut()
        {
            DisplayCard.StepOut();
        }

        public void UpdatePPLPresent()
        {
            DisplayCard.UpdatePPLUID();
        }

        /// <summary>
        /// Toggles the card flag, so two calls leave it as it was.
        /// </summary>
        public void Approach()
        {
            DisplayCard.ApproachEnable = !DisplayCard.ApproachEnable;
        }

        public void ChangeObjective()
        {
            DisplayCard.ChangeObjective();
        }

        public void MPlus()
        {
            DisplayCard.SavePoint();
        }

        public void MR()
        {
            DisplayCard.GotoPoint();
        }

        public void MRB()
        {
            DisplayCard.GotoPrevious();
        }

        public void MC()
        {
            DisplayCard.ClearPoints();
        }

        /// <summary>
        /// Passes DisplayCard to the inherited StoredPoints(card) overload.
        /// </summary>
        public void StoredPoints()
        {
            StoredPoints(DisplayCard);
        }

        /// <summary>
        /// Opens the window when the field is null, replaces it if it was closed, then binds it to
        /// the card and brings it to the front; Goto, Limits, TemperaturesGraph, Jog, SetAngle and
        /// MOC follow the same pattern.
        /// </summary>
        public void Creeper()
        {
            if (winCreeper == null)
            {
                winCreeper = new WinCreeperSlide();
            }
            // A WPF window cannot be shown again after it has been closed, so a closed instance is
            // swapped for a fresh one rather than reused.
            if (winCreeper.WindowClosed())
            {
                winCreeper = new WinCreeperSlide();
            }
            // Connect2Card, Show and Activate run on the window's own dispatcher thread, which WPF
            // requires when the caller is on another thread.
            winCreeper.Dispatcher.Invoke(() =>
            {
                winCreeper.Connect2Card(DisplayCard);
                winCreeper.Show();
                winCreeper.Activate();
            });
        }

        /// <summary>
        /// Same reuse or replace pattern as Creeper, for the goto window.
        /// </summary>
        public void Goto()
        {
            if (winGoto == null)
            {
                winGoto = new WinGoto();
            }
            if (winGoto.WindowClosed())
            {
                winGoto = new WinGoto();
            }
            winGoto.Dispatcher.Invoke(() =>
            {
                winGoto.Connect2Card(DisplayCard);
                winGoto.Show();
                winGoto.Activate();
            });
        }

        /// <summary>
        /// Same reuse or replace pattern, for the limits window.
        /// </summary>
        public void Limits()
        {
            if (winLimits == null)
            {
                winLimits = new WinLimits();
            }
            if (winLimits.WindowClosed())
            {
                winLimits = new WinLimits();
            }

            winLimits.Dispatcher.Invoke(() =>
            {
                winLimits.Connect2Card(DisplayCard);
                winLimits.Show();
                winLimits.Activate();
            });

        }

        /// <summary>
        /// Same reuse or replace pattern, for the temperatures window.
        /// </summary>
        public void TemperaturesGraph()
        {
            if (winM2Temperatures == null)
            {
                winM2Temperatures = new WinM2Temperatures();
            }
            if (winM2Temperatures.WindowClosed())
            {
                winM2Temperatures = new WinM2Temperatures();
            }

            winM2Temperatures.Dispatcher.Invoke(() =>
            {
                winM2Temperatures.Connect2Card(DisplayCard);
                winM2Temperatures.Show();
                winM2Temperatures.Activate();
            });
        }

        /// <summary>
        /// Shows the joystick window. Unlike the other windows, it lives on its own thread, so
        /// creating it means waiting on joySignal until that thread has assigned winJoy.
        /// </summary>
        public void Joy()
        {
            lock (joyLock)
            {
                // NewJoy returns before the window exists, so WaitOne blocks here until the new
                // thread sets winJoy; without the wait, the next line could read null or the old
                // window.
                if (winJoy == null)
                {
                    NewJoy();
                    joySignal.WaitOne();
                }
                // Also runs right after a fresh creation above, where the new window has not been
                // closed, so normally only one thread is started.
                if (winJoy.WindowClosed())
                {
                    NewJoy();
                    joySignal.WaitOne();
                }


                // Invoke blocks the caller, still holding joyLock, until the window's thread has
                // connected and shown it.
                winJoy.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        winJoy.Connect2Card(DisplayCard);
                        winJoy.Show();
                        winJoy.Activate();
                    }
                    catch
                    {
                        // If connecting or showing fails, a new window and thread are created.
                        // This code runs on the old window's dispatcher thread, which waits there
                        // for the new window, then hands the same three calls to the new window's
                        // dispatcher.
                        NewJoy();
                        joySignal.WaitOne();
                        winJoy.Dispatcher.Invoke(() =>
                        {
                            winJoy.Connect2Card(DisplayCard);
                            winJoy.Show();
                            winJoy.Activate();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Starts a thread that owns a new joystick window and its message loop. It returns at
        /// once, so callers must wait on joySignal before touching winJoy.
        /// </summary>
        public void NewJoy()
        {
            // Clears any earlier Set first; otherwise a WaitOne after this call would return at
            // once while winJoy still held the previous window.
            joySignal.Reset();

            Thread newWindowThread = new Thread(new ThreadStart(() =>
            {
                // A window belongs to the thread that creates it, so building it here ties it to
                // this thread's dispatcher, not the caller's.
                winJoy = new WinJoy();
                joySignal.Set();
                // Runs this thread's message loop so the window can respond; the call blocks until
                // that dispatcher shuts down.
                Dispatcher.Run();
            }));
            // WPF windows need a single-threaded apartment, and the apartment must be set before
            // Start.
            newWindowThread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive at exit while the window's
            // message loop is still running.
            newWindowThread.IsBackground = true;
            newWindowThread.Start();
        }

        /// <summary>
        /// Same reuse or replace pattern, for the jog window.
        /// </summary>
        public void Jog()
        {
            if (winJog == null)
            {
                winJog = new WinJog();
            }
            if (winJog.WindowClosed())
            {
                winJog = new WinJog();
            }
            winJog.Dispatcher.Invoke(() =>
            {
                winJog.Connect2Card(DisplayCard);
                winJog.Show();
                winJog.Activate();
            });
        }


        public bool FixedHomeIn()
        {
            return DisplayCard.FixedHomeIn;
        }
        /// <summary>
        /// Calls the card only on Yes; No leaves the home out position unchanged.
        /// </summary>
        public void SetHomeOutPosition()
        {
            if (MessageBox.Show("Are you sure you want to set the current Position to be Home Out?", "Set Home Out Position", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DisplayCard.SetHomeOutPosition();
            }
        }

        /// <summary>
        /// Asks for a new Z offset, starting from the card's current one, and changes only Z when
        /// the dialog is confirmed.
        /// </summary>
        public void SetDynamicHomeInOffset()
        {
            Tuple<Double, Boolean?> z_offset = WindowControl.MUnitDialog("Set Dynamic Home In  Offset", "Please enter the Offset after Home In", DisplayCard.Offset.Z);
            // Item2 is a nullable bool; both null and false count as cancel, and then Offset is
            // left untouched.
            if (z_offset.Item2.GetValueOrDefault())
            {
                // Position is filled field by field and written back whole, keeping X and Y. For
                // example, an offset of (1, 2, 3) with 5 entered becomes (1, 2, 5).
                Position newOffset;
                newOffset.X = DisplayCard.Offset.X;
                newOffset.Y = DisplayCard.Offset.Y;
                newOffset.Z = z_offset.Item1;
                DisplayCard.Offset = newOffset;
            }
        }

        /// <summary>
        /// Yes sets FixedHomeIn to true; No changes nothing.
        /// </summary>
        public void SetFixedHomeIn()
        {
            if (MessageBox.Show("Are you sure you want to set the current Position to be the Fixed Home In", "Set Fixed Home In Position", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DisplayCard.FixedHomeIn = true;
            }
        }

        /// <summary>
        /// Yes sets FixedHomeIn to false, the opposite of SetFixedHomeIn; No changes nothing.
        /// </summary>
        public void SetDynamicHomeIn()
        {
            if (MessageBox.Show("Are you sure you want to use Dynamic Home In", "Set Dynamic Home In", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DisplayCard.FixedHomeIn = false;
            }
        }

        /// <summary>
        /// Hands this card to the step size input window.
        /// </summary>
        public void SetStepSize()
        {
            WinStepSize.InputStepSize(Card());
        }

        /// <summary>
        /// RX, RY, RZ and RC each flip the matching boolean on the card. In this class RDX through
        /// RDC also flip booleans, whereas MotionFunctions negates numeric values for them.
        /// </summary>
        public void RX()
        {
            DisplayCard.RX = !DisplayCard.RX;
        }

        public void RY()
        {
            DisplayCard.RY = !DisplayCard.RY;
        }

        public void RZ()
        {
            DisplayCard.RZ = !DisplayCard.RZ;
        }

        public void RC()
        {
            DisplayCard.RC = !DisplayCard.RC;
        }

        public void RDX()
        {
            DisplayCard.RDX = !DisplayCard.RDX;
        }

        public void RDY()
        {
            DisplayCard.RDY = !DisplayCard.RDY;
        }

        public void RDZ()
        {
            DisplayCard.RDZ = !DisplayCard.RDZ;
        }

        public void RDC()
        {
            DisplayCard.RDC = !DisplayCard.RDC;
        }

        /// <summary>
        /// If AutoAngle is already on, the current ApproachAngle is written back through its
        /// setter; otherwise SetAutoAngle is called.
        /// </summary>
        public void AutoAngle()
        {
            if (DisplayCard.AutoAngle)
            {
                DisplayCard.ApproachAngle = DisplayCard.ApproachAngle;
            }
            else
            {
                DisplayCard.SetAutoAngle();
            }
        }

        /// <summary>
        /// Same reuse or replace pattern, for the angle window.
        /// </summary>
        public void SetAngle()
        {
            if (winAngle == null)
            {
                winAngle = new WinAngle2();
            }
            if (winAngle.WindowClosed())
            {
                winAngle = new WinAngle2();
            }
            winAngle.Dispatcher.Invoke(() =>
            {
                winAngle.Connect2Card(DisplayCard);
                winAngle.Show();
                winAngle.Activate();
            });
        }

        /// <summary>
        /// Walks the user through calibrating the angle sensor: a +angle point, then a -angle
        /// point, then 0°. Each step runs only after OK, and Cancel at any prompt ends the sequence
        /// with the later steps skipped.
        /// </summary>
        public void CalibrateAngle()
        {

            // The default calibration angle is 90 degrees, and Type 117 lowers it to 60. Either
            // value fits in the byte cast used below.
            int angle = 90;

            if (MessageBox.Show("Are you sure you want to calibrate the angle sensor", "Calibrating Angle Sensor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Because of short-circuiting, the bracket prompt is shown only for Type 108; any
                // answer other than OK returns before calibration starts.
                if (DisplayCard.Type == 108 && MessageBox.Show("Remove bracket from rotary with a 2mm allen key. This allows the rotary to be move to both ends of its travel.", "Removing Bracket", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                    return;

                if (DisplayCard.Type == 117)
                {
                    angle = 60;
                }
                // For Type 117 the prompts read 60°, then -60°, then 0°; for other types they read
                // 90°, -90° and 0°.
                if (MessageBox.Show("Set the rotary axis to be physically at " + angle + "°", "Calibrating Angle Sensor", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    DisplayCard.CalibrateAngle((byte)angle);
                    if (MessageBox.Show("Set the rotary axis to be physically at " + (0 - angle) + "°", "Calibrating Angle Sensor", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        DisplayCard.CalibrateAngle((byte)angle);
                        if (MessageBox.Show("Set the rotary axis to be physically at 0°", "Calibrating Angle Sensor", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                        {
                            // The zero point uses the parameterless overload.
                            DisplayCard.CalibrateAngle();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other tool windows, calibration never reuses an open window: an open one is
        /// closed on its dispatcher, and a new one is always created and shown.
        /// </summary>
        public void CalibrateFocus()
        {
            if (winZCal != null && !winZCal.WindowClosed())
            {
                winZCal.Dispatcher.Invoke(() =>
                {
                    winZCal.Close();
                });
            }
            // Replaced whether or not the old window was open, so every calibration starts in a
            // fresh window.
            winZCal = new WinZ2Calibrate();

            winZCal.Dispatcher.Invoke(() =>
            {
                winZCal.Connect2Card(DisplayCard);
                winZCal.Show();
                winZCal.Activate();
            });
        }

        /// <summary>
        /// Toggles the card flag, so two calls restore it.
        /// </summary>
        public void ObjectiveFollow()
        {
            DisplayCard.ObjectiveFollow = !DisplayCard.ObjectiveFollow;
        }

        /// <summary>
        /// Same reuse or replace pattern, for the MOC2 window.
        /// </summary>
        public void MOC()
        {
            if (winMoc == null)
            {
                winMoc = new WinMOC2();
            }
            if (winMoc.WindowClosed())
            {
                winMoc = new WinMOC2();
            }
            winMoc.Dispatcher.Invoke(() =>
            {
                winMoc.Connect2Card(DisplayCard);
                winMoc.Show();
                winMoc.Activate();
            });
        }

        /// <summary>
        /// Passes DisplayCard to the inherited RenameCard.
        /// </summary>
        public void Rename()
        {
            RenameCard(DisplayCard);
        }

        /// <summary>
        /// Step in is offered only when the card reports a Z axis; StepOutVisibility uses the same
        /// test here.
        /// </summary>
        public Boolean StepInVisibility()
        {
            return DisplayCard.ZPresent;
        }

        public Boolean StepOutVisibility()
        {
            return DisplayCard.ZPresent;
        }

        /// <summary>
        /// Returns true for the six listed subtypes and false for every other value, including
        /// unknown ones.
        /// </summary>
        public Boolean AngleVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_10_105:
                case (byte)SubType_t.WS_40_108:
                case (byte)SubType_t.WS_114:
                case (byte)SubType_t.WS_116:
                case (byte)SubType_t.WS_117:
                case (byte)SubType_t.WS_119:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Needs an angle-capable subtype and no PPL present; if either fails, approach is hidden.
        /// </summary>
        public Boolean ApproachVisibility()
        {
            if (AngleVisibility() && !DisplayCard.PPLPresent)
                return true;

            return false;
        }

        public Boolean IsApproachEnabled()
        {
            return DisplayCard.ApproachEnable;
        }

        /// <summary>
        /// Returns true for the six listed subtypes. MotionFunctions adds WS_30_113 to its list.
        /// </summary>
        public Boolean CalibrateFocusVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_20_102:
                case (byte)SubType_t.WS_25_103:
                case (byte)SubType_t.WS_40_106:
                case (byte)SubType_t.WS_40_107:
                case (byte)SubType_t.WS_40_109:
                case (byte)SubType_t.WS_40_110:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only for the two WS_70 subtypes.
        /// </summary>
        public Boolean SliceScopeVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_70_111:
                case (byte)SubType_t.WS_70_118:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors the card's CPresent flag.
        /// </summary>
        public Boolean CondenserVisibility()
        {
            if (DisplayCard.CPresent)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shown only when a condenser is present and no PPL is present.
        /// </summary>
        public Boolean ObjectiveVisibility()
        {
            return CondenserVisibility() && !DisplayCard.PPLPresent;
        }

        /// <summary>
        /// ZeroX, ZeroY and ZeroZ each write 0 to one axis position on the card.
        /// </summary>
        public void ZeroX()
        {
            DisplayCard.PositionX = 0;
        }

        public void ZeroY()
        {
            DisplayCard.PositionY = 0;
        }

        public void ZeroZ()
        {
            DisplayCard.PositionZ = 0;
        }

        /// <summary>
        /// Clears both the A position and the condenser through two separate calls, in that order.
        /// </summary>
        public void ZeroCA()
        {
            DisplayCard.PositionA = 0;
            DisplayCard.ZeroCondensor();
        }

        /// <summary>
        /// Leaves zeroing every axis to the card in a single call.
        /// </summary>
        public void ZeroAll()
        {
            DisplayCard.ZeroAllAxis();
        }

        /// <summary>
        /// Toggles follow; FollowOn and FollowOff set it to a fixed value no matter what it was
        /// before.
        /// </summary>
        public void ToggleFollow()
        {
            DisplayCard.LLFollowEnable = !DisplayCard.LLFollowEnable;
        }

        public void FollowOn()
        {
            DisplayCard.LLFollowEnable = true;
        }

        public void FollowOff()
        {
            DisplayCard.LLFollowEnable = false;
        }

        /// <summary>
        /// Toggles FollowIgnoreZ; IgnZOn and IgnZOff set it to a fixed value.
        /// </summary>
        public void ToggleIgnZ()
        {
            DisplayCard.FollowIgnoreZ = !DisplayCard.FollowIgnoreZ;
        }

        public void IgnZOn()
        {
            DisplayCard.FollowIgnoreZ = true;
        }

        public void IgnZOff()
        {
            DisplayCard.FollowIgnoreZ = false;
        }
    }

    /// <summary>
    /// Menu command handler for a MotionCard. It has the same structure as Motion2Functions, but
    /// the step out command is gated on firmware version, the RD* commands negate values, and angle
    /// calibration takes a single step.
    /// </summary>
    public class MotionFunctions : MenuFunctions, IMotionFunctions
    {
        /// <summary>
        /// Set only in the constructor, which rejects null, and never reassigned afterward.
        /// </summary>
        MotionCard DisplayCard;
        WinCreeperSlide winCreeper;
        WinGoto winGoto;
        WinJoy winJoy;
        WinJog winJog;
        WinAngle winAngle;
        WinMOC winMoc;
        WinZCalibrate winZCal;

        /// <summary>
        /// Same role as in Motion2Functions: reset before a joystick thread starts, and set once
        /// winJoy is assigned.
        /// </summary>
        ManualResetEvent joySignal = new ManualResetEvent(false);
        Object joyLock = new object();

        public MotionFunctions(MotionCard TheCard)
        {
            if (TheCard == null)
            {
                throw new ArgumentNullException("MotionCard cannot be null");
            }
            DisplayCard = TheCard;
        }

        public MotionCard Card()
        {
            return DisplayCard;
        }

        public override Card GetCard()
        {
            return DisplayCard;
        }

        /// <summary>
        /// The constructor rejects null and nothing reassigns DisplayCard, so this returns true for
        /// any constructed instance.
        /// </summary>
        public Boolean CardConnected()
        {
            if (DisplayCard == null)
            {
                return false;
            }
            return true;
        }


        public void ZeroX()
        {
            DisplayCard.PositionX = 0;
        }

        public void ZeroY()
        {
            DisplayCard.PositionY = 0;
        }

        public void ZeroZ()
        {
            DisplayCard.PositionZ = 0;
        }

        /// <summary>
        /// Clears the A position and then the condenser.
        /// </summary>
        public void ZeroCA()
        {
            DisplayCard.PositionA = 0;
            DisplayCard.ZeroCondensor();
        }

        public void ZeroAll()
        {
            DisplayCard.ZeroAllAxis();
        }

        public void ToggleFollow()
        {
            DisplayCard.LLFollowEnable = !DisplayCard.LLFollowEnable;
        }

        public void FollowOn()
        {
            DisplayCard.LLFollowEnable = true;
        }

        public void FollowOff()
        {
            DisplayCard.LLFollowEnable = false;
        }

        public void ToggleIgnZ()
        {
            DisplayCard.FollowIgnoreZ = !DisplayCard.FollowIgnoreZ;
        }

        public void IgnZOn()
        {
            DisplayCard.FollowIgnoreZ = true;
        }

        public void IgnZOff()
        {
            DisplayCard.FollowIgnoreZ = false;
        }

        /// <summary>
        /// Stops every IMotionCard in Core.Cards, not only this card.
        /// </summary>
        public void Stop()
        {
            foreach (Card aCard in Core.Cards)
            {
                if (aCard is IMotionCard)
                    ((IMotionCard)aCard).Stop();
            }
        }

        public void HomeIn()
        {
            DisplayCard.HomeIn();
        }

        public void HomeOut()
        {
            DisplayCard.HomeOut();
        }

        public void StepIn()
        {
            DisplayCard.StepIn();
        }

        /// <summary>
        /// Firmware below 2.43 gets a message and no movement. For example, version 2.42 shows the
        /// dialog, while 2.43 steps out.
        /// </summary>
        public void StepOut()
        {
            if (DisplayCard.Version < 2.43)
            {
                MessageBox.Show("Step back is only unavailable on card version 2.43 and above please update your device", "Unavailable", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
                DisplayCard.StepOut();
        }

        public void MPlus()
        {
            DisplayCard.SavePoint();
        }

        public void MR()
        {
            DisplayCard.GotoPoint();
        }

        public void MC()
        {
            DisplayCard.ClearPoints();
        }

        /// <summary>
        /// Passes DisplayCard to the inherited StoredPoints(card) overload.
        /// </summary>
        public void StoredPoints()
        {
            StoredPoints(DisplayCard);
        }

        /// <summary>
        /// Opens the window or replaces a closed one, then connects, shows and activates it on its
        /// own dispatcher.
        /// </summary>
        public void Creeper()
        {
            if (winCreeper == null)
            {
                winCreeper = new WinCreeperSlide();
            }
            if (winCreeper.WindowClosed())
            {
                winCreeper = new WinCreeperSlide();
            }
            winCreeper.Dispatcher.Invoke(() =>
            {
                winCreeper.Connect2Card(DisplayCard);
                winCreeper.Show();
                winCreeper.Activate();
            });
        }

        public void Goto()
        {
            if (winGoto == null)
            {
                winGoto = new WinGoto();
            }
            if (winGoto.WindowClosed())
            {
                winGoto = new WinGoto();
            }
            winGoto.Dispatcher.Invoke(() =>
            {
                winGoto.Connect2Card(DisplayCard);
                winGoto.Show();
                winGoto.Activate();
            });
        }


        /// <summary>
        /// Shows the joystick window, which lives on its own thread started by NewJoy. Unlike
        /// Motion2Functions, it has no exception fallback and never calls Activate.
        /// </summary>
        public void Joy()
        {
            lock (joyLock)
            {
                // WaitOne blocks until the new thread has assigned winJoy, so the checks that
                // follow see the new window.
                if (winJoy == null)
                {
                    NewJoy();
                    joySignal.WaitOne();
                }
                if (winJoy.WindowClosed())
                {
                    NewJoy();
                    joySignal.WaitOne();
                }


                winJoy.Dispatcher.Invoke(() =>
                {
                    // Runs on the existing window's dispatcher thread. A window found closed here
                    // is replaced by a WinJoy built on that same thread, not on a new one.
                    if (winJoy.WindowClosed())
                    {
                        winJoy = new WinJoy();
                    }
                    winJoy.Connect2Card(DisplayCard);
                    winJoy.Show();
                });
            }
        }

        /// <summary>
        /// Same as Motion2Functions.NewJoy: reset the event, then build the window and run its
        /// message loop on a background STA thread.
        /// </summary>
        public void NewJoy()
        {
            joySignal.Reset();

            Thread newWindowThread = new Thread(new ThreadStart(() =>
            {
                winJoy = new WinJoy();
                joySignal.Set();
                Dispatcher.Run();
            }));
            newWindowThread.SetApartmentState(ApartmentState.STA);
            newWindowThread.IsBackground = true;
            newWindowThread.Start();
        }
        public void Jog()
        {
            if (winJog == null)
            {
                winJog = new WinJog();
            }
            if (winJog.WindowClosed())
            {
                winJog = new WinJog();
            }
            winJog.Dispatcher.Invoke(() =>
            {
                winJog.Connect2Card(DisplayCard);
                winJog.Show();
                winJog.Activate();
            });
        }

        public bool FixedHomeIn()
        {
            return DisplayCard.FixedHomeIn;
        }
        public void SetHomeOutPosition()
        {
            if (MessageBox.Show("Are you sure you want to set the current Position to be Home Out?", "Set Home Out Position", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DisplayCard.SetHomeOutPosition();
            }
        }

        /// <summary>
        /// Changes only the Z offset after confirmation; a null or false Item2 counts as cancel.
        /// For example, (1, 2, 3) with 4 entered becomes (1, 2, 4).
        /// </summary>
        public void SetDynamicHomeInOffset()
        {
            Tuple<Double, Boolean?> z_offset = WindowControl.MUnitDialog(
                "Set Dynamic Home In Offset",
                "Please enter the Offset after a dynamic Home In",
                DisplayCard.Offset.Z);

            if (z_offset.Item2.GetValueOrDefault())
            {
                Position newOffset;
                newOffset.X = DisplayCard.Offset.X;
                newOffset.Y = DisplayCard.Offset.Y;
                newOffset.Z = z_offset.Item1;
                DisplayCard.Offset = newOffset;
            }
        }

        /// <summary>
        /// Yes sets FixedHomeIn to true, and SetDynamicHomeIn sets it to false.
        /// </summary>
        public void SetFixedHomeIn()
        {
            if (MessageBox.Show("Are you sure you want to set the current Position to be the Fixed Home In", "Set Fixed Home In Position", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DisplayCard.FixedHomeIn = true;
            }
        }

        public void SetDynamicHomeIn()
        {
            if (MessageBox.Show("Are you sure you want to use Dynamic Home In", "Set Dynamic Home In", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                DisplayCard.FixedHomeIn = false;
            }
        }

        public void SetStepSize()
        {
            WinStepSize.InputStepSize(Card());
        }

        /// <summary>
        /// RX through RC flip the card's matching booleans.
        /// </summary>
        public void RX()
        {
            DisplayCard.RX = !DisplayCard.RX;
        }

        public void RY()
        {
            DisplayCard.RY = !DisplayCard.RY;
        }

        public void RZ()
        {
            DisplayCard.RZ = !DisplayCard.RZ;
        }

        public void RC()
        {
            DisplayCard.RC = !DisplayCard.RC;
        }

        /// <summary>
        /// RDX through RDC negate the card's UU values rather than toggling flags. For example, UUX
        /// of 0.5 becomes -0.5, and a second call restores 0.5.
        /// </summary>
        public void RDX()
        {
            DisplayCard.UUX = DisplayCard.UUX * -1.0;
        }

        public void RDY()
        {
            DisplayCard.UUY = DisplayCard.UUY * -1.0;
        }

        public void RDZ()
        {
            DisplayCard.UUZ = DisplayCard.UUZ * -1.0;
        }

        public void RDC()
        {
            DisplayCard.UUC = DisplayCard.UUC * -1.0;
        }

        /// <summary>
        /// If AutoAngle is on, the current ApproachAngle is written back through its setter;
        /// otherwise SetAutoAngle is called.
        /// </summary>
        public void AutoAngle()
        {
            if (DisplayCard.AutoAngle)
            {
                DisplayCard.ApproachAngle = DisplayCard.ApproachAngle;
            }
            else
            {
                DisplayCard.SetAutoAngle();
            }
        }

        /// <summary>
        /// Same reuse or replace pattern, using WinAngle instead of WinAngle2.
        /// </summary>
        public void SetAngle()
        {
            if (winAngle == null)
            {
                winAngle = new WinAngle();
            }
            if (winAngle.WindowClosed())
            {
                winAngle = new WinAngle();
            }
            winAngle.Dispatcher.Invoke(() =>
            {
                winAngle.Connect2Card(DisplayCard);
                winAngle.Show();
                winAngle.Activate();
            });
        }

        /// <summary>
        /// Single-step calibration at 90°, after two confirmations, with no type-specific branches
        /// or negative and zero points.
        /// </summary>
        public void CalibrateAngle()
        {
            if (MessageBox.Show("Are you sure you want to calibrate the angle sensor", "Calibrating Angle Sensor", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (MessageBox.Show("Set the rotary axis to be physically at 90°", "Calibrating Angle Sensor", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    DisplayCard.CalibrateAngle();
                }
            }
        }

        /// <summary>
        /// Always closes any open calibration window and opens a new WinZCalibrate.
        /// </summary>
        public void CalibrateFocus()
        {
            if (winZCal != null && !winZCal.WindowClosed())
            {
                winZCal.Dispatcher.Invoke(() =>
                {
                    winZCal.Close();
                });
            }
            winZCal = new WinZCalibrate();

            winZCal.Dispatcher.Invoke(() =>
            {
                winZCal.Connect2Card(DisplayCard);
                winZCal.Show();
                winZCal.Activate();
            });
        }


        public void ObjectiveFollow()
        {
            DisplayCard.ObjectiveFollow = !DisplayCard.ObjectiveFollow;
        }

        /// <summary>
        /// Same reuse or replace pattern, using WinMOC.
        /// </summary>
        public void MOC()
        {
            if (winMoc == null)
            {
                winMoc = new WinMOC();
            }
            if (winMoc.WindowClosed())
            {
                winMoc = new WinMOC();
            }
            winMoc.Dispatcher.Invoke(() =>
            {
                winMoc.Connect2Card(DisplayCard);
                winMoc.Show();
                winMoc.Activate();
            });
        }

        public void Rename()
        {
            RenameCard(DisplayCard);
        }

        public Boolean StepInVisibility()
        {
            return DisplayCard.ZPresent;
        }

        /// <summary>
        /// Matches the gate in StepOut, so the command is hidden on cards whose firmware would only
        /// show the message.
        /// </summary>
        public Boolean StepOutVisibility()
        {
            return DisplayCard.ZPresent && DisplayCard.Version >= 2.43;
        }

        /// <summary>
        /// Offered only when the card reports a Z axis.
        /// </summary>
        public Boolean CreeperVisibility()
        {
            return DisplayCard.ZPresent;
        }

        public Boolean AngleVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_10_105:
                case (byte)SubType_t.WS_40_108:
                case (byte)SubType_t.WS_114:
                case (byte)SubType_t.WS_116:
                case (byte)SubType_t.WS_117:
                case (byte)SubType_t.WS_119:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The same subtypes as in Motion2Functions, plus WS_30_113.
        /// </summary>
        public Boolean CalibrateFocusVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_20_102:
                case (byte)SubType_t.WS_25_103:
                case (byte)SubType_t.WS_40_106:
                case (byte)SubType_t.WS_40_107:
                case (byte)SubType_t.WS_40_109:
                case (byte)SubType_t.WS_40_110:
                case (byte)SubType_t.WS_30_113:
                    return true;
            }
            return false;
        }

        public Boolean SliceScopeVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_70_111:
                case (byte)SubType_t.WS_70_118:
                    return true;
            }
            return false;
        }

        public Boolean CondenserVisibility()
        {
            if (DisplayCard.CPresent)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same two subtypes as SliceScopeVisibility.
        /// </summary>
        public Boolean MocVisibility()
        {
            switch (DisplayCard.SubType)
            {
                case (byte)SubType_t.WS_70_111:
                case (byte)SubType_t.WS_70_118:
                    return true;
            }
            return false;
        }

    }
}
