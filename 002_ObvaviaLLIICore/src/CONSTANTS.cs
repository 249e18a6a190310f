/*
 * Declares the value types and enums that the controller code passes around: amplifier, stimulus
 * and current settings, axes, limits, trigger and edge selections, card types and subtypes, and
 * valve modes. Many enums give one numeric value several names. Code can use whichever name it
 * likes, but aliases cannot be told apart at runtime, and Enum.ToString on such a value may return
 * any of its names. Several members carry a Description attribute with a short label that
 * reflection can read. Aliases declared without the attribute have no label of their own.
 */
using System.ComponentModel;

namespace Obvavia.LLII_Core {
    /// <summary>
    /// Amplifier settings. Gains and filter frequencies are unsigned 16-bit (0 to 65535), the two
    /// offsets are signed 16-bit (-32768 to 32767), and the resistance is a double.
    /// </summary>
    public struct Amp_t {
        public ushort m_MainGain;
        public ushort m_PreGain;
        public ushort m_HighPassFreq;
        public ushort m_LowPassFreq;
        public short m_Offset;
        public short m_OffsetADC;
        public double m_Resistance;
    }

    /// <summary>
    /// Axis values run X=0, Y=1, Z=2, A=3, so default(Axis) is X.
    /// </summary>
    public enum Axis {
        X, Y, Z, A
    }

    /// <summary>
    /// Pairs a run value with a standby value, each a byte from 0 to 255.
    /// </summary>
    public struct Current_Type
    {
        public byte Run;
        public byte Standby;

        /// <summary>
        /// Assigns both fields; a default Current_Type built without this constructor has both at
        /// 0.
        /// </summary>
        public Current_Type(byte run, byte standby)
        {
            Run = run;
            Standby = standby;
        }
    }

    /// <summary>
    /// External sources take 0 to 3 and internal ones 4 to 7, so any value below 4 is an external
    /// source.
    /// </summary>
    public enum DAC_Source_t
    {
        EXT_DAC_0 = 0,
        EXT_DAC_1,
        EXT_DAC_2,
        EXT_DAC_3,
        INT_DAC_0,
        INT_DAC_1,
        INT_DAC_2,
        INT_DAC_3,
        /// <summary>
        /// These aliases reuse the eight values above, so ExternalSMA equals EXT_DAC_0 and
        /// Internal3 equals INT_DAC_3. A switch cannot list a name and its alias as separate cases,
        /// because they are the same constant.
        /// </summary>
        ExternalSMA = EXT_DAC_0,
        ExternalLVTTL_1 = EXT_DAC_1,
        ExternalLVTTL_2 = EXT_DAC_2,
        ExternalLVTTL_3 = EXT_DAC_3,
        Internal0 = INT_DAC_0,
        Internal1 = INT_DAC_1,
        Internal2 = INT_DAC_2,
        Internal3 = INT_DAC_3
    } 
    
    /// <summary>
    /// Edge selections are numbered 0 to 5, so default(Edge_t) is Edge_NONE.
    /// </summary>
    public enum Edge_t
    {
        [Description("N")]
        Edge_NONE = 0,
        [Description("R")]
        Edge_RISING,
        [Description("F")]
        Edge_FALLING,
        [Description("H")]
        Edge_ACTIVEHIGH,
        [Description("L")]
        Edge_ACTIVELOW,
        [Description("U")]
        Edge_UNKNOWN,
        /// <summary>
        /// These four names alias existing members; for example, PosNeg is 3, the same as
        /// Edge_ACTIVEHIGH. They carry no Description of their own, so a label lookup that goes
        /// through an alias's name finds nothing.
        /// </summary>
        PosPos = Edge_RISING,
        PosNeg = Edge_ACTIVEHIGH,
        NegNeg = Edge_FALLING,
        NegPos = Edge_ACTIVELOW,
    }
    
    public enum FollowMode {
        XYZ,
        XY,
        Z
    }

    /// <summary>
    /// LIMIT_UNKNOWN is 0, so a freshly defaulted Limit_t reads as unknown rather than as
    /// LIMIT_NONE.
    /// </summary>
    public enum Limit_t {
        LIMIT_UNKNOWN = 0,
        LIMIT_NONE,
        LIMIT_LOW,
        LIMIT_HIGH,
        LIMIT_BOTH
    }
    
    /// <summary>
    /// Three single-precision gains; a default PID2 has all three at 0.
    /// </summary>
    public struct PID2
    {
        public float P;
        public float I;
        public float D;
    }

    /// <summary>
    /// Combines a DAC level and source with a trigger source and edge. The enum fields default to
    /// EXT_DAC_0, TRIG_NONE and Edge_NONE, and Duration, being unsigned 16-bit, holds 0 to 65535.
    /// </summary>
    public struct Stim_t
    {
        public double DACValue;
        public DAC_Source_t Source;
        public bool CurrentNVoltage;
        public TrigSource_t TrigSource;
        public Edge_t Edge;
        public ushort Duration;
    } 
    
