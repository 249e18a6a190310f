/*
 * Simulates a motion-controller manipulator in software: ParseString answers text commands with
 * the replies a device would send, and a 50 ms timer started by Connect moves a simulated position
 * between ticks. Commands mostly change shared fields (the target position, the move mode, speeds
 * and settings), and Timer_Tick reads them to advance m_Pos, so a move command returns at once and
 * the motion unfolds over later ticks. Point-to-point moves step each axis toward m_TargetPos by
 * at most m_Top per tick and return to idle on arrival. Joystick moves add fixed per-tick speeds
 * until stopped, and creep moves also stop once a Z distance is used up. Connect must run before
 * any motion happens, since it starts the timer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Timers;
using FTD2XX_NET;
using System.IO.Ports;
using System.IO.MemoryMappedFiles;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// Demo comms class without connection to hardware
    /// </summary>
    public class MotionDemo : Demo
    {
        #region private variables

        /// <summary>
        /// Mode that Timer_Tick reads on each tick to decide how m_Pos changes; the field holding
        /// it starts as MOVE_IDLE because that member is 0, the enum default.
        /// </summary>
        enum MoveType_t
        {
            MOVE_IDLE = 0,
            MOVE_VIRTUAL = 1,
            MOVE_CREEP = 2,
            MOVE_P2P = 3,
        }
        
        //
        // Port name
        //
        private string m_Port = "";
        //
        // Type of manipulator
        //
        private double m_Type = 1.05;
        //
        // Virtual speed
        //
        private double m_Top = 30;
        //
        // Position counter
        //
        private Position m_Pos;
        /// <summary>
        /// Point that P2P moves head for; once a P2P move completes it equals m_Pos, and STEP and
        /// REL add to it rather than to m_Pos.
        /// </summary>
        private Position m_TargetPos;
        /// <summary>
        /// Position the IN command returns to; INSET 1 records it, or OUT records it just before
        /// leaving while INSET is 0.
        /// </summary>
        private Position m_InPos;
        /// <summary>
        /// Position recorded by SET and used as the destination of OUT.
        /// </summary>
        private Position m_OutPos;
        //
        // Wheel settings
        //
        private int m_First = 1000;
        /// <summary>
        /// m_Acc, m_JAcc, m_JSpeed and m_JSSpeed are only stored and reported through
        /// HandelSetting; Timer_Tick never reads them.
        /// </summary>
        private int m_Acc = 500;
        private int m_JAcc = 100;
        private int m_JSpeed = 1;
        private int m_JSSpeed = 2;
        /// <summary>
        /// Distance one STEP command adds to the target, split between X and Z by m_Angle when
        /// m_Approach is 1.
        /// </summary>
        private int m_StepSize = 100;
        /// <summary>
        /// 1 makes IN go straight to m_InPos and makes INSET record it; 0 makes IN stop m_Offset
        /// short of m_InPos and makes OUT record it.
        /// </summary>
        private int m_InSet = 1;
        /// <summary>
        /// Back-off distance used by IN while m_InSet is 0; set from the third argument of OFFSET.
        /// </summary>
        private int m_Offset = 0;
        /// <summary>
        /// Approach angle in whole degrees, converted to radians wherever IN and STEP take its
        /// cosine and sine.
        /// </summary>
        private int m_Angle = 0;
        /// <summary>
        /// Only stored and reported, like the SSX, SSY and SSZ values that follow.
        /// </summary>
        private int m_ZScale = 1;
        private int m_SSX = 100;
        private int m_SSY = 100;
        private int m_SSZ = 100;
        /// <summary>
        /// 1 selects the angled approach in IN and STEP (motion in X and Z by the cosine and sine
        /// of m_Angle); any other value moves along Z only.
        /// </summary>
        private int m_Approach = 1;
        //
        // Motion mode settings
        //
        private MoveType_t m_MoveType;
        /// <summary>
        /// Per-tick increments for joystick and creep moves, in position units per 50 ms tick,
        /// taken from the VJ arguments divided by 100.
        /// </summary>
        private float m_VirtualXSpeed;
        private float m_VirtualYSpeed;
        private float m_VirtualZSpeed;
        /// <summary>
        /// Z distance a creep move may still travel, in position units: CDIST divides its argument
        /// by m_UUZ, and each creep tick subtracts the absolute Z speed.
        /// </summary>
        private double m_CreepDist;
        /// <summary>
        /// Divisors for CDIST, where only m_UUZ is used; all three can be read or set through
        /// HandelSetting.
        /// </summary>
        private double m_UUX = 6.4;
        private double m_UUY = 6.4;
        private double m_UUZ = 6.4;
        //
        // Description
        //
        private string m_Description = "Description";
        //
        // Memory
        //
        private Current_Type m_Current;
        /// <summary>
        /// Fixed store of 50 saved positions; SAVE fills it from index 0 upward and GOTO cycles
        /// through the first m_NumPoints entries.
        /// </summary>
        private Position[] m_Memory = new Position[50];
        /// <summary>
        /// Count of valid entries in m_Memory; CLEAR resets only this count, so later saves
        /// overwrite old entries.
        /// </summary>
        private int m_NumPoints = 0;
        /// <summary>
        /// Index of the last point visited by GOTO; starting at -1 makes the first GOTO go to entry
        /// 0.
        /// </summary>
        private int m_CurrentPoint = -1;
        //
        // Display update time //
        //
        private System.Timers.Timer m_Timer = new System.Timers.Timer();

        #endregion

        /// <summary>
        /// Only the manipulator type is set here; position, timer and currents wait for Connect.
        /// </summary>
        public MotionDemo(double type)
        {
            m_Type = type;
        }

        #region Comms functions

        /// <summary>
        /// The port string.
        /// </summary>
        public override string Port
        {
            get { return m_Port; }
        }
        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public override bool Connect(string port, int baud)
        {
            // The port name is kept as given; FOLLOW and DESC compare it with "DEMO 1" to choose
            // their replies.
            m_Port = port;
            m_Pos.X = 0;
            m_Pos.Y = 0;
            m_Pos.Z = 0;

            // Default run and standby values that CURRENT reports until it is given new ones.
            m_Current.Run = 200;
            m_Current.Standby = 100;

            // Each elapsed event runs Timer_Tick, so every per-tick speed and step in this class
            // is per 50 ms.
            m_Timer.Interval = 50;
            m_Timer.Elapsed += Timer_Tick;
            m_Timer.Start();
            return true;
        }

        /// <summary>
        /// Advances the simulated position by one step of the current move mode; it changes m_Pos,
        /// may set m_MoveType back to idle, and does nothing while idle.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            double diff = 0;

            switch (m_MoveType)
            {
                case MoveType_t.MOVE_P2P:  //P2P
                    #region P2P X
                    // Each axis moves toward its target by at most m_Top and snaps to the target
                    // once it is within m_Top. Example with m_Top 30, X at 0 and target 100: ticks
                    // give 30, 60 and 90, then the remaining 10 is within range and X becomes 100.
                    diff = m_TargetPos.X - m_Pos.X;
                    if (diff > m_Top)
                    {
                        m_Pos.X += m_Top;
                    }
                    else if (diff < -m_Top)
                    {
                        m_Pos.X -= m_Top;
                    }
                    else
                    {
                        m_Pos.X = m_TargetPos.X;
                    }            
                    #endregion

                    #region P2P Y
                    diff = m_TargetPos.Y - m_Pos.Y;
                    if (diff > m_Top)
                    {
                        m_Pos.Y += m_Top;
                    }
                    else if (diff < -m_Top)
                    {
                        m_Pos.Y -= m_Top;
                    }
                    else
                    {
                        m_Pos.Y = m_TargetPos.Y;
                    }            
                    #endregion

                    #region P2P Z
                    diff = m_TargetPos.Z - m_Pos.Z;
                    if (diff > m_Top)
                    {
                        m_Pos.Z += m_Top;
                    }
                    else if (diff < -m_Top)
                    {
                        m_Pos.Z -= m_Top;
                    }
                    else
                    {
                        m_Pos.Z = m_TargetPos.Z;
                    }
                    #endregion

                    // All three axes must have arrived before the move ends; because each axis
                    // snaps exactly to its target value, the equality test succeeds on the tick
                    // the last axis gets there.
                    if (m_TargetPos.X == m_Pos.X && m_TargetPos.Y == m_Pos.Y && m_TargetPos.Z == m_Pos.Z)
                    {
                        m_MoveType = MoveType_t.MOVE_IDLE;
                    }
                    break;
                case MoveType_t.MOVE_VIRTUAL:  //Vitual
                    // Joystick motion has no end point: it keeps adding the speeds until a VJ with
                    // all-zero speeds returns the mode to idle.
                    m_Pos.X += m_VirtualXSpeed;
                    m_Pos.Y += m_VirtualYSpeed;
                    m_Pos.Z += m_VirtualZSpeed;
                    break;
                case MoveType_t.MOVE_CREEP:  //Virtual Creep
                    // X and Y move freely as in joystick mode; only Z travel is limited by the
                    // creep distance.
                    m_Pos.X += m_VirtualXSpeed;
                    m_Pos.Y += m_VirtualYSpeed;

                    // The distance left is reduced before moving, so on the last tick it is zero
                    // or negative and the final Z step is shortened by that remainder. Example
                    // with Z speed 3 and distance 10: the distance left goes 7, 4, 1, then -2, so
                    // Z moves 3, 3, 3 and 3 + (-2) = 1, ten in all.
                    m_CreepDist -= Math.Abs(m_VirtualZSpeed);
                    if (m_CreepDist > 0)
                    {
                        m_Pos.Z += m_VirtualZSpeed;
                    }
                    else
                    {
                        m_Pos.Z += (m_VirtualZSpeed + m_CreepDist);
                        m_MoveType = MoveType_t.MOVE_IDLE;
                    }
                    break;
            }
        }
        #endregion

        #region comms settings
        /// <summary>
        /// Shared getter and setter for integer settings: with exactly one argument, Args[0] is
        /// stored through the reference and "A" is returned; with any other count the current value
        /// is returned as text. Convert.ToInt32 throws FormatException on text that is not a
        /// number.
        /// </summary>
        private string HandelSetting(ref int value)
        {
            if (Tokens.Argc == 1)
            {
                value = Convert.ToInt32(Args[0]);
                return "A";
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Same pattern as the integer overload, for double settings such as m_UUX.
        /// </summary>
        private string HandelSetting(ref double value)
        {
            if (Tokens.Argc == 1)
            {
                value = Convert.ToDouble(Args[0]);
                return "A";
            }
            else
            {
                return value.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Parse string - command language
        /// </summary>
        /// <param name="Text">string to parse</param>
        /// <returns>serial com string</returns>
        public override string ParseString(string Text)
        {
            // Tabs become spaces before tokenising, so tab-separated and space-separated arguments
            // are handled alike; the converted text is also what the default case returns.
            Text = Text.Replace('\t', ' ');

            Tokenise(Text);

            switch (Tokens.Cmd)
            {
                case "VJ": //Virtual Joystick
                    // Arguments past three are allowed; only a fourth one equal to "C" changes the
                    // outcome.
                    if (Tokens.Argc >= 3)
                    {
                        // Arguments are divided by 100 to get per-tick increments, so "VJ 50 0
                        // -200" moves X by 0.5 and Z by -2 on every tick. The en-US culture makes
                        // the period the decimal separator whatever the machine's locale.
                        m_VirtualXSpeed = Convert.ToSingle(Args[0], new System.Globalization.CultureInfo("en-US")) / 100;
                        m_VirtualYSpeed = Convert.ToSingle(Args[1], new System.Globalization.CultureInfo("en-US")) / 100;
                        m_VirtualZSpeed = Convert.ToSingle(Args[2], new System.Globalization.CultureInfo("en-US")) / 100;
                        // All-zero speeds end only a running MOVE_VIRTUAL and set the target to
                        // the current position; any other mode is left as it is.
                        if (m_VirtualXSpeed == 0 && m_VirtualYSpeed == 0 && m_VirtualZSpeed == 0)
                        {
                            if (m_MoveType == MoveType_t.MOVE_VIRTUAL)
                            {
                                m_MoveType = MoveType_t.MOVE_IDLE;
                                m_TargetPos = m_Pos;
                            }
                        }
                        else
                        {
                            if (Tokens.Argc == 4)
                            {
                                // Creep mode uses the distance stored by an earlier CDIST, so
                                // CDIST has to be sent before "VJ x y z C". Once a creep ends its
                                // distance is used up, and the next creep stops after one tick
                                // unless CDIST is sent again.
                                if (Args[3] == "C")
                                {
                                    m_MoveType = MoveType_t.MOVE_CREEP;

                                    Core.Log("VJ C ");
                                }
                                else
                                {
                                    m_MoveType = MoveType_t.MOVE_VIRTUAL;
                                }
                            }
                            else
                            {
                                m_MoveType = MoveType_t.MOVE_VIRTUAL;
                            }
                        }
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }
                case "IN": //Move to a recorded "in" position - toggles back and forth            
                    // With m_InSet 0 the target is m_InPos backed off by m_Offset along the
                    // approach direction, and the move starts even if one is already running.
                    // Example with m_Approach 1, offset 100 and angle 0: X ends 100 below the
                    // in-position and Z matches it; at angle 90 the back-off is in Z instead.
                    if (m_InSet == 0)
                    {
                        if (m_Approach == 1)
                        {
                            m_TargetPos.Y = m_InPos.Y;
                            m_TargetPos.X = m_InPos.X - m_Offset * Math.Cos(Math.PI * m_Angle / 180);
                            m_TargetPos.Z = m_InPos.Z - m_Offset * Math.Sin(Math.PI * m_Angle / 180);
                        }
                        else
                        {
                            m_TargetPos.X = m_InPos.X;
                            m_TargetPos.Y = m_InPos.Y;
                            m_TargetPos.Z = m_InPos.Z - m_Offset;
                        }
                        m_MoveType = MoveType_t.MOVE_P2P;
                    }
                    else
                    {
                        // With m_InSet 1 the move goes exactly to m_InPos, and only when idle, so
                        // an IN sent during a move is answered with "A" but ignored.
                        if (m_MoveType == MoveType_t.MOVE_IDLE)
                        {
                            m_TargetPos.X = m_InPos.X;
                            m_TargetPos.Y = m_InPos.Y;
                            m_TargetPos.Z = m_InPos.Z;
                            m_MoveType = MoveType_t.MOVE_P2P;
                        }
                    }
                    return "A";
                case "FIRST":
                    // No argument reads the stored value; any argument count above zero stores
                    // Args[0].
                    if (Tokens.Argc == 0)
                    {
                        return m_First.ToString();
                    }
                    else
                    {
                        m_First = Convert.ToInt32(Args[0], new System.Globalization.CultureInfo("en-US"));
                        return "A";
                    }
                case "CDIST": //creep distance           
                    if (Tokens.Argc >= 1)
                    {
                        // Converts the distance to position units by dividing by m_UUZ: 64 with
                        // the default 6.4 gives 10, which creep ticks then count down.
                        double t = Convert.ToDouble(Args[0], new System.Globalization.CultureInfo("en-US"));
                        t /= m_UUZ;
                        m_CreepDist = t;
                        Core.Log("CDIST " + m_CreepDist);
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }
                case "CLEAR": //Clear Memory
                    // Saved positions are not erased and m_CurrentPoint is kept; GOTO wraps it
                    // back into range once it reaches the new count.
                    m_NumPoints = 0;
                    return "A";
                case "ANGLE":
                    if (Tokens.Argc == 0)
                    {
                        return m_Angle.ToString();
                    }
                    else if (Tokens.Argc == 1)
                    {
                        // "ANGLE A" resets the angle to 0; any other single argument is parsed as
                        // whole degrees.
                        if (Args[0] == "A")
                        {
                            m_Angle = 0;
                        }
                        else
                        {
                            m_Angle = Convert.ToInt32(Args[0], new System.Globalization.CultureInfo("en-US"));
                        }
                    }
                    else
                    {
                        return "E";
                    }
                    return "A";
                case "ZERO": //Zero position
                    // Zeroing also moves the target to the origin, so a P2P tick does not drive
                    // the position back toward the old target.
                    if (Tokens.Argc == 0)
                    {
                        m_Pos.X = 0;
                        m_Pos.Y = 0;
                        m_Pos.Z = 0;
                        m_TargetPos = m_Pos;
                    }
                    else
                    {
                        return "E";
                    }
                    return "A";
                case "PX": // Position X            
                    // Setting one axis resyncs the whole target to the current position, so any
                    // pending P2P target is dropped and a running P2P move ends on the next tick.
                    if (Tokens.Argc == 1)
                    {
                        m_Pos.X = Convert.ToDouble(Args[0], new System.Globalization.CultureInfo("en-US"));
                        m_TargetPos = m_Pos;
                        return "A";
                    }
                    else
                    {
                        // Readings are cast to int, which truncates toward zero: 12.7 reads as 12
                        // and -12.7 reads as -12.
                        return ((int)m_Pos.X).ToString(new System.Globalization.CultureInfo("en-US"));
                    }
                case "PY": // Position Y            
                    if (Tokens.Argc == 1)
                    {
                        m_Pos.Y = Convert.ToDouble(Args[0], new System.Globalization.CultureInfo("en-US"));
                        m_TargetPos = m_Pos;
                        return "A";
                    }
                    else
                    {
                        return "" + ((int)m_Pos.Y).ToString(new System.Globalization.CultureInfo("en-US"));
                    }
                case "PZ": // Position Z            
                    if (Tokens.Argc == 1)
                    {
                        m_Pos.Z = Convert.ToDouble(Args[0], new System.Globalization.CultureInfo("en-US"));
                        m_TargetPos = m_Pos;

                        return "A";
                    }
                    else
                    {
                        return "" + ((int)m_Pos.Z).ToString(new System.Globalization.CultureInfo("en-US"));
                    }
                case "P": // Position            
                    // Tab-separated X, Y and Z, each truncated to int like the single-axis
                    // readings.
                    return ((int)m_Pos.X).ToString(new System.Globalization.CultureInfo("en-US")) + "\t" + ((int)m_Pos.Y).ToString(new System.Globalization.CultureInfo("en-US")) +
                            "\t" + ((int)m_Pos.Z).ToString(new System.Globalization.CultureInfo("en-US"));

                case "STEP" : // Step Size
                    // A bare STEP adds one step to the target only when idle; while a move is
                    // running it is ignored but still answered with "A".
                    if (Tokens.Argc == 0)
                    {
                        if (m_MoveType == MoveType_t.MOVE_IDLE)
                        {
                            if (m_Approach == 1)
                            {
                                // The step is added to the target rather than to m_Pos, and the
                                // two are equal after a finished P2P move. Example with step 100
                                // and angle 0: target X grows by 100 and Z by about 0.
                                m_TargetPos.Y = m_Pos.Y;
                                m_TargetPos.X += m_StepSize * Math.Cos(Math.PI * m_Angle / 180);
                                m_TargetPos.Z += m_StepSize * Math.Sin(Math.PI * m_Angle / 180);
                            }
                            else
                            {
                                m_TargetPos.Z += m_StepSize;
                            }
                            m_MoveType = MoveType_t.MOVE_P2P;
                        }
                    }
                    else if(Tokens.Argc == 1)
                    {
                        // "STEP ?" reads the size, "STEP BACK" makes the opposite angled step
                        // whatever m_Approach is, and any other argument is parsed as a new step
                        // size.
                        if (Args[0] == "?")
                        {
                            return m_StepSize.ToString(new System.Globalization.CultureInfo("en-US"));
                        }
                        else if (Args[0] == "BACK")
                        {
                            if (m_MoveType == MoveType_t.MOVE_IDLE)
                            {
                                m_TargetPos.Y = m_Pos.Y;
                                m_TargetPos.X -= m_StepSize * Math.Cos(Math.PI * m_Angle / 180);
                                m_TargetPos.Z -= m_StepSize * Math.Sin(Math.PI * m_Angle / 180);

                                m_MoveType = MoveType_t.MOVE_P2P;
                            }
                        }
                        else
                        {
                            m_StepSize = Convert.ToInt32(Args[0], new System.Globalization.CultureInfo("en-US"));
                        }
                    }
                    else
                    {
                        return "E";
                    }
                    return "A";
                

                case "SAVE":
                    // Once all 50 slots are used, further saves are dropped but still answered
                    // with "A".
                    if (m_Memory.Length > m_NumPoints)
                    {
                        m_Memory[m_NumPoints] = m_Pos;
                        m_NumPoints++;
                    }
                    return "A";
                case "GOTO":
                    if (m_NumPoints > 0)
                    {
                        // Cycles through saved points: with three points, successive GOTOs visit
                        // entries 0, 1, 2, 0 and so on; with none saved, nothing happens.
                        m_CurrentPoint ++;
                        if (m_CurrentPoint >= m_NumPoints)
                            m_CurrentPoint = 0;

                        m_TargetPos.X = m_Memory[m_CurrentPoint].X;
                        m_TargetPos.Y = m_Memory[m_CurrentPoint].Y;
                        m_TargetPos.Z = m_Memory[m_CurrentPoint].Z;

                        m_MoveType = MoveType_t.MOVE_P2P;
                    }
                    return "A";
                case "STOP":
                    // Only the target changes: a P2P move sees its target equal to the position on
                    // the next tick and ends, while joystick and creep modes ignore the target.
                    m_TargetPos = m_Pos;
                    return "A";
                case "FOLLOW": //Toggle Sides to Approach
                    // Only the "DEMO 1" port answers FOLLOW; the replies are fixed strings that do
                    // not depend on the simulated position.
                    if (Port != "DEMO 1")
                    {
                        return "E";
                    }

                    if (Tokens.Argc == 1)
                    {
                        switch (Args[0])
                        {
                            case "A":
                                return "0.5";
                            case "B":
                                return "0.866025";
                            case "C":
                                return "0.866025";
                            case "D":
                                return "0.5";
                            default:
                                return "E";
                        }
                    }
                    else
                    {
                        return "1 0 0 1";
                    }
                case "INSET":
                    if (Tokens.Argc == 0)
                    {
                        return m_InSet.ToString();
                    }
                    else if (Tokens.Argc == 1)
                    {
                        // Switching to 1 records the current position as the in-position;
                        // switching to 0 leaves m_InPos as it is until the next OUT records it.
                        m_InSet = Convert.ToInt32(Args[0], new System.Globalization.CultureInfo("en-US"));
                        if (m_InSet == 1)
                            m_InPos = m_Pos;
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }
                case "OFFSET":
                    if (Tokens.Argc == 0)
                    {
                      // The reply keeps a three-value form with the first two fixed at 0; setting
                      // needs three arguments, but only the third is kept.
                      return "0 \t 0 \t" + m_Offset.ToString(new System.Globalization.CultureInfo("en-US"));
                    }
                    else if (Tokens.Argc == 3)
                    {
                        m_Offset = Convert.ToInt32(Args[2], new System.Globalization.CultureInfo("en-US"));
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }
                case "TOP": // Virtual speed           
                    if (Tokens.Argc == 1)
                    {                       
                        // The argument is divided by 1000 to get the per-tick P2P limit, and
                        // reading multiplies it back, so "TOP 30000" gives m_Top 30 and reads back
                        // as 30000.
                        m_Top = Convert.ToDouble(Args[0], new System.Globalization.CultureInfo("en-US")) / 1000; 
                        return "A";
                    }
                    else
                    {
                        double t = m_Top * 1000;
                        return t.ToString(new System.Globalization.CultureInfo("en-US"));
                    }
                case "SET": //Record the "Out" position
                    m_OutPos = m_Pos;
                    return "A";
                case "OUT": //Move to a recorded "Out" position.
                    #region OUT
                    // Starts only when idle; with m_InSet 0 the current position is first stored
                    // as the in-position so that IN can come back to it.
                    if (m_MoveType == MoveType_t.MOVE_IDLE)
                    {
                        if (m_InSet == 0)
                        {
                            m_InPos = m_Pos;
                        }
                        m_TargetPos.X = m_OutPos.X;
                        m_TargetPos.Y = m_OutPos.Y;
                        m_TargetPos.Z = m_OutPos.Z;
                        m_MoveType = MoveType_t.MOVE_P2P;
                    }
                    #endregion
                    return "A";
                case "ABS": //Absolute Move            
                    // ABS needs exactly three arguments and an idle mode; otherwise nothing moves
                    // and "E" is returned.
                    if ((Tokens.Argc == 3) && (m_MoveType == MoveType_t.MOVE_IDLE))
                    {
                        m_TargetPos.X = Convert.ToDouble(Args[0]);
                        m_TargetPos.Y = Convert.ToDouble(Args[1]);
                        m_TargetPos.Z = Convert.ToDouble(Args[2]);
                        m_MoveType = MoveType_t.MOVE_P2P;
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }                
                case "REL": //Relative Move            
                    if ((Tokens.Argc == 3) && (m_MoveType == MoveType_t.MOVE_IDLE))
                    {
                        // Offsets are added to the target, which equals the position once the last
                        // P2P move has finished or the position was set.
                        m_TargetPos.X += Convert.ToDouble(Args[0]);
                        m_TargetPos.Y += Convert.ToDouble(Args[1]);
                        m_TargetPos.Z += Convert.ToDouble(Args[2]);
                        m_MoveType = MoveType_t.MOVE_P2P;
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }
                case "ACC": // Acceleration
                    return HandelSetting(ref m_Acc);

                case "ZSCALE":
                    return HandelSetting(ref m_ZScale);
                case "JSPEED": // Joystick Speed
                    return HandelSetting(ref m_JSpeed);
                case "JSSPEED": // Joystick Short Speed
                    return HandelSetting(ref m_JSSpeed);
                case "S": // Move Status
                    // Returns "1" for any non-idle mode, including joystick mode, which stays
                    // non-idle until VJ gets all-zero speeds.
                    if (m_MoveType == MoveType_t.MOVE_IDLE)
                    {
                        return "0";
                    }
                    else
                    {
                        return "1";
                    }
                case "APROACH":
                    return HandelSetting(ref m_Approach);                

                case "DESC": //Description            
                    #region DESC
                    // A stored value of "N" is replaced on the next DESC by a name that depends on
                    // the port; the initial value is not "N", so this happens only after "DESC N".
                    if (m_Description == "N")
                    {
                        if (Port == "DEMO 1")
                            m_Description = "MMTP";
                        else
                            m_Description = "Manipulator";
                    }
                    if (Tokens.Argc == 0)
                    {
                        return m_Description;
                    }
                    else if (Tokens.Argc == 1)
                    {
                        m_Description = Args[0];
                        return "A";
                    }
                    else
                    {
                        return "E";
                    }
                #endregion
                case "TYPE": // Type of manipulator
                    // Reports the value passed to the constructor, in en-US format.
                    return m_Type.ToString(new System.Globalization.CultureInfo("en-US"));
                case "VER":
                    // Fixed reply; no state is read.
                    return "2.38";

                case "JACC": // Joystick accelereation
                    return HandelSetting(ref m_JAcc);

                case "CURRENT":
                    #region Current
                    // Two or more arguments set the run and standby currents as bytes, so values
                    // outside 0 to 255 throw OverflowException; fewer arguments read both back,
                    // separated by a space.
                    if (Tokens.Argc >=2)
                    {
                        m_Current.Run = Convert.ToByte(Args[0], new System.Globalization.CultureInfo("en-US"));
                        m_Current.Standby = Convert.ToByte(Args[1], new System.Globalization.CultureInfo("en-US"));
                        return "A";
                    }
                    else
                    {
                        return m_Current.Run.ToString(new System.Globalization.CultureInfo("en-US")) + " "
                        + m_Current.Standby.ToString(new System.Globalization.CultureInfo("en-US"));
                    }
                    #endregion
                case "UUX":         
                    return HandelSetting(ref m_UUX);
                case "UUY":
                    return HandelSetting(ref m_UUY);
                case "UUZ":
                    return HandelSetting(ref m_UUZ);
                case "SSX":         
                    return HandelSetting(ref m_SSX);
                case "SSY":
                    return HandelSetting(ref m_SSY);
                case "SSZ":
                    return HandelSetting(ref m_SSZ);
                default:
                    break;
            }
            // Unknown commands are echoed back as given, after the tab replacement.
            return Text;

        }
    }

    
}
