/*
 * Binds the XInput game-controller API through P/Invoke and declares structs whose explicit field
 * offsets match the native records that the calls fill. A caller passes a controller index and a
 * struct by ref; the native call writes into the struct and returns a Win32 status code, where 0
 * means success. The state, vibration and capability calls load XINPUT9_1_0.dll, while the battery
 * and keystroke calls load xinput1_4.dll, so those two throw DllNotFoundException where that
 * library is absent. The enums name the bit masks and byte codes found in those structs.
 */
using System;
using System.Runtime.InteropServices;
namespace Obvavia.LLII_Core.Util.XInput
{
    /// <summary>
    /// Indices 0 to 5 cover the four thumbstick axes and the two triggers.
    /// </summary>
    public enum Axes : byte
    {
        LeftThumb_X = 0,
        LeftThumb_Y = 1,
        RightThumb_X = 2,
        RightThumb_Y = 3,
        LeftTrigger = 4,
        RightTrigger = 5
    }

    // Internal Device Types.
    public enum BatteryDeviceType : byte
    {
        /// <summary>
        /// These values match the devType byte that XInputGetBatteryInformation takes: 0 for a
        /// gamepad, 1 for a headset.
        /// </summary>
        BATTERY_DEVTYPE_GAMEPAD,
        BATTERY_DEVTYPE_HEADSET
    }

    // Battery levels.
    public enum BatteryLevel : byte
    {
        /// <summary>
        /// Four levels, 0 to 3, for the BatteryLevel byte of XInputBatteryInformation.
        /// </summary>
        BATTERY_LEVEL_EMPTY,
        BATTERY_LEVEL_LOW,
        BATTERY_LEVEL_MEDIUM,
        BATTERY_LEVEL_FULL
    }

    // Battery types
    public enum BatteryTypes : byte
    {
        /// <summary>
        /// Codes for the BatteryType byte: 0 to 3, plus 0xFF for an unknown type.
        /// </summary>
        BATTERY_TYPE_DISCONNECTED,
        BATTERY_TYPE_WIRED,
        BATTERY_TYPE_ALKALINE,
        BATTERY_TYPE_NIMH,
        BATTERY_TYPE_UNKNOWN = 0xFF
    }

    // Masks
    [Flags]
    public enum ButtonFlags : int
    {
        /// <summary>
        /// Bit masks over XInputGamepad.wButtons; test a button with (buttons &amp; mask) != 0.
        /// </summary>
        DPad_Up = 0x0001,
        DPad_Down = 0x0002,
        DPad_Left = 0x0004,
        DPad_Right = 0x0008,
        Start = 0x0010,
        Back = 0x0020,
        Left_Thumb = 0x0040,
        Right_Thumb = 0x0080,
        Left_Shoulder = 0x0100,
        Right_Shoulder = 0x0200,
        A = 0x1000,
        B = 0x2000,
        X = 0x4000,
        /// <summary>
        /// 0x8000 is the sign bit of the short wButtons, so wButtons reads negative while Y is
        /// held. Cast it through ushort before widening to int; otherwise sign extension also sets
        /// every bit above 0xFFFF.
        /// </summary>
        Y = 0x8000,
        /// <summary>
        /// The names below repeat the masks above, spelled without underscores.
        /// </summary>
        DPadUp = DPad_Up,
        DPadDown = DPad_Down,
        DPadLeft = DPad_Left,
        DPadRight = DPad_Right,
        LeftThumb = Left_Thumb,
        RightThumb = Right_Thumb,
        LeftShoulder = Left_Shoulder,
        RightShoulder = Right_Shoulder
    }

    [Flags]
    public enum ControllerSubtypes
    {
        /// <summary>
        /// Compare these codes for equality rather than masking them. They overlap in bits; for
        /// example, 0x03 contains 0x02, so a mask test for WHEEL would also match ARCADE_STICK.
        /// </summary>
        XINPUT_DEVSUBTYPE_UNKNOWN = 0x00,
        XINPUT_DEVSUBTYPE_WHEEL = 0x02,
        XINPUT_DEVSUBTYPE_ARCADE_STICK = 0x03,
        XINPUT_DEVSUBTYPE_FLIGHT_STICK = 0x04,
        XINPUT_DEVSUBTYPE_DANCE_PAD = 0x05,
        XINPUT_DEVSUBTYPE_GUITAR = 0x06,
        XINPUT_DEVSUBTYPE_GUITAR_ALTERNATE = 0x07,
        XINPUT_DEVSUBTYPE_DRUM_KIT = 0x08,
        XINPUT_DEVSUBTYPE_GUITAR_BASS = 0x0B,
        XINPUT_DEVSUBTYPE_ARCADE_PAD = 0x13,
    }

    public static class XInput
    {
        // Controller functions.
        [DllImport("XINPUT9_1_0.dll")]
        public static extern int XInputGetState(int dwUserIndex, ref XInputState pState);
        [DllImport("XINPUT9_1_0.dll")]
        public static extern int XInputSetState(int dwUserIndex, ref XInputVibration pVibration);

