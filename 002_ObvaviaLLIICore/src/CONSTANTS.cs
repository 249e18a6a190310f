using System.ComponentModel;

namespace Obvavia.LLII_Core {
    public struct Amp_t {
        public ushort m_MainGain;
        public ushort m_PreGain;
        public ushort m_HighPassFreq;
        public ushort m_LowPassFreq;
        public short m_Offset;
        public short m_OffsetADC;
        public double m_Resistance;
    }

    public enum Axis {
        X, Y, Z, A
    }

    public struct Current_Type
    {
        public byte Run;
        public byte Standby;
    }

    public enum DAC_Source_t
    {
        EXT_DAC_0 = 0,
        EXT_DAC_1,
        EXT_DAC_2,
        EXT_DAC_3,
        INT_DAC_0,
        INT_DAC_1,
        INT_DAC_2,
        INT_DAC_3
    } 
    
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
    }
    
    public enum FollowMode {
        XYZ,
        XY,
        Z
    }

    public enum Limit_t {
        LIMIT_UNKNOWN = 0,
        LIMIT_NONE,
        LIMIT_LOW,
        LIMIT_HIGH,
        LIMIT_BOTH
    }
    
    public struct PID2
    {
        public float P;
        public float I;
        public float D;
    }

    public struct Stim_t
    {
        public double DACValue;
        public DAC_Source_t Source;
        public bool CurrentNVoltage;
        public TrigSource_t TrigSource;
        public Edge_t Edge;
        public ushort Duration;
    } 
    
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
        H2_RESISTIVE = 401,
        H2_PELTIER = 402,
        H2_SLICEMATE = 403,
        H2_OBVAVIA_LOW = 404,
        H2_OBVAVIA_HIGH = 405,
        [Description("IBSC")]
        IBSC = 1100,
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
        STAMP2_M = 4400
    }
    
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
    }

    public enum Type_t {
        NONE            = 00,
        MOTION          = 01,
        MOTION_2        = 02,
        HEATER          = 03,
        STAMP2          = 04,
        PERFUSION       = 05,
        HEATER2         = 06,
    }

    public enum ValveMode {
        All_Off,
        Previous,
        State
    }
}
