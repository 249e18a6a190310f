/*
 * Declares enumerations for motion-panel buttons and developer-mode options, each member tagged
 * with an attribute carrying its display text. The two button enums list the same thirteen actions
 * in the same order, so a member has the same integer value in both. The four developer-mode enums
 * are bit flags over uint, so any combination of enabled options is stored as one number. Each
 * member's DevMode attribute pairs a display name with a numeric argument.
 */
using System;
using Microsoft.Win32;

namespace TelleBex.Backend
{
    /// <summary>
    /// Members take default values 0 to 12 in declaration order, so reordering them changes their
    /// integer values. Each ExtraAttribute gives a short label first and a longer description
    /// second.
    /// </summary>
    public enum ButtonType_t
    {
        [Obvavia.LLII_Core.Util.ExtraAttribute("Home In", "Go to home in position")]
        HOME_IN,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Home Out", "Go to home out position")]
        HOME_OUT,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Step In", "Step along the approach axis")]
        STEP_IN,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Step Out", "Step back along the approach axis")]
        STEP_OUT,
        [Obvavia.LLII_Core.Util.ExtraAttribute("M+", "Add current location to memory")]
        M_PLUS,
        [Obvavia.LLII_Core.Util.ExtraAttribute("MR", "Go to next point in memory")]
        M_RECALL,
        [Obvavia.LLII_Core.Util.ExtraAttribute("MC", "Clear memory")]
        M_CLEAR,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Creeper", "Open creeper window")]
        CREEPER,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Points", "Open stored points window")]
        POINTS,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Stop", "Stop all motion")]
        STOP,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Go To", "Open go to window")]
        GOTO,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Jog Move", "Open jog move window")]
        JOG_MOVE,
        [Obvavia.LLII_Core.Util.ExtraAttribute("Joystick", "Open joystick window")]
        JOYSTICK,
    }

    /// <summary>
    /// Values are distinct powers of two, so options combine with bitwise OR; for example
    /// User_Units | Limits gives 1 + 4 = 5, and First alone is 8.
    /// </summary>
    [Flags]
    public enum Dev_M1_Set : uint
    {
        [UI_Classes.DevMode("M1 User Units", 7970U)]
        User_Units = 1,
        [UI_Classes.DevMode("M1 Currents", 9617U)]
        Currents = 2,
        [UI_Classes.DevMode("Limits", 3134U)]
        Limits = 4,
        [UI_Classes.DevMode("First", 5487U)]
        First = 8
    }

    /// <summary>
    /// Same flag pattern with five bits; all options set gives 1 + 2 + 4 + 8 + 16 = 31.
    /// </summary>
    [Flags]
    public enum Dev_M2_Set : uint
    {
        [UI_Classes.DevMode("M2 Limits", 1040U)]
        Limits = 1,
        [UI_Classes.DevMode("M2 Currents", 7073U)]
        Currents = 2,
        [UI_Classes.DevMode("M2 µSteps", 3916U)]
        Micro_Steps = 4,
        [UI_Classes.DevMode("M2 VButtons", 8129U)]
        VButtons = 8,
        [UI_Classes.DevMode("M2 TTL Options", 1352U)]
        TTLOptions = 16
    }

    /// <summary>
    /// Three flag bits; Max_Current | Valves gives 1 + 4 = 5.
    /// </summary>
    [Flags]
    public enum Dev_H2_Set : uint
    {
        [UI_Classes.DevMode("H2 Max Current", 3981U)]
        Max_Current = 1,
        [UI_Classes.DevMode("H2 PID Tick", 7135U)]
        PID_Tick = 2,
        [UI_Classes.DevMode("H2 Valves", 6649U)]
        Valves = 4
    }

    /// <summary>
    /// Ten flag bits from 1 to 512, so enabling every menu entry gives 1023. A new entry must take
    /// the next unused power of two, 1024, to stay separable from the others.
    /// </summary>
    [Flags]
    public enum Dev_Menu : uint
    {
        [UI_Classes.DevMode("Terminal", 2135U)]
        Terminal = 1,
        [UI_Classes.DevMode("Force Program", 4263U)]
        Force_Prog = 2,
        [UI_Classes.DevMode("Debug Output", 9075U)]
        Debug_Output = 4,
        [UI_Classes.DevMode("Limits Graph", 6322U)]
        Limits_Graph = 8,
        [UI_Classes.DevMode("Crash", 6984U)]
        Crash = 16,
        [UI_Classes.DevMode("Log File Path", 9182U)]
        Log_Path = 32,
        [UI_Classes.DevMode("Temp Graph", 8672U)]
        Temp_Graph = 64,
        [UI_Classes.DevMode("XBox Controller", 2580U)]
        XBox = 128,
        [UI_Classes.DevMode("Connect", 6429U)]
        Connect = 256,
        [UI_Classes.DevMode("Heater Target", 7411U)]
        HeaterTarget = 512
    }

    /// <summary>
    /// Mirrors ButtonType_t member for member, using only a Description attribute; the GOTO text
    /// here is "Goto" rather than "Go To".
    /// </summary>
    public enum Motion2ButtonType_t
    {
        [System.ComponentModel.Description("Home In")]
        HOME_IN,
        [System.ComponentModel.Description("Home Out")]
        HOME_OUT,
        [System.ComponentModel.Description("Step In")]
        STEP_IN,
        [System.ComponentModel.Description("Step Out")]
        STEP_OUT,
        [System.ComponentModel.Description("M+")]
        M_PLUS,
        [System.ComponentModel.Description("MR")]
        M_RECALL,
        [System.ComponentModel.Description("MC")]
        M_CLEAR,
        [System.ComponentModel.Description("Creeper")]
        CREEPER,
        [System.ComponentModel.Description("Points")]
        POINTS,
        [System.ComponentModel.Description("Stop")]
        STOP,
        [System.ComponentModel.Description("Goto")]
        GOTO,
        [System.ComponentModel.Description("Jog Move")]
        JOG_MOVE,
        [System.ComponentModel.Description("Joystick")]
        JOYSTICK,
    }

}