    /// <summary>
    /// Subtypes sit in numeric bands: 101 to 122, 400 to 405, single values from 1100 to 2600, 4100
    /// to 4400, and an implicit run from 5000. No member is 0, so default(SubType_t) matches no
    /// name.
    /// </summary>
    public enum SubType_t
    {
        [Description("Linear")]
        LINEAR = 101,
        [Description("UMS")]
        UMS = 102,
        [Description("MMTP")]
        MMTP = 103,
        [Description("SliceMaster")]
        SLICEMASTER = 104,
        [Description("PatchStar")]
        PATCHSTAR = 105,
        [Description("MMSP")]
        MMSP = 106,
        [Description("MMSP Z")]
        MMSP_Z = 107,
        [Description("MicroStar")]
        MICROSTAR = 108,
        /// <summary>
        /// UMS_2 has the same "UMS" label as UMS, so the Description alone cannot separate 109 from
        /// 102; SLICE_SCOPE_2 and SLICE_SCOPE share "SliceScope" in the same way.
        /// </summary>
        [Description("UMS")]
        UMS_2 = 109,
        [Description("IMTP")]
        IMTP = 110,
        [Description("SliceScope")]
        SLICE_SCOPE = 111,
        [Description("Condenser")]
        CONDENSER = 112,
        [Description("MMBP")]
        MMBP = 113,
        [Description("IVM")]
        IVM_MANIPULATOR = 114,
        [Description("Custom")]
        CUSTOM = 115,
        [Description("Extended PatchStar")]
        PATCHSTAR_EXT = 116,
        [Description("IVM Mini")]
        IVM_MINI = 117,
        [Description("SliceScope")]
        SLICE_SCOPE_2 = 118,
        [Description("IVM 3000 Rotary")]
        IVM_3000 = 119,
        [Description("PatchScope Pro")]
        SAURON = 120,
        [Description("PatchScope Pro Filter Cube")]
        SAURON_TURRET = 121,
        [Description("IVM 3000")]
        IVM_3000_XYZ = 122,
        [Description("Heater 2")]
        HEATER2 = 400,
        /// <summary>
        /// The values 401 to 405 have no Description.
        /// </summary>
        H2_RESISTIVE = 401,
        H2_PELTIER = 402,
        H2_SLICEMATE = 403,
        H2_OBVAVIA_LOW = 404,
        H2_OBVAVIA_HIGH = 405,
        [Description("IBSC")]
        IBSC = 1100,
        /// <summary>
        /// HEATERPELT and HEATERRES share the label "Heater", just as the three Perfusion values
        /// and the four StAmp 2 values below share theirs, so a label does not identify a single
        /// value.
        /// </summary>
        [Description("Heater")]
        HEATERPELT = 1200,
        [Description("Heater")]
        HEATERRES = 1300,
        [Description("SliceMate")]
        HEATERSLICEMATE = 1400,
        [Description("Perfusion")]
        PERFDRUG10 = 2400,
        [Description("Perfusion")]
        PERFDRUG = 2500,
        [Description("Perfusion")]
        PERFDRUGADC = 2600,
        [Description("StAmp 2")]
        STAMP2_SMA = 4100,
        [Description("StAmp 2")]
        STAMP2_SM = 4200,
        [Description("StAmp 2")]
        STAMP2_AM = 4300,
        [Description("StAmp 2")]
        STAMP2_M = 4400,