        /// <summary>
        /// A dwFlags of 0 asks about any device type, while XINPUT_FLAG_GAMEPAD (1) restricts the
        /// query to gamepads.
        /// </summary>
        [DllImport("XINPUT9_1_0.dll")]
        public static extern int XInputGetCapabilities(int dwUserIndex, int dwFlags, ref XInputCapabilities pCapabilities);

        [DllImport("xinput1_4.dll")]
        public static extern int XInputGetBatteryInformation(int dwUserIndex, byte devType, ref XInputBatteryInformation pBatteryInformation);

        /// <summary>
        /// dwReserved is reserved; pass 0.
        /// </summary>
        [DllImport("xinput1_4.dll")]
        public static extern int XInputGetKeystroke(int dwUserIndex, int dwReserved, ref XInputKeystroke pKeystroke);
    }
    /// <summary>
    /// The native record is 20 bytes: Type and SubType bytes at 0 and 1, Flags at 2, the 12-byte
    /// gamepad block at 4 to 15, and vibration at 16 to 19.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct XInputCapabilities
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.I1)]
        byte Type;
        [FieldOffset(1)]
        [MarshalAs(UnmanagedType.I1)]
        public byte SubType;
        [FieldOffset(2)]
        [MarshalAs(UnmanagedType.I2)]
        public short Flags;
        [FieldOffset(4)]
        public XInputGamepad Gamepad;
        [FieldOffset(16)]
        public XInputVibration Vibration;

    }

    [StructLayout(LayoutKind.Explicit)]
    public struct XInputKeystroke
    {
        // It may not be wchar, msdn doesn't say anything about what it is.
        // http://msdn.microsoft.com/en-us/library/windows/desktop/microsoft.directx_sdk.reference.xinput_keystroke(v=vs.85).aspx

        // XINPUT_KEYSTROKE
        // VirtualKey is VK_ if NUL Unicode.
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.I2)]
        public short VirtualKey;
        /// <summary>
        /// MarshalAs I2 gives the char two bytes, so it reads the UTF-16 unit at offset 2.
        /// </summary>
        [FieldOffset(2)]
        [MarshalAs(UnmanagedType.I2)]
        public char Unicode;
        [FieldOffset(4)]
        [MarshalAs(UnmanagedType.I2)]
        public short Flags;
        [FieldOffset(6)]
        [MarshalAs(UnmanagedType.I1)]
        public byte UserIndex;
        /// <summary>
        /// Offsets 0 to 7 make the whole record 8 bytes.
        /// </summary>
        [FieldOffset(7)]
        [MarshalAs(UnmanagedType.I1)]
        public byte HidCode;
    }


    // XINPUT_STATE
    [StructLayout(LayoutKind.Explicit)]
    public struct XInputState
    {
        /// <summary>
        /// Changes when the controller state changes; the same number in two successive reads means
        /// the gamepad data has not changed.
        /// </summary>
        [FieldOffset(0)]
        public int PacketNumber;
        [FieldOffset(4)]
        public XInputGamepad Gamepad;
    }

    // XINPUT_GAMEPAD
    [StructLayout(LayoutKind.Explicit)]
    public struct XInputGamepad
    {
        /// <summary>
        /// Twelve bytes in all: buttons at 0, trigger bytes at 2 and 3 (0 to 255), and the four
        /// thumbstick shorts at 4, 6, 8 and 10 (-32768 to 32767).
        /// </summary>
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.I2)]
        public short wButtons;
        [FieldOffset(2)]
        [MarshalAs(UnmanagedType.I1)]
        public byte bLeftTrigger;
        [FieldOffset(3)]
        [MarshalAs(UnmanagedType.I1)]
        public byte bRightTrigger;
        [FieldOffset(4)]
        [MarshalAs(UnmanagedType.I2)]
        public short sThumbLX;
        [FieldOffset(6)]
        [MarshalAs(UnmanagedType.I2)]
        public short sThumbLY;
        [FieldOffset(8)]
        [MarshalAs(UnmanagedType.I2)]
        public short sThumbRX;
        [FieldOffset(10)]
        [MarshalAs(UnmanagedType.I2)]
        public short sThumbRY;
    }

    // XINPUT_BATTERY_INFORMATION
    [StructLayout(LayoutKind.Explicit)]
    public struct XInputBatteryInformation
    {
        /// <summary>
        /// Two bytes, read against BatteryTypes and BatteryLevel.
        /// </summary>
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.I1)]
        public byte BatteryType;
        [FieldOffset(1)]
        [MarshalAs(UnmanagedType.I1)]
        public byte BatteryLevel;
    }

    // XINPUT_VIBRATION
    public struct XInputVibration
    {
        /// <summary>
        /// Without an explicit layout, the struct is laid out sequentially: two ushorts, 4 bytes in
        /// all, each motor speed ranging from 0 to 65535.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public ushort LeftMotorSpeed;
        [MarshalAs(UnmanagedType.I2)]
        public ushort RightMotorSpeed;
    }
}
