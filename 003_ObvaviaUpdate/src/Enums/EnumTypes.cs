/*
 * Defines the shared vocabulary of the firmware updater: device kinds, the update families they
 * belong to, updater progress stages, and a catalogue of error codes. Each DeviceType member
 * carries a Util.UpdateFamily attribute that places it in one family. Each ErrorCode member
 * carries a Util.UpdateError attribute holding a number, display text, an ErrorType category, the
 * family it applies to and a suggested Recovery. ErrorType, Recovery and UpdateFamily are
 * therefore the value sets for the columns of that error table. No member declares logic;
 * behaviour comes from whatever reads the attributes.
 */
using System;

namespace Obvavia.Update.Enums
{
    /// <summary>
    /// Broad category of an update failure, and every ErrorCode attribute names exactly one.
    /// PreUpdate is paired with file and setup checks such as "File Not Loaded" and "Not Hex", and
    /// Flash with erase and write faults. The two EnterProg values split programming-mode entry
    /// failures into those marked recoverable and those not.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Used only by ErrorCode.None in the table below.
        /// </summary>
        None,
        PreUpdate,
        /// <summary>
        /// Paired with PowerCycle in every code that uses it (the three ST prog-mode codes and the
        /// PPL and ACC CAN prog-mode failures), whereas EnterProgNon appears only on the H8
        /// bootloader failures.
        /// </summary>
        EnterProgRecoverable,
        EnterProgNon,
        Connection,
        Exception,
        Flash,
        ProgramFail,
        /// <summary>
        /// Used only by RestoreFailed.
        /// </summary>
        SettingsRestore
    }

    /// <summary>
    /// Suggested remedy attached to each ErrorCode through its attribute. In the table, FixSetup
    /// goes with PreUpdate file checks, PowerCycle with recoverable prog-mode entry and the non-H8
    /// connection losses, and Reprogram with every erase and flash fault.
    /// </summary>
    public enum Recovery
    {
        /// <summary>
        /// Paired with ErrorCode.None and with the four forced-fail codes, so these list no remedy.
        /// </summary>
        None,
        FixSetup,
        PowerCycle,
        Reprogram,
        /// <summary>
        /// Used by H8BootFail1 through H8BootFail24 and by H8ConnectionProg, while H8BootFail25 and
        /// H8Connection use plain Reprogram.
        /// </summary>
        ForceReprogram,
        /// <summary>
        /// Every Exception-type code, for H8, ST, PPL and ACC CAN alike, maps to Unknown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Used only by RestoreFailed.
        /// </summary>
        RestoreSettings
    }
    /// <summary>
    /// Kind of device being updated, each tagged with the family that handles it. The H8 family
    /// holds Motion, Heater, Perfusion, MC4, PatchC2 and PatchC8. The ST family holds Motion2,
    /// TwoPhoton, StAmp, StAmpII, Heater2 and Shutter, while PPL and AccCan each hold one device.
    /// Values are implicit, so Unknown is 0 and each later member counts up from the one before.
    /// </summary>
    public enum DeviceType
    {
        [Util.UpdateFamily(UpdateFamily.Unknown)]
        Unknown,

        [Util.UpdateFamily(UpdateFamily.H8)]
        Motion,

        [Util.UpdateFamily(UpdateFamily.H8)]
        Heater,

        [Util.UpdateFamily(UpdateFamily.H8)]
        Perfusion,

        [Util.UpdateFamily(UpdateFamily.ST)]
        Motion2,

        [Util.UpdateFamily(UpdateFamily.ST)]
        TwoPhoton,

        [Util.UpdateFamily(UpdateFamily.ST)]
        StAmp,

        [Util.UpdateFamily(UpdateFamily.ST)]
        StAmpII,

        /// <summary>
        /// Alias with the same value as StAmpII (7) and the same family, so parsing either name
        /// yields one value, and turning that value back into a name yields only one of the two
        /// names.
        /// </summary>
        [Util.UpdateFamily(UpdateFamily.ST)]
        StAmp2 = StAmpII,

        /// <summary>
        /// The alias above does not advance the counter, so PPL takes StAmpII + 1 = 8, then Heater2
        /// is 9, Shutter 10 and AccCan 11. Inserting or reordering members shifts every later
        /// number.
        /// </summary>
        [Util.UpdateFamily(UpdateFamily.PPL)]
        PPL,

        [Util.UpdateFamily(UpdateFamily.ST)]
        Heater2,

        [Util.UpdateFamily(UpdateFamily.ST)]
        Shutter,

        [Util.UpdateFamily(UpdateFamily.AccCan)]
        AccCan,

        /// <summary>
        /// Alias of AccCan (both 11), so MC4 continues at 12, PatchC2 at 13 and PatchC8 at 14.
        /// </summary>
        [Util.UpdateFamily(UpdateFamily.AccCan)]
        AccCAN = AccCan,

        [Util.UpdateFamily(UpdateFamily.H8)]
        MC4,

        [Util.UpdateFamily(UpdateFamily.H8)]
        PatchC2,

        [Util.UpdateFamily(UpdateFamily.H8)]
        PatchC8
    }
    /// <summary>
    /// Family grouping named by the attributes on DeviceType and ErrorCode.
    /// </summary>
    public enum UpdateFamily
    {
        /// <summary>
        /// Given only to DeviceType.Unknown.
        /// </summary>
        Unknown,
        H8,
        ST,
        PPL,
        AccCan,
        /// <summary>
        /// Not assigned to any DeviceType; among error codes only RestoreFailed uses it, marking a
        /// failure not tied to one family.
        /// </summary>
        Any

    }

    /// <summary>
    /// Progress stages of an update run, declared as three groups of start, updating and
    /// power-cycle stages between NotStarted (0) and Finished (10).
    /// </summary>
    public enum UpdaterStates
    {
        NotStarted,

        /// <summary>
        /// Values 1 to 3. The declared order puts the ACC CAN group first, then PPL (4 to 6), then
        /// cards (7 to 9), so any numeric comparison of states depends on this order.
        /// </summary>
        StartAccCan,
        UpdatingAccCan,
        AccCanPowrCycle,

        StartPPL,
        UpdatingPPLs,
        PPLPowerCycle,

        StartCards,
        UpdatingCards,
        CardPowerCycle,
        Finished

    }

    /// <summary>
    /// Catalogue of update failures. The attribute's first argument is a listed error number
    /// separate from the enum value: None is 0 and H8Forced is 1 under both, but H8NotA20 has enum
    /// value 2 and listed number 3. Casting a member to int therefore does not give its listed
    /// number.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// The only member with ErrorType.None; its family is given as H8.
        /// </summary>
        [Util.UpdateError(0, "No Error", ErrorType.None, UpdateFamily.H8, Recovery.None)]
        None,

        /// <summary>
        /// Each family has one Forced code of type PreUpdate with Recovery.None.
        /// </summary>
        [Util.UpdateError(1, "H8 Forced Fail", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.None)]
        H8Forced,
        /// <summary>
        /// File and setup checks for the H8 family; each is PreUpdate with Recovery.FixSetup.
        /// </summary>
        [Util.UpdateError(3, "N8 Not A20 File", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.FixSetup)]
        H8NotA20,
        [Util.UpdateError(4, "H8 File Not Loaded", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.FixSetup)]
        H8FileNotLoaded,
        [Util.UpdateError(5, "H8 File Not Motion", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.FixSetup)]
        H8NotMotion,
        [Util.UpdateError(6, "H8 File Not Heater", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.FixSetup)]
        H8NotHeater,
        [Util.UpdateError(7, "H8 File Not Perfusion", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.FixSetup)]
        H8NotPerfusion,
        [Util.UpdateError(8, "H8 Not Obvavia ", ErrorType.PreUpdate, UpdateFamily.H8, Recovery.FixSetup)]
        H8NotObvavia,
        /// <summary>
        /// Twenty-five numbered bootloader failures with listed numbers 9 to 33, all EnterProgNon.
        /// Numbers 9 to 32 suggest ForceReprogram, and only 33 (H8BootFail25) suggests Reprogram.
        /// </summary>
        [Util.UpdateError(9, "H8 Bootloader failed (1)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail1,
        [Util.UpdateError(10, "H8 Bootloader failed (2)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail2,
        [Util.UpdateError(11, "H8 Bootloader failed (3)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail3,
        [Util.UpdateError(12, "H8 Bootloader failed (4)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail4,
        [Util.UpdateError(13, "H8 Bootloader failed (5)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail5,
        [Util.UpdateError(14, "H8 Bootloader failed (6)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail6,
        [Util.UpdateError(15, "H8 Bootloader failed (7)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail7,
        [Util.UpdateError(16, "H8 Bootloader failed (8)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail8,
        [Util.UpdateError(17, "H8 Bootloader failed (9)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail9,
        [Util.UpdateError(18, "H8 Bootloader failed (10)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail10,
        [Util.UpdateError(19, "H8 Bootloader failed (11)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail11,
        [Util.UpdateError(20, "H8 Bootloader failed (12)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail12,
        [Util.UpdateError(21, "H8 Bootloader failed (13)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail13,
        [Util.UpdateError(22, "H8 Bootloader failed (14)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail14,
        [Util.UpdateError(23, "H8 Bootloader failed (15)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail15,
        [Util.UpdateError(24, "H8 Bootloader failed (16)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail16,
        [Util.UpdateError(25, "H8 Bootloader failed (17)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail17,
        [Util.UpdateError(26, "H8 Bootloader failed (18)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail18,
        [Util.UpdateError(27, "H8 Bootloader failed (19)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail19,
        [Util.UpdateError(28, "H8 Bootloader failed (20)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail20,
        [Util.UpdateError(29, "H8 Bootloader failed (21)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail21,
        [Util.UpdateError(30, "H8 Bootloader failed (22)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail22,
        [Util.UpdateError(31, "H8 Bootloader failed (23)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail23,
        [Util.UpdateError(32, "H8 Bootloader failed (24)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8BootFail24,
        [Util.UpdateError(33, "H8 Bootloader failed (25)", ErrorType.EnterProgNon, UpdateFamily.H8, Recovery.Reprogram)]
        H8BootFail25,
        /// <summary>
        /// Losing contact before programming suggests Reprogram, and losing it during programming
        /// suggests ForceReprogram. The ST, PPL and ACC CAN blocks use PowerCycle and Reprogram for
        /// the same pair.
        /// </summary>
        [Util.UpdateError(34, "H8 Device Not Responding", ErrorType.Connection, UpdateFamily.H8, Recovery.Reprogram)]
        H8Connection,
        [Util.UpdateError(35, "H8 Device Not Responding During Programming", ErrorType.Connection, UpdateFamily.H8, Recovery.ForceReprogram)]
        H8ConnectionProg,
        /// <summary>
        /// Exception codes carry Recovery.Unknown in every family.
        /// </summary>
        [Util.UpdateError(36, "H8 Exception", ErrorType.Exception, UpdateFamily.H8, Recovery.Unknown)]
        H8Exception,

        /// <summary>
        /// ST block, in this order: forced fail, file checks, connection, exception, erase faults,
        /// prog-mode entry faults, more file checks, then flash write faults.
        /// </summary>
        [Util.UpdateError(37, "ST Forced Fail", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.None)]
        STForced,
        [Util.UpdateError(38, "ST Not Hex", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STNotHex,
        [Util.UpdateError(39, "ST File Not Loaded", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STFileNotLoaded,
        [Util.UpdateError(40, "ST Device Not Responding", ErrorType.Connection, UpdateFamily.ST, Recovery.PowerCycle)]
        STConnection,
        [Util.UpdateError(41, "ST Device Not Responding During Programming", ErrorType.Connection, UpdateFamily.ST, Recovery.Reprogram)]
        STConnectionProg,
        [Util.UpdateError(41, "ST Exception", ErrorType.Exception, UpdateFamily.ST, Recovery.Unknown)]
        STException,
        /// <summary>
        /// Erase and flash faults share five suffixes (Busy, PG, WRP, Timeout, Other) in the ST,
        /// PPL and ACC CAN blocks. Every one of them is type Flash with Recovery.Reprogram.
        /// </summary>
        [Util.UpdateError(42, "ST Erase Failed Busy", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STEraseFailedBusy,
        [Util.UpdateError(43, "ST Erase Failed PG", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STEraseFailedPG,
        [Util.UpdateError(44, "ST Erase Failed WRP", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STEraseFailedWRP,
        [Util.UpdateError(45, "ST Erase Failed Timeout", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STEraseFailedTimeout,
        [Util.UpdateError(46, "ST Erase Failed Other", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STEraseFailedOther,
        /// <summary>
        /// Failures to enter programming mode are EnterProgRecoverable with PowerCycle; ST lists
        /// three of them: not found, baud and baud up.
        /// </summary>
        [Util.UpdateError(47, "ST Prog Mode Not Found", ErrorType.EnterProgRecoverable, UpdateFamily.ST, Recovery.PowerCycle)]
        STProgNotFound,
        [Util.UpdateError(48, "ST Prog Mode Baud", ErrorType.EnterProgRecoverable, UpdateFamily.ST, Recovery.PowerCycle)]
        STProgBaud,
        [Util.UpdateError(49, "ST Prog Mode Baud Up Not Found", ErrorType.EnterProgRecoverable, UpdateFamily.ST, Recovery.PowerCycle)]
        STProgBaudUp,
        [Util.UpdateError(50, "ST File Not Two Photon", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STNotPhoton,

        [Util.UpdateError(51, "ST File Not StAmp 1", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STNotStAmp1,
        [Util.UpdateError(52, "ST File Not StAmp 2", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STNotStAmp2,
        [Util.UpdateError(53, "ST File Not Motion", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STNotMotion,
        [Util.UpdateError(54, "ST File Not Obvavia", ErrorType.PreUpdate, UpdateFamily.ST, Recovery.FixSetup)]
        STNotObvavia,

        [Util.UpdateError(55, "ST Flash Failed Busy", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STFlashFailedBusy,
        [Util.UpdateError(56, "ST Flash Failed PG", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STFlashFailedPG,
        [Util.UpdateError(57, "ST Flash Failed WRP", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STFlashFailedWRP,
        [Util.UpdateError(58, "ST Flash Failed Timeout", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STFlashFailedTimeout,
        [Util.UpdateError(59, "ST Flash Failed Other", ErrorType.Flash, UpdateFamily.ST, Recovery.Reprogram)]
        STFlashFailedOther,

        /// <summary>
        /// PPL block, built from the same kinds of entries as ST but with a single prog-mode
        /// failure and with its content checks placed at the end.
        /// </summary>
        [Util.UpdateError(60, "PPL Forced Fail", ErrorType.PreUpdate, UpdateFamily.PPL, Recovery.None)]
        PPLForced,
        [Util.UpdateError(61, "PPL Not Hex", ErrorType.PreUpdate, UpdateFamily.PPL, Recovery.FixSetup)]
        PPLNotHex,
        [Util.UpdateError(62, "PPL File Not Loaded", ErrorType.PreUpdate, UpdateFamily.PPL, Recovery.FixSetup)]
        PPLFileNotLoaded,
        [Util.UpdateError(63, "PPL Device Not Responding", ErrorType.Connection, UpdateFamily.PPL, Recovery.PowerCycle)]
        PPLConnection,
        [Util.UpdateError(41, "PPL Device Not Responding During Programming", ErrorType.Connection, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLConnectionProg,
        [Util.UpdateError(64, "PPL Exception", ErrorType.Exception, UpdateFamily.PPL, Recovery.Unknown)]
        PPLException,
        [Util.UpdateError(65, "PPL Erase Failed Busy", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLEraseFailedBusy,
        [Util.UpdateError(66, "PPL Erase Failed PG", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLEraseFailedPG,
        [Util.UpdateError(67, "PPL Erase Failed WRP", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLEraseFailedWRP,
        [Util.UpdateError(68, "PPL Erase Failed Timeout", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLEraseFailedTimeout,
        [Util.UpdateError(69, "PPL Erase Failed Other", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLEraseFailedOther,
        /// <summary>
        /// The only PPL prog-mode failure, placed between the erase and flash groups.
        /// </summary>
        [Util.UpdateError(70, "PPL Prog Mode Failed", ErrorType.EnterProgRecoverable, UpdateFamily.PPL, Recovery.PowerCycle)]
        PPLProgModeFailed,
        [Util.UpdateError(71, "PPL Flash Failed Busy", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLFlashFailedBusy,
        [Util.UpdateError(72, "PPL Flash Failed PG", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLFlashFailedPG,
        [Util.UpdateError(73, "PPL Flash Failed WRP", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLFlashFailedWRP,
        [Util.UpdateError(74, "PPL Flash Failed Timeout", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLFlashFailedTimeout,
        [Util.UpdateError(75, "PPL Flash Failed Other", ErrorType.Flash, UpdateFamily.PPL, Recovery.Reprogram)]
        PPLFlashFailedOther,

        /// <summary>
        /// PPL content checks, each PreUpdate with FixSetup.
        /// </summary>
        [Util.UpdateError(76, "PPL File Not Obvavia", ErrorType.PreUpdate, UpdateFamily.PPL, Recovery.FixSetup)]
        PPLNotObvavia,
        [Util.UpdateError(77, "PPL File No PPL", ErrorType.PreUpdate, UpdateFamily.PPL, Recovery.FixSetup)]
        PPLNoPPL,
        [Util.UpdateError(78, "PPL File Not PPL", ErrorType.PreUpdate, UpdateFamily.PPL, Recovery.FixSetup)]
        PPLFileNotPPL,

        /// <summary>
        /// The only code whose family is Any and whose type is SettingsRestore, so an equality test
        /// against one specific family value does not match it.
        /// </summary>
        [Util.UpdateError(79, "Failed To Restore Settings", ErrorType.SettingsRestore, UpdateFamily.Any, Recovery.RestoreSettings)]
        RestoreFailed,

        /// <summary>
        /// ACC CAN block with listed numbers 80 to 99, matching the PPL block entry for entry, then
        /// AccCanTypeMismatch as code 100.
        /// </summary>
        [Util.UpdateError(80, "ACC CAN Forced Fail", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.None)]
        AccCanForced,
        [Util.UpdateError(81, "ACC CAN Not Hex", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.FixSetup)]
        AccCanNotHex,
        [Util.UpdateError(82, "ACC CAN File Not Loaded", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.FixSetup)]
        AccCanFileNotLoaded,
        [Util.UpdateError(83, "ACC CAN Device Not Responding", ErrorType.Connection, UpdateFamily.AccCan, Recovery.PowerCycle)]
        AccCanConnection,
        [Util.UpdateError(84, "ACC CAN Device Not Responding During Programming", ErrorType.Connection, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanConnectionProg,
        [Util.UpdateError(85, "ACC CAN Exception", ErrorType.Exception, UpdateFamily.AccCan, Recovery.Unknown)]
        AccCanException,
        [Util.UpdateError(86, "ACC CAN Erase Failed Busy", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanEraseFailedBusy,
        [Util.UpdateError(87, "ACC CAN Erase Failed PG", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanEraseFailedPG,
        [Util.UpdateError(88, "ACC CAN Erase Failed WRP", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanEraseFailedWRP,
        [Util.UpdateError(89, "ACC CAN Erase Failed Timeout", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanEraseFailedTimeout,
        [Util.UpdateError(90, "ACC CAN Erase Failed Other", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanEraseFailedOther,
        /// <summary>
        /// Like the PPL prog-mode failure, this is EnterProgRecoverable with PowerCycle.
        /// </summary>
        [Util.UpdateError(91, "ACC CAN Prog Mode Failed", ErrorType.EnterProgRecoverable, UpdateFamily.AccCan, Recovery.PowerCycle)]
        AccCanProgModeFailed,
        [Util.UpdateError(92, "ACC CAN Flash Failed Busy", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanFlashFailedBusy,
        [Util.UpdateError(93, "ACC CAN Flash Failed PG", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanFlashFailedPG,
        [Util.UpdateError(94, "ACC CAN Flash Failed WRP", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanFlashFailedWRP,
        [Util.UpdateError(95, "ACC CAN Flash Failed Timeout", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanFlashFailedTimeout,
        [Util.UpdateError(96, "ACC CAN Flash Failed Other", ErrorType.Flash, UpdateFamily.AccCan, Recovery.Reprogram)]
        AccCanFlashFailedOther,
        [Util.UpdateError(97, "ACC CAN File Not Obvavia", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.FixSetup)]
        AccCanNotObvavia,
        [Util.UpdateError(98, "ACC CAN File No PPL", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.FixSetup)]
        AccCanNoPPL,
        [Util.UpdateError(99, "ACC CAN File Not PPL", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.FixSetup)]
        AccCanFileNotPPL,
        /// <summary>
        /// PreUpdate with FixSetup, like the file checks, though its text names the device type
        /// rather than the file.
        /// </summary>
        [Util.UpdateError(100, "Device type not ACC CAN", ErrorType.PreUpdate, UpdateFamily.AccCan, Recovery.FixSetup)]
        AccCanTypeMismatch,
    }
}