        // The names the program uses for the types above.
        NullMotionCard = LINEAR,
        /// <summary>
        /// Each alias below takes an existing value, and many values get several names. For
        /// example, UMS (102) is also LUDL_MAC5000, MCM3000_LARGE_12_16_IPA and WS_20_102, so once
        /// stored these cannot be told apart.
        /// </summary>
        LUDL_MAC5000 = UMS,
        PrioSMC = MMTP,
        NikonRev1 = SLICEMASTER,
        NikonRev3 = PATCHSTAR,
        NikonRev5 = MMSP,
        YangTiger = MMSP_Z,
        YangZZ_ObjRevolver = MICROSTAR,
        LUDL_5MCZ = UMS_2,
        YangZZ_ZFocus = IMTP,
        ASI_Stage = SLICE_SCOPE,
        Condenser = CONDENSER,
        Condensor = CONDENSER,
        DaheMotorizedSlider = MMBP,
        MCL_NanoF = IVM_MANIPULATOR,
        RZICube = CUSTOM,
        MCM3000_LARGE_12_16_IM = LINEAR,
        MCM3000_LARGE_12_16_IPA = UMS,
        MCM3000_LARGE_17_18_IM = MMTP,
        MCM3000_LARGE_18_20_MPA = SLICEMASTER,
        MCM3000_LARGE_18_20_IPA = PATCHSTAR,
        MCM3000_LARGE_17_18_MPA = MMSP,
        MCM3000_SMALL_IM = MMSP_Z,
        MCM3000_SMALL_MPA = MICROSTAR,
        MCM1000_Small = UMS_2,
        MCM1000_Mini = IMTP,
        MCM3000_STAGE = SLICE_SCOPE,
        LinLab_Small = CONDENSER,
        Miniature_Actuator = MMBP,
        MinScope = IVM_MANIPULATOR,
        Biologist = CUSTOM,
        MICRO_Biologist = PATCHSTAR_EXT,
        MCM1000_Mini_Joystick = IVM_MINI,
        SISCAM_MTL = SLICE_SCOPE_2,
        MCM1000_Mini_3_Wheel = IVM_3000,
        SISCAM_Aux = SAURON,
        Linstar_2_5inch = SAURON_TURRET,
        MCM3000_LARGE_18_20_IPAS = IVM_3000_XYZ,
        Sauron = SAURON,
        SauronTurret = SAURON_TURRET,
        WS_20_102 = UMS,
        WS_25_103 = MMTP,
        WS_10_105 = PATCHSTAR,
        WS_40_106 = MMSP,
        WS_40_107 = MMSP_Z,
        WS_40_108 = MICROSTAR,
        WS_40_109 = UMS_2,
        WS_40_110 = IMTP,
        WS_70_111 = SLICE_SCOPE,
        WS_30_113 = MMBP,
        WS_114 = IVM_MANIPULATOR,
        WS_116 = PATCHSTAR_EXT,
        WS_117 = IVM_MINI,
        WS_70_118 = SLICE_SCOPE_2,
        WS_119 = IVM_3000,
        /// <summary>
        /// The five C_HEATER names map onto 401 to 405, and Heater500 to Heater2000 map onto 1100
        /// to 1400.
        /// </summary>
        C_HEATER_SGL = H2_RESISTIVE,
        C_HEATER_RSTAT = H2_PELTIER,
        C_HEATER_DUAL = H2_SLICEMATE,
        C_HEATER_OPEN_V = H2_OBVAVIA_LOW,
        C_HEATER_CLAMP_V = H2_OBVAVIA_HIGH,
        Heater500 = IBSC,
        Heater1000 = HEATERPELT,
        Heater1500 = HEATERRES,
        Heater2000 = HEATERSLICEMATE,

        // Types the program names that have no number above.
        ASI_XFocus = 5000,
        /// <summary>
        /// Each name here counts up by one from ASI_XFocus at 5000, so this run covers 5001 to
        /// 5012, ending at PC2Channal. All of these lie above every explicit value (highest 4400),
        /// so none collides.
        /// </summary>
        ASI_ObjectiveTurret,
        YangZZ_ObjRevolverDual,
        LinCam_MCM3000,
        LinLab_MCM3000,
        LinScan_MCM3000,
        Mini_Z_Motor,
        MotionClassic,
        Motion2,
        MC4000,
        MC2000B,
        PC8Channal,
        PC2Channal
    }
    
    /// <summary>
    /// Trigger sources are numbered 0 to 6 and carry single-character Description labels;
    /// default(TrigSource_t) is TRIG_NONE, which Disable also names.
    /// </summary>
    public enum TrigSource_t
    {
        [Description("N")]
        TRIG_NONE = 0,
        [Description("0")]
        TRIG_0,
        [Description("1")]
        TRIG_1,
        [Description("2")]
        TRIG_2,
        [Description("3")]
        TRIG_3,
        [Description("A")]
        TRIG_AUTO,
        [Description("U")]
        TRIG_UNKNOWN,
        /// <summary>
        /// TP3, TP4, TP5 and LVTTL_023 equal 1 to 4 in that order, and Auto equals 5.
        /// </summary>
        TP3 = TRIG_0,
        TP4 = TRIG_1,
        TP5 = TRIG_2,
        LVTTL_023 = TRIG_3,
        Auto = TRIG_AUTO,
        Disable = TRIG_NONE,
    }

    /// <summary>
    /// The leading zeros do not make these octal, since C# has no octal literals; the values are
    /// plain 0 to 6.
    /// </summary>
    public enum Type_t {
        NONE            = 00,
        MOTION          = 01,
        MOTION_2        = 02,
        HEATER          = 03,
        STAMP2          = 04,
        PERFUSION       = 05,
        HEATER2         = 06,
    }

    /// <summary>
    /// Numbered 0 to 5 in declaration order, so default(ValveMode) is All_Off.
    /// </summary>
    public enum ValveMode {
        All_Off,
        Previous,
        State,
        MODE_NONE,
        MODE_STANDARD,
        MODE_TTL_LEVEL
    }
}
