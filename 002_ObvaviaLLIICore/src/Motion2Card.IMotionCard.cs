using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    public partial class Motion2Card : Card, IComparable, IMotionCard
    {
        #region Fields

        /// <summary>
        /// Milliseconds between two polls of the card.
        /// </summary>
        private const double TIMER_INTERVAL = 100;

        /// <summary>
        /// The card is always sent and read with a dot as decimal separator, whatever the machine
        /// culture: 1.5 goes out as "1.5", never "1,5".
        /// </summary>
        private static readonly CultureInfo EN_US = new CultureInfo("en-US");

        /// <summary>
        /// The interval is TIMER_INTERVAL; the tick is attached and started only by the constructor
        /// with a connection.
        /// </summary>
        private Timer _Timer = new Timer(TIMER_INTERVAL);
        private object timerLock = new object();
        /// <summary>
        /// Which of the 20 polls the next tick does (see Timer_Tick).
        /// </summary>
        private int state;

        /// <summary>
        /// One entry an axis, indexed 0 X, 1 Y, 2 Z, 3 A, as the axis properties use it.
        /// </summary>
        private AxisSettings[] _Axes = new AxisSettings[4];
        private Button[] _Buttons = new Button[MAX_BUTTONS];
        private VelButton[] _VelButtons = new VelButton[MAX_VEL_BUTTONS];
        private TTL[] _TTL = new TTL[3];

        private Motion2Card _CondensorCard;
        private Motion2Card _SauronTurretCard;

        /// <summary>
        /// The type before the last change, for <see cref="TypeChanged"/>.
        /// </summary>
        private ushort _OldType;
        private string _Serial;
        private string _HWRev;
        private string _UID;
        private ushort _PPLType;
        private string _PPLUID;
        private string _PPLSerial;
        private string _PPLVer;
        private ushort _PPL;

        /// <summary>
        /// X, Y and Z in raw units (hundredths of a micron) as the card last told them.
        /// </summary>
        private Position _RawPosition;
        private double _RawA;
        private bool _Moving;
        /// <summary>
        /// Two bits an axis, X in the lowest: bit 0 the low limit, bit 1 the high limit, both when the axis is absent.
        /// </summary>
        private ushort _Limits;
        private ushort _RawX, _RawY, _RawZ;
        private double _XPercent, _YPercent, _ZPercent, _APercent;
        private Position _Encoder;
        private double _CPUTemp, _HeatSinkTemp;
        private PositionData _PositionData = new PositionData();

        private Position _HomeIn, _HomeOut, _Offset;
        private bool _FixedHomeIn;
        private ushort _Lowl, _Highl, _InTolerance, _OutTolerance;
        private bool _LimPolX, _LimPolY, _LimPolZ;

        private double _Top, _TopZ, _First, _FirstZ, _Acc, _AccZ, _JAcc, _JAccZ, _JTop, _JTopZ;
        private byte _Jerk, _JerkZ;
        private float _JSpeed, _JSSpeed;
        private bool _Trapezoid;
        /// <summary>
        /// Step sizes in raw units.
        /// </summary>
        private int _StepSize, _StepSizeX, _StepSizeY, _StepSizeZ, _StepSizeA;

        private double _Angle;
        private ushort _AngleAdjust;
        private bool _Approach, _NegAngles, _XLR, _UsingAutoAngle;

        private bool _RX, _RY, _RZ, _RMU, _RDX, _RDY, _RDZ, _RDA, _RMX, _RMY, _RMZ, _RMA, _RS;
        private bool _PPL_Enable_X, _PPL_Enable_Y, _PPL_Enable_Z;

        private Position _JoystickCenter;
        private string _JoystickRanges;
        private double _JoystickDeadzone, _JoystickNormalScale, _JoystickPressedScale;

        private byte _Obj;
        private double _ObjChangeSpeed, _ObjLift, _ObjDisp, _ObjectiveChangeSlowSpeed;
        private int _ObjectiveChangeSlowDistance;
        private bool _ObjectiveFollow;
        private string _Obj1Desc, _Obj2Desc;

        private byte _SauronPositon, _SauronState;
        private double _SauronSpeed;
        private string _Sauron1Desc, _Sauron2Desc, _Sauron3Desc;

        private M2PointsView _Points;
        private PointsView _StoredPoints = new PointsView();
        private object _PointSync = new object();
        /// <summary>
        /// The number of points in the card and the hash of them all, as the card last told them.
        /// </summary>
        private int _PointCount, _PointTotalHash;
        /// <summary>
        /// The index of the point last gone to or stored (-1: none).
        /// </summary>
        private int _PointGoto = -1;

        private FollowMatrix _FollowMatrix = FollowMatrix.Identity;
        private FollowMatrix _FollowInvMatrix = FollowMatrix.Identity;
        private bool _LinLabFollow, _IsMasterFollow, _FollowIgnoreZ, _FollowZOnly;
        private PointView _StopFollowing;
        /// <summary>
        /// Where this card (microns) and the followed card (<see cref="GetPositionToFollow"/>) were when following was zeroed.
        /// </summary>
        private Position _FollowZero, _FollowMasterZero;
        /// <summary>
        /// The last place following sent this card to.
        /// </summary>
        private Position _FollowLast;

        /// <summary>
        /// Raw Z at the start of a Z calibration (<see cref="ZCalibrate1"/>).
        /// </summary>
        private double _ZCalibrateStart;

        #endregion

        #region Constructors

        /// <summary>
        /// A card without a connection, as a default value.
        /// </summary>
        public Motion2Card() : base()
        {
            // This constructor neither attaches nor starts the timer, so such a card is never
            // polled.
            _Points = new M2PointsView(this);
        }

        /// <summary>
        /// A card on an open connection. Downloads the card's values if <paramref name="talk"/>, then polls the card.
        /// </summary>
        /// <param name="connection">The connection the finder opened to the card.</param>
        /// <param name="talk">True to download the card's values now.</param>
        public Motion2Card(IConnection connection, bool talk) : base(connection)
        {
            _Points = new M2PointsView(this);
            // The handler is attached before Talk2Card, and the timer is started only after it.
            // The first poll therefore cannot overlap the download of the card's values.
            _Timer.Elapsed += Timer_Tick;
            if (talk)
            {
                Talk2Card();
            }
            // System.Timers.Timer raises Elapsed on a thread-pool thread every TIMER_INTERVAL ms,
            // repeating, so polls run off the caller's thread.
            _Timer.Start();
        }

        #endregion

        #region Properties

        #region Identity

        /// <summary>
        /// The card type (<see cref="SubType_t"/>, 101 to 121). The card keeps it as 3.xx (3.05 for 105). Setting it sends TYPE
        /// and raises <see cref="TypeChanged"/>.
        /// </summary>
        public override ushort Type
        {
            get
            {
                return m_Type;
            }
            set
            {
                // SendSet swallows a timeout, so ChangeType below runs even when the card did not
                // take the new type.
                SendSet("TYPE " + ToCardType(value));
                ChangeType(value);
            }
        }

        /// <summary>
        /// The stage type (<see cref="SubType_t"/>), kept in the card as 3.xx like <see cref="Type"/>.
        /// </summary>
        public override ushort SubType
        {
            get
            {
                return m_SubType;
            }
            set
            {
                SendSet("STYPE " + ToCardType(value));
                // Unlike Type, the sub type is stored and notified without any check that it
                // changed.
                m_SubType = value;
                NotifyPropertyChanged("SubType");
            }
        }

        /// <summary>
        /// The hardware revision of the card.
        /// </summary>
        public string HWRev { get => _HWRev; }
        /// <summary>
        /// The serial number of the card.
        /// </summary>
        public string Serial { get => _Serial; }
        /// <summary>
        /// The unique ID of the card's processor.
        /// </summary>
        public string UID { get => _UID; }

        /// <summary>
        /// The type of the PPL (the control pad) attached to the card.
        /// </summary>
        public ushort PPLType { get => _PPLType; }
        /// <summary>
        /// The unique ID of the PPL attached to the card; empty without one.
        /// </summary>
        public string PPLUID { get => _PPLUID; }
        /// <summary>
        /// The serial number of the PPL.
        /// </summary>
        public string PPLSerial { get => _PPLSerial; }
        /// <summary>
        /// The firmware version of the PPL.
        /// </summary>
        public string PPLVer { get => _PPLVer; }
        /// <summary>
        /// True if a PPL is attached (it has a unique ID).
        /// </summary>
        public bool PPLPresent { get => !String.IsNullOrWhiteSpace(_PPLUID); }
        /// <summary>
        /// True if the PPL is a joystick: it answers with an AccCAN version (three parts separated by tabs, as the finder reads it).
        /// </summary>
        public bool PPLIsJoystick { get => PPLPresent && _PPLVer != null && _PPLVer.Split('\t').Length >= 3; }

        /// <summary>
        /// How the wheels of the PPL map onto the axes (PPLMAP).
        /// </summary>
        public ushort PPL
        {
            get => _PPL;
            set
            {
                _PPL = value;
                SendSet("PPLMAP " + value.ToString(EN_US));
                // Any change of PPLMAP marks the PPL as needing a reset until PPLReset runs.
                PPLResetNeeded = true;
            }
        }

        /// <summary>
        /// True once a PPL setting changed and the PPL has not been reset since (see <see cref="ResetNeededPPL"/>).
        /// </summary>
        [DoNotPrint()]
        public bool PPLResetNeeded { get; set; }

        /// <summary>
        /// True for the manipulators, the cards that can approach.
        /// </summary>
        public bool IsManipulator { get => CanApproach(); }
        /// <summary>
        /// True for the microscope stages (<see cref="SubTypeExtensions.IsStage"/>).
        /// </summary>
        public bool IsStage { get => ((SubType_t)Type).IsStage(); }
        /// <summary>
        /// True for the IVM Mini, which approaches with its own A axis.
        /// </summary>
        public bool IsXYZA { get => Type == (ushort)SubType_t.IVM_MINI; }

        #endregion

        #region Position

        /// <summary>
        /// X, Y and Z in microns. Setting it sets the card's position (P).
        /// </summary>
        public Position Position
        {
            get => RawToMicrons(_RawPosition);
            set => RawPosition = MicronsToRaw(value);
        }

        /// <summary>
        /// X, Y and Z in raw units (hundredths of a micron). Setting it sets the card's position (P).
        /// </summary>
        public Position RawPosition
        {
            get => _RawPosition;
            set => SetPosition(value.X, value.Y, value.Z);
        }

        /// <summary>
        /// X in microns; setting it (e.g. to zero) sets the card's X.
        /// </summary>
        public double PositionX
        {
            get => RawToMicrons(_RawPosition.X);
            // The other two axes are resent from the last read raw values, so they take whatever
            // the card last reported.
            set => SetPosition(MicronsToRaw(value), _RawPosition.Y, _RawPosition.Z);
        }

        /// <summary>
        /// Y in microns; setting it sets the card's Y.
        /// </summary>
        public double PositionY
        {
            get => RawToMicrons(_RawPosition.Y);
            set => SetPosition(_RawPosition.X, MicronsToRaw(value), _RawPosition.Z);
        }

        /// <summary>
        /// Z in microns; setting it sets the card's Z.
        /// </summary>
        public double PositionZ
        {
            get => RawToMicrons(_RawPosition.Z);
            set => SetPosition(_RawPosition.X, _RawPosition.Y, MicronsToRaw(value));
        }

        /// <summary>
        /// A (the approach axis) in microns; setting it sets the card's A.
        /// </summary>
        public double PositionA
        {
            get => RawToMicrons(_RawA);
            // Setting A resends X, Y and Z as last read along with it.
            set => SetPosition(_RawPosition.X, _RawPosition.Y, _RawPosition.Z, MicronsToRaw(value));
        }

        /// <summary>
        /// The Z of the condenser card that goes with this card, in microns (0 without one).
        /// </summary>
        public double PositionC
        {
            get
            {
                // The condenser link is looked up again on every access, so a card that changed
                // type or joined since is picked up.
                FindCondensor();
                return _CondensorCard == null ? 0 : _CondensorCard.PositionZ;
            }
            set
            {
                FindCondensor();
                if (_CondensorCard != null)
                {
                    _CondensorCard.PositionZ = value;
                }
            }
        }

        /// <summary>
        /// The raw reading of the X limit sensor, polled while <see cref="RetreiveRawLimits"/>.
        /// </summary>
        [DoNotPrint()]
        public ushort RawX { get => _RawX; }
        /// <summary>
        /// The raw reading of the Y limit sensor, polled while <see cref="RetreiveRawLimits"/>.
        /// </summary>
        [DoNotPrint()]
        public ushort RawY { get => _RawY; }
        /// <summary>
        /// The raw reading of the Z limit sensor, polled while <see cref="RetreiveRawLimits"/>.
        /// </summary>
        [DoNotPrint()]
        public ushort RawZ { get => _RawZ; }

        /// <summary>
        /// Tell the system if it should retreive the raw limit readings (<see cref="RawX"/>), reduces spam on the cables.
        /// </summary>
        [DoNotPrint()]
        public bool RetreiveRawLimits { get; set; }

        /// <summary>
        /// The encoder counts of X, Y and Z as last read by <see cref="EncoderInfo"/>.
        /// </summary>
        [DoNotPrint()]
        public Position Encoder { get => _Encoder; }

        #endregion

        #region Motion Settings

        /// <summary>
        /// Top speed of a move in microns per second.
        /// </summary>
        public double TopSpeed
        {
            get => _Top;
            set
            {
                _Top = value;
                SendSet("TOP " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// Top speed of a Z move in microns per second.
        /// </summary>
        public double TopSpeedZ
        {
            get => _TopZ;
            set
            {
                _TopZ = value;
                SendSet("TOPZ " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The speed a move starts at.
        /// </summary>
        public double First
        {
            get => _First;
            set
            {
                _First = value;
                SendSet("FIRST " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The speed a Z move starts at.
        /// </summary>
        public double FirstZ
        {
            get => _FirstZ;
            set
            {
                _FirstZ = value;
                SendSet("FIRSTZ " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The acceleration of a move.
        /// </summary>
        public double Acceleration
        {
            get => _Acc;
            set
            {
                _Acc = value;
                SendSet("ACC " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The acceleration of a Z move.
        /// </summary>
        public double AccelerationZ
        {
            get => _AccZ;
            set
            {
                _AccZ = value;
                SendSet("ACCZ " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The jerk of a move (S profile).
        /// </summary>
        public byte Jerk
        {
            get => _Jerk;
            set
            {
                _Jerk = value;
                SendSet("JERK " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The jerk of a Z move (S profile).
        /// </summary>
        public byte JerkZ
        {
            get => _JerkZ;
            set
            {
                _JerkZ = value;
                SendSet("JERKZ " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The acceleration when moved by the joystick or wheels.
        /// </summary>
        public double JAcceleration
        {
            get => _JAcc;
            set
            {
                _JAcc = value;
                SendSet("JACC " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The acceleration of Z when moved by the joystick or wheels.
        /// </summary>
        public double JAccelerationZ
        {
            get => _JAccZ;
            set
            {
                _JAccZ = value;
                SendSet("JACCZ " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The sensitivity of the joystick or wheels at fast speed.
        /// </summary>
        public float JSpeed
        {
            get => _JSpeed;
            set
            {
                _JSpeed = value;
                SendSet("JSPEED " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The sensitivity of the joystick or wheels at slow speed.
        /// </summary>
        public float JSSpeed
        {
            get => _JSSpeed;
            set
            {
                _JSSpeed = value;
                SendSet("JSSPEED " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// Top speed when moved by the joystick or wheels, microns per second (10 to 10000).
        /// </summary>
        public double JTopSpeed { get => _JTop; set => SetJTopSpeed(value); }
        /// <summary>
        /// Top speed of Z when moved by the joystick or wheels, microns per second (10 to 10000).
        /// </summary>
        public double JTopSpeedZ { get => _JTopZ; set => SetJTopSpeedZ(value); }

        /// <summary>
        /// True for a trapezoid move profile, false for an S profile.
        /// </summary>
        public bool Trapezoid
        {
            get => _Trapezoid;
            set
            {
                _Trapezoid = value;
                SendSet(value ? "TRAPEZOID 1" : "TRAPEZOID 0");
            }
        }

        /// <summary>
        /// The step size of <see cref="StepIn"/> and <see cref="StepOut"/> in microns.
        /// </summary>
        public double StepSize
        {
            get => RawToMicrons(_StepSize);
            set
            {
                // Fractions of a raw unit are dropped by the rounding, so the value read back can
                // differ slightly from the value set.
                _StepSize = (int)Math.Round(MicronsToRaw(value));
                SendSet("SETSTEP " + _StepSize.ToString(EN_US));
            }
        }

        /// <summary>
        /// The jog step of X in microns.
        /// </summary>
        public double StepSizeX
        {
            get => RawToMicrons(_StepSizeX);
            set
            {
                _StepSizeX = (int)Math.Round(MicronsToRaw(value));
                SendSet("SSX " + _StepSizeX.ToString(EN_US));
            }
        }

        /// <summary>
        /// The jog step of Y in microns.
        /// </summary>
        public double StepSizeY
        {
            get => RawToMicrons(_StepSizeY);
            set
            {
                _StepSizeY = (int)Math.Round(MicronsToRaw(value));
                SendSet("SSY " + _StepSizeY.ToString(EN_US));
            }
        }

        /// <summary>
        /// The jog step of Z in microns.
        /// </summary>
        public double StepSizeZ
        {
            get => RawToMicrons(_StepSizeZ);
            set
            {
                _StepSizeZ = (int)Math.Round(MicronsToRaw(value));
                SendSet("SSZ " + _StepSizeZ.ToString(EN_US));
            }
        }

        /// <summary>
        /// The jog step of A in microns.
        /// </summary>
        public double StepSizeA
        {
            get => RawToMicrons(_StepSizeA);
            set
            {
                _StepSizeA = (int)Math.Round(MicronsToRaw(value));
                SendSet("SSA " + _StepSizeA.ToString(EN_US));
            }
        }

        #endregion

        #region Limits and Home

        /// <summary>
        /// The raw limit status: two bits an axis, X in the lowest (bit 0 low limit, bit 1 high limit).
        /// </summary>
        public ushort Limits { get => _Limits; }

        /// <summary>
        /// The limit X is at.
        /// </summary>
        public Limit_t Limit_X { get => GetLimit(0); }
        /// <summary>
        /// The limit Y is at.
        /// </summary>
        public Limit_t Limit_Y { get => GetLimit(1); }
        /// <summary>
        /// The limit Z is at.
        /// </summary>
        public Limit_t Limit_Z { get => GetLimit(2); }
        /// <summary>
        /// The limit A is at.
        /// </summary>
        public Limit_t Limit_A { get => GetLimit(3); }
        /// <summary>
        /// The limit the Z of the condenser card is at.
        /// </summary>
        public Limit_t Limit_C
        {
            get
            {
                FindCondensor();
                // Without a condenser the limit is unknown, not none.
                return _CondensorCard == null ? Limit_t.LIMIT_UNKNOWN : _CondensorCard.Limit_Z;
            }
        }

        /// <summary>
        /// True if the X motor is present (its two limits are not both on).
        /// </summary>
        public bool XPresent { get => Limit_X != Limit_t.LIMIT_BOTH; }
        /// <summary>
        /// True if the Y motor is present.
        /// </summary>
        public bool YPresent { get => Limit_Y != Limit_t.LIMIT_BOTH; }
        /// <summary>
        /// True if the Z motor is present.
        /// </summary>
        public bool ZPresent { get => Limit_Z != Limit_t.LIMIT_BOTH; }
        /// <summary>
        /// True if the A motor is present.
        /// </summary>
        public bool APresent { get => Limit_A != Limit_t.LIMIT_BOTH; }
        /// <summary>
        /// True if a condenser card goes with this card and its Z motor is present.
        /// </summary>
        public bool CPresent
        {
            get
            {
                FindCondensor();
                return _CondensorCard != null && _CondensorCard.ZPresent;
            }
        }

        /// <summary>
        /// True if the A motor is physically present.
        /// </summary>
        public bool AExists { get => APresent; }
        /// <summary>
        /// True if the A motor is connected, so that a fourth velocity moves A rather than the condenser.
        /// </summary>
        public bool AConnected { get => APresent; }

        /// <summary>
        /// True if the X axis has a resistive sensor.
        /// </summary>
        public bool XResistive { get => _Axes[0].Resistive; }
        /// <summary>
        /// True if the Y axis has a resistive sensor.
        /// </summary>
        public bool YResistive { get => _Axes[1].Resistive; }
        /// <summary>
        /// True if the Z axis has a resistive sensor.
        /// </summary>
        public bool ZResistive { get => _Axes[2].Resistive; }
        /// <summary>
        /// True if both axes the approach moves (X and Z) have resistive sensors.
        /// </summary>
        public bool AResistive { get => _Axes[0].Resistive && _Axes[2].Resistive; }
        /// <summary>
        /// True if the Z axis of the condenser card has a resistive sensor.
        /// </summary>
        public bool CResistive
        {
            get
            {
                FindCondensor();
                return _CondensorCard != null && _CondensorCard.ZResistive;
            }
        }

        /// <summary>
        /// The low limit threshold of the resistive sensors (0 to 20000).
        /// </summary>
        public ushort Lowl { get => _Lowl; set => SetLowl(value); }
        /// <summary>
        /// The high limit threshold of the resistive sensors (40000 to 60000).
        /// </summary>
        public ushort Highl { get => _Highl; set => SetHighl(value); }
        /// <summary>
        /// The tolerance going into a limit.
        /// </summary>
        public ushort InTolerance { get => _InTolerance; set => SetInTolerance(value); }
        /// <summary>
        /// The tolerance coming out of a limit.
        /// </summary>
        public ushort OutTolerance { get => _OutTolerance; set => SetOutTolerance(value); }

        /// <summary>
        /// The home in position as the card keeps it (INSET).
        /// </summary>
        public Position HomeInPosition { get => _HomeIn; set => SetHomeInPosSet(value.X, value.Y, value.Z); }
        /// <summary>
        /// The home out position as the card keeps it (SET).
        /// </summary>
        public Position HomeOutPosition { get => _HomeOut; set => SetHomeOutPosSet(value.X, value.Y, value.Z); }
        /// <summary>
        /// The offset from the home in position where a dynamic home in stops, in microns (the card keeps it raw).
        /// </summary>
        public Position Offset { get => RawToMicrons(_Offset); set => SetOffset(MicronsToRaw(value.X), MicronsToRaw(value.Y), MicronsToRaw(value.Z)); }
        /// <summary>
        /// True if home in goes to a fixed position, false if it goes back to where home out was pressed.
        /// </summary>
        public bool FixedHomeIn { get => _FixedHomeIn; set => SetFixedHomeIn(value); }

        #endregion

        #region Angle

        /// <summary>
        /// The approach angle in degrees; setting it turns the auto angle off.
        /// </summary>
        public double ApproachAngle { get => _Angle; set => SetAngle(value); }
        /// <summary>
        /// The approach angle in radians.
        /// </summary>
        public double ApproachAngleRad { get => _Angle * Math.PI / 180; set => SetAngle(value * 180 / Math.PI); }
        /// <summary>
        /// True if the angle comes from the angle sensor; false keeps the angle last set.
        /// </summary>
        public bool AutoAngle
        {
            get => _UsingAutoAngle;
            set
            {
                if (value)
                {
                    SetAutoAngle();
                }
                else
                {
                    // Sending the last angle again turns the auto angle off.
                    SetAngle(_Angle);
                }
            }
        }
        /// <summary>
        /// True if Z moves along the approach angle.
        /// </summary>
        public bool ApproachEnable { get => _Approach; set => SetApproach(value); }
        /// <summary>
        /// True if the angle can be negative.
        /// </summary>
        public bool NegAngles { get => _NegAngles; set => SetNegAngle(value); }
        /// <summary>
        /// True if the rotary is on the left of X.
        /// </summary>
        public bool XLeftR { get => _XLR; set => SetXLeftR(value); }

        #endregion

        #region Axes

        /// <summary>
        /// Run current of the X motor.
        /// </summary>
        public ushort XRunCurrent { get => _Axes[0].RunCurrent; set => SetCurrentX(value, _Axes[0].StandbyCurrent); }
        /// <summary>
        /// Standby current of the X motor.
        /// </summary>
        public ushort XStandbyCurrent { get => _Axes[0].StandbyCurrent; set => SetCurrentX(_Axes[0].RunCurrent, value); }
        /// <summary>
        /// Run current of the Y motor.
        /// </summary>
        public ushort YRunCurrent { get => _Axes[1].RunCurrent; set => SetCurrentY(value, _Axes[1].StandbyCurrent); }
        /// <summary>
        /// Standby current of the Y motor.
        /// </summary>
        public ushort YStandbyCurrent { get => _Axes[1].StandbyCurrent; set => SetCurrentY(_Axes[1].RunCurrent, value); }
        /// <summary>
        /// Run current of the Z motor.
        /// </summary>
        public ushort ZRunCurrent { get => _Axes[2].RunCurrent; set => SetCurrentZ(value, _Axes[2].StandbyCurrent); }
        /// <summary>
        /// Standby current of the Z motor.
        /// </summary>
        public ushort ZStandbyCurrent { get => _Axes[2].StandbyCurrent; set => SetCurrentZ(_Axes[2].RunCurrent, value); }
        /// <summary>
        /// Run current of the A motor.
        /// </summary>
        public ushort ARunCurrent { get => _Axes[3].RunCurrent; set => SetCurrentA(value, _Axes[3].StandbyCurrent); }
        /// <summary>
        /// Standby current of the A motor.
        /// </summary>
        public ushort AStandbyCurrent { get => _Axes[3].StandbyCurrent; set => SetCurrentA(_Axes[3].RunCurrent, value); }

        /// <summary>
        /// Micro steps of the X motor.
        /// </summary>
        public ushort XUstep { get => _Axes[0].UStepRes; set => SetUStepX(value); }
        /// <summary>
        /// Micro steps of the Y motor.
        /// </summary>
        public ushort YUstep { get => _Axes[1].UStepRes; set => SetUStepY(value); }
        /// <summary>
        /// Micro steps of the Z motor (see <see cref="CalibrateZ"/>).
        /// </summary>
        public ushort ZUstep { get => _Axes[2].UStepRes; set => SetUStepZ(value); }
        /// <summary>
        /// Micro steps of the A motor.
        /// </summary>
        public ushort AUstep { get => _Axes[3].UStepRes; set => SetUStepA(value); }

        /// <summary>
        /// Scale of the X axis.
        /// </summary>
        public ushort XScale { get => _Axes[0].Scale; set => SetScaleX(value); }
        /// <summary>
        /// Scale of the Y axis.
        /// </summary>
        public ushort YScale { get => _Axes[1].Scale; set => SetScaleY(value); }
        /// <summary>
        /// Scale of the Z axis.
        /// </summary>
        public ushort ZScale { get => _Axes[2].Scale; set => SetScaleZ(value); }
        /// <summary>
        /// Scale of the A axis.
        /// </summary>
        public ushort AScale { get => _Axes[3].Scale; set => SetScaleA(value); }

        #endregion

        #region Reversing

        /// <summary>
        /// True if the X wheel of the PPL is reversed.
        /// </summary>
        public bool RX { get => _RX; set => SetRX(value); }
        /// <summary>
        /// True if the Y wheel of the PPL is reversed.
        /// </summary>
        public bool RY { get => _RY; set => SetRY(value); }
        /// <summary>
        /// True if the Z wheel of the PPL is reversed.
        /// </summary>
        public bool RZ { get => _RZ; set => SetRZ(value); }
        /// <summary>
        /// True if the wheel of the condenser card is reversed.
        /// </summary>
        public bool RC
        {
            get
            {
                FindCondensor();
                return _CondensorCard != null && _CondensorCard.RZ;
            }
            set
            {
                FindCondensor();
                if (_CondensorCard != null)
                {
                    _CondensorCard.RZ = value;
                }
            }
        }
        /// <summary>
        /// True if the multi use wheel of the PPL is reversed.
        /// </summary>
        public bool ReverseMultiUseWheel { get => _RMU; set => SetReverseMultiUseWheel(value); }

        /// <summary>
        /// True if X counts the other way.
        /// </summary>
        public bool RDX { get => _RDX; set => SetRDX(value); }
        /// <summary>
        /// True if Y counts the other way.
        /// </summary>
        public bool RDY { get => _RDY; set => SetRDY(value); }
        /// <summary>
        /// True if Z counts the other way.
        /// </summary>
        public bool RDZ { get => _RDZ; set => SetRDZ(value); }
        /// <summary>
        /// True if A counts the other way.
        /// </summary>
        public bool RDA { get => _RDA; set => SetRDA(value); }
        /// <summary>
        /// True if the Z of the condenser card counts the other way.
        /// </summary>
        public bool RDC
        {
            get
            {
                FindCondensor();
                return _CondensorCard != null && _CondensorCard.RDZ;
            }
            set
            {
                FindCondensor();
                if (_CondensorCard != null)
                {
                    _CondensorCard.RDZ = value;
                }
            }
        }

        /// <summary>
        /// True if the X motor turns the other way.
        /// </summary>
        public bool RMX { get => _RMX; set => SetRMX(value); }
        /// <summary>
        /// True if the Y motor turns the other way.
        /// </summary>
        public bool RMY { get => _RMY; set => SetRMY(value); }
        /// <summary>
        /// True if the Z motor turns the other way.
        /// </summary>
        public bool RMZ { get => _RMZ; set => SetRMZ(value); }
        /// <summary>
        /// True if the A motor turns the other way.
        /// </summary>
        public bool RMA { get => _RMA; set => SetRMA(value); }
        /// <summary>
        /// True if step in and step out are swapped.
        /// </summary>
        public bool RS { get => _RS; set => SetRS(value); }

        /// <summary>
        /// True if the PPL cannot move X.
        /// </summary>
        public bool PPLXLocked { get => !_PPL_Enable_X; set => SetPPLEnableX(!value); }
        /// <summary>
        /// True if the PPL cannot move Y.
        /// </summary>
        public bool PPLYLocked { get => !_PPL_Enable_Y; set => SetPPLEnableY(!value); }
        /// <summary>
        /// True if the PPL cannot move Z.
        /// </summary>
        public bool PPLZLocked { get => !_PPL_Enable_Z; set => SetPPLEnableZ(!value); }
        /// <summary>
        /// True if the PPL cannot move the Z of the condenser card.
        /// </summary>
        public bool PPLCLocked
        {
            get
            {
                FindCondensor();
                return _CondensorCard != null && _CondensorCard.PPLZLocked;
            }
            set
            {
                FindCondensor();
                if (_CondensorCard != null)
                {
                    _CondensorCard.PPLZLocked = value;
                }
            }
        }

        #endregion

        #region Joystick

        /// <summary>
        /// The part of the joystick travel around the centre that does not move (0 to 1).
        /// </summary>
        public double JoystickDeadzone
        {
            get => _JoystickDeadzone;
            set
            {
                _JoystickDeadzone = value;
                SendSet("JOYDEAD " + value.ToString(EN_US));
            }
        }

        /// <summary>
        /// The speed scale of the joystick (0 to 1).
        /// </summary>
        public double JoystickNormalScale
        {
            get => _JoystickNormalScale;
            set
            {
                _JoystickNormalScale = value;
                SetJoystickScales();
            }
        }

        /// <summary>
        /// The speed scale of the joystick while its button is pressed (0 to 1).
        /// </summary>
        public double JoystickPressedScale
        {
            get => _JoystickPressedScale;
            set
            {
                _JoystickPressedScale = value;
                SetJoystickScales();
            }
        }

        #endregion

        #region Objective

        /// <summary>
        /// The objective in use (1 or 2), from the condenser card if there is one.
        /// </summary>
        public short Objective { get => _Obj; }
        /// <summary>
        /// The description of the objective in use.
        /// </summary>
        public string ObjectiveString { get => Objective == 2 ? _Obj2Desc : _Obj1Desc; }
        /// <summary>
        /// The speed of an objective change.
        /// </summary>
        public double ObjChangeSpeed { get => _ObjChangeSpeed; set => SetObjectiveChangeSpeed(value); }
        /// <summary>
        /// The slow speed at the end of an objective change.
        /// </summary>
        public double ObjectiveChangeSlowSpeed { get => _ObjectiveChangeSlowSpeed; set => SetObjectiveChangeSlowSpeed(value); }
        /// <summary>
        /// The distance moved at slow speed at the end of an objective change.
        /// </summary>
        public int ObjectiveChangeSlowDistance { get => _ObjectiveChangeSlowDistance; set => SetObjectiveChangeSlowDistance(value); }
        /// <summary>
        /// True if the condenser follows the objective.
        /// </summary>
        public bool ObjectiveFollow { get => _ObjectiveFollow; set => SetObjectiveFollow(value); }
        /// <summary>
        /// How far the objective lifts for a change, in microns.
        /// </summary>
        public double ObjLift { get => _ObjLift; set => SetObjectiveLift(value); }
        /// <summary>
        /// The focus difference between the two objectives, in microns.
        /// </summary>
        public double ObjDisp { get => _ObjDisp; set => SetObjectiveDisp(value); }
        /// <summary>
        /// The description of objective 1 (up to 10 characters).
        /// </summary>
        public string Obj1Desc { get => _Obj1Desc; set => SetObj1Desc(value); }
        /// <summary>
        /// The description of objective 2 (up to 10 characters).
        /// </summary>
        public string Obj2Desc { get => _Obj2Desc; set => SetObj2Desc(value); }
        /// <summary>
        /// The description of the front objective (objective 1).
        /// </summary>
        public string ObjFrontDesc { get => Obj1Desc; set => Obj1Desc = value; }
        /// <summary>
        /// The description of the rear objective (objective 2).
        /// </summary>
        public string ObjRearDesc { get => Obj2Desc; set => Obj2Desc = value; }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised after every poll of the card.
        /// </summary>
        public event EventHandler<EventArgs> NewValues;

        /// <summary>
        /// Raised when the type of the card changes.
        /// </summary>
        public event EventHandler<TypeChangedEventArgs> TypeChanged;

        /// <summary>
        /// Raised when the condenser card of this card changes type; the sender is the condenser card.
        /// </summary>
        public event EventHandler<TypeChangedEventArgs> CondenserTypeChanged;

        /// <summary>
        /// Raised when the sauron turret card of this card changes type; the sender is the turret card.
        /// </summary>
        public event EventHandler<TypeChangedEventArgs> SauronTurretTypeChanged;

        /// <summary>
        /// Raised on the followed card when a card stops following it.
        /// </summary>
        public event EventHandler<StoppedFollowingEventArgs> FollowStopped;

        #endregion

        #region Methods

        #region Motion

        /// <summary>
        /// Moves to X, Y, Z in microns.
        /// </summary>
        public void MoveAbsolute(double x, double y, double z)
        {
            MoveAbsoluteRaw(MicronsToRaw(x), MicronsToRaw(y), MicronsToRaw(z));
        }

        /// <summary>
        /// Moves to X, Y, Z in raw units.
        /// </summary>
        public void MoveAbsoluteRaw(double x, double y, double z)
        {
            Move("ABS " + RawString(x, y, z));
        }

        /// <summary>
        /// Moves Z to a position in microns.
        /// </summary>
        public void MoveAbsoluteZ(double z)
        {
            Move("ABSZ " + RawString(MicronsToRaw(z)));
        }

        /// <summary>
        /// Moves along the approach angle to a position of A in microns.
        /// </summary>
        public void MoveAbsoluteApproach(double a)
        {
            Move("ABSA " + RawString(MicronsToRaw(a)));
        }

        /// <summary>
        /// Moves by X, Y, Z in microns.
        /// </summary>
        public void MoveRelative(double x, double y, double z)
        {
            MoveRelativeRaw(MicronsToRaw(x), MicronsToRaw(y), MicronsToRaw(z));
        }

        /// <summary>
        /// Moves by X, Y, Z in raw units.
        /// </summary>
        public void MoveRelativeRaw(double x, double y, double z)
        {
            Move("REL " + RawString(x, y, z));
        }

        /// <summary>
        /// Moves Z by a distance in microns.
        /// </summary>
        public void MoveRelativeZ(double z)
        {
            MoveRelative(0, 0, z);
        }

        /// <summary>
        /// Moves along the approach angle by a distance in microns.
        /// </summary>
        public void MoveRelativeApproach(double a)
        {
            Move("RELA " + RawString(MicronsToRaw(a)));
        }

        /// <summary>
        /// Moves X, Y, Z at a velocity in microns per second; 0, 0, 0 stops.
        /// </summary>
        public void MoveVelocity(long x, long y, long z)
        {
            // The long microns are converted as doubles and cast back to long, which drops any
            // fraction of a raw unit per second.
            MoveRawVelocity((long)MicronsToRaw(x), (long)MicronsToRaw(y), (long)MicronsToRaw(z), 0);
        }

        /// <summary>
        /// Moves X, Y, Z and A at a velocity in microns per second. Without an A motor the fourth velocity moves the Z of
        /// the condenser card.
        /// </summary>
        public void MoveVelocity(long x, long y, long z, long ac)
        {
            // CPresent runs FindCondensor, so _CondensorCard is set by the time it is used on the
            // next line.
            if (!AConnected && CPresent)
            {
                _CondensorCard.MoveVelocity(0, 0, ac);
                // The fourth velocity has gone to the condenser's Z, so this card's A is sent 0.
                ac = 0;
            }
            MoveRawVelocity((long)MicronsToRaw(x), (long)MicronsToRaw(y), (long)MicronsToRaw(z), (long)MicronsToRaw(ac));
        }

        /// <summary>
        /// Moves X, Y, Z and A at a velocity in raw units per second; all 0 stops.
        /// </summary>
        public void MoveRawVelocity(long x, long y, long z, long a)
        {
            // Any non-zero velocity counts as moving at once. This holds FollowManipulator back
            // until a status poll reports the card idle.
            _Moving = x != 0 || y != 0 || z != 0 || a != 0;
            SendSet("VJ " + RawString(x, y, z, a));
        }

        /// <summary>
        /// Creeps one axis (0 X, 1 Y, 2 Z, 3 A) by a distance in microns at a speed in microns per second.
        /// </summary>
        public void Creep(int axis, double distance, double speed)
        {
            Move("CREEP " + axis.ToString(EN_US) + " " + RawString(MicronsToRaw(distance), MicronsToRaw(speed)));
        }

        /// <summary>
        /// Changes the speed of the creep going on, in microns per second.
        /// </summary>
        public void CreepSpeed(double speed)
        {
            SendSet("CREEPSPEED " + RawString(MicronsToRaw(speed)));
        }

        /// <summary>
        /// The distance the creep going on has still to go, in microns.
        /// </summary>
        public double CreepRemaining()
        {
            try
            {
                // The answer is in raw units and is converted to microns.
                return RawToMicrons(TypeConvert.FromStringTo<double>(m_Connection.SendLineGetLine("CREEP")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            // A timeout or bad answer returns 0, which cannot be told apart from a creep that has
            // finished.
            return 0;
        }

        /// <summary>
        /// Stops any move.
        /// </summary>
        public void Stop()
        {
            SendSet("STOP");
        }

        /// <summary>
        /// Sets the position of every axis to zero.
        /// </summary>
        public void ZeroAllAxis()
        {
            SetPosition(0, 0, 0, 0);
        }

        /// <summary>
        /// Sets the Z of the condenser card to zero.
        /// </summary>
        public void ZeroCondensor()
        {
            PositionC = 0;
        }

        /// <summary>
        /// Goes to the home in position.
        /// </summary>
        public void HomeIn()
        {
            Move("IN");
        }

        /// <summary>
        /// Goes to the home out position.
        /// </summary>
        public void HomeOut()
        {
            Move("OUT");
        }

        /// <summary>
        /// Steps in by <see cref="StepSize"/>.
        /// </summary>
        public void StepIn()
        {
            Move("STEP");
        }

        /// <summary>
        /// Steps out by <see cref="StepSize"/>.
        /// </summary>
        public void StepOut()
        {
            Move("STEP BACK");
        }

        /// <summary>
        /// Makes the position the card is at its home out position.
        /// </summary>
        public void SetHomeOutPosition()
        {
            // The position is read fresh first, so the home out is where the card is now and not
            // where the last poll left it.
            UpdatePosition();
            SetHomeOutPosSet(_RawPosition.X, _RawPosition.Y, _RawPosition.Z);
        }

        #endregion

        #region Points

        /// <summary>
        /// Stores the position the card is at as a point in the card (M+).
        /// </summary>
        public void SavePoint()
        {
            AddCurrent();
            UpdatePointCount();
            // The new point is the last in the card, so its index is the count re-read after the
            // add, less one. The next GotoPoint then goes on from it.
            _PointGoto = _PointCount - 1;
        }

        /// <summary>
        /// Goes to the next stored point, after the last to the first (MR).
        /// </summary>
        public void GotoPoint()
        {
            UpdatePointCount();
            if (_PointCount > 0)
            {
                // Steps on one point and wraps after the last. With 5 points, -1 (none yet) gives
                // 0 and 4 gives 0. An index left past the end after points were removed wraps
                // through the modulo: 7 gives 8 % 5 = 3.
                _PointGoto = (_PointGoto + 1) % _PointCount;
                PointGoto(_PointGoto);
            }
        }

        /// <summary>
        /// Goes to the stored point before, before the first to the last (MRB).
        /// </summary>
        public void GotoPrevious()
        {
            UpdatePointCount();
            if (_PointCount > 0)
            {
                // Steps back one point and wraps before the first. Examples with 5 points: an
                // index of 0 or -1 (none yet) gives 4, and 3 gives 2. An index left past the end
                // after points were removed is first clamped to the count: 7 gives Math.Min(7, 5)
                // - 1 = 4.
                _PointGoto = _PointGoto <= 0 ? _PointCount - 1 : Math.Min(_PointGoto, _PointCount) - 1;
                PointGoto(_PointGoto);
            }
        }

        /// <summary>
        /// Clears the points stored in the card (MC).
        /// </summary>
        public void ClearPoints()
        {
            ClearMPoints();
            // -1 makes the next GotoPoint start at the first point.
            _PointGoto = -1;
        }

        #endregion

        #region Follow

        /// <summary>
        /// The raw position of this card.
        /// </summary>
        public Position GetRawFollowPosition()
        {
            return RawPosition;
        }

        /// <summary>
        /// The position of this card, in microns, in the frame the following cards are calibrated to (the inverse of its follow matrix).
        /// </summary>
        public Position GetPositionToFollow()
        {
            return _FollowInvMatrix.Apply(Position);
        }

        /// <summary>
        /// Follows the followed card to <paramref name="follow"/> (its <see cref="GetPositionToFollow"/>): its move since following
        /// was zeroed, turned by the follow matrix, is made from where this card was then, on the axes of the <see cref="FollowMode"/>;
        /// the other axes stay where they are. A new place is sent once this card has stopped moving.
        /// </summary>
        public void FollowManipulator(Position follow)
        {
            // The followed card's move since ZeroFollow, turned by the follow matrix. If the
            // followed card went from (10, 0, 0) at zeroing to (15, 0, 0), the identity matrix
            // gives a move of (5, 0, 0).
            Position move = _FollowMatrix.Apply(new Position
            {
                X = follow.X - _FollowMasterZero.X,
                Y = follow.Y - _FollowMasterZero.Y,
                Z = follow.Z - _FollowMasterZero.Z
            });
            // The target starts from this card's own position, so the axes the follow mode leaves
            // out stay where they are.
            Position target = Position;
            // FollowMode.Z leaves X and Y alone, and FollowMode.XY leaves Z alone. Any other mode
            // moves all three axes.
            if (FollowMode != FollowMode.Z)
            {
                target.X = _FollowZero.X + move.X;
                target.Y = _FollowZero.Y + move.Y;
            }
            if (FollowMode != FollowMode.XY)
            {
                target.Z = _FollowZero.Z + move.Z;
            }

            // No new target is sent while this card is still moving. _FollowLast only changes when
            // a move is sent, so a target skipped here is sent by a later call once _Moving is
            // false. The comparison is exact, so any change at all in the computed target counts.
            if (target != _FollowLast && !_Moving)
            {
                _FollowLast = target;
                MoveAbsolute(target.X, target.Y, target.Z);
            }
        }

        /// <summary>
        /// Has the card work out its follow matrix from the three points stored (<see cref="SetFollowPoint1"/>), for the card it follows.
        /// </summary>
        public void FollowCalculate()
        {
            IMotionCard master = Core.GetFollowCard();
            // Without a followed card, nothing is sent.
            if (master != null)
            {
                SetFollowIDCalc(master.ID);
            }
        }

        /// <summary>
        /// Makes where this card and the followed card are now the start of following.
        /// </summary>
        public void ZeroFollow()
        {
            // The controller's master comes first; Core's follow card is used only when the
            // controller has none.
            IMotionCard master = FollowController.FollowMaster ?? Core.GetFollowCard();
            // Without a followed card, or when this card would be following itself, the zeros are
            // left as they were and nothing is sent.
            if (master == null || master == this)
            {
                return;
            }

            // The followed card's zero is taken in its follow frame (GetPositionToFollow), while
            // this card's own zero is in plain microns. FollowManipulator subtracts and adds these
            // in the same frames.
            _FollowMasterZero = master.GetPositionToFollow();
            _FollowZero = Position;
            // With _FollowLast equal to the zero, an unchanged followed card gives target ==
            // _FollowLast in FollowManipulator, and no move is sent.
            _FollowLast = _FollowZero;
            SetFollowStart(_FollowMasterZero);
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Starts a Z calibration where Z is now.
        /// </summary>
        public void ZCalibrate1()
        {
            UpdatePosition();
            // Read fresh, so the start is not a poll old.
            _ZCalibrateStart = _RawPosition.Z;
        }

        /// <summary>
        /// Ends a Z calibration where Z is now, Z having moved <paramref name="distance"/> microns since <see cref="ZCalibrate1"/>.
        /// </summary>
        public void ZCalibrate2(int distance)
        {
            UpdatePosition();
            // CalibrateZ gets the raw start and end, with the distance in microns.
            CalibrateZ(_ZCalibrateStart, _RawPosition.Z, distance);
        }

        /// <summary>
        /// Makes where the joystick is now its centre.
        /// </summary>
        public void CalibrateJoystickCenter()
        {
            SendSet("JOYCENTER C");
            // The centre is read back after being set, so the field holds what the card kept.
            UpdateJoystickCenter();
        }

        /// <summary>
        /// Starts (true) or ends (false) the calibration of the joystick range, during which the joystick is moved to its ends.
        /// </summary>
        public void CalibrateJoystickRange(bool start)
        {
            SendSet(start ? "JOYRANGE C 1" : "JOYRANGE C 0");
            // The ranges are read back only at the end; while the calibration is still running
            // they would be incomplete.
            if (!start)
            {
                UpdateJoystickRanges();
            }
        }

        /// <summary>
        /// Calibrates the sauron turret.
        /// </summary>
        public void SauronCalibrate()
        {
            FindSauronTurret();
            // With no turret card found, the calibration goes to this card; otherwise it is passed
            // on to the turret.
            if (_SauronTurretCard == null)
            {
                SendSet("SAURONCAL");
            }
            else
            {
                _SauronTurretCard.SauronCalibrate();
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Changes to the other objective.
        /// </summary>
        public void ChangeObjective()
        {
            FindCondensor();
            if (_CondensorCard == null)
            {
                // Toggles between 1 and 2. Any value but 1, including 0, gives 1.
                SetObjective((byte)(_Obj == 1 ? 2 : 1));
            }
            else
            {
                // With a condenser card, that card owns the objective.
                _CondensorCard.ChangeObjective();
            }
        }

        /// <summary>
        /// Sets the slow speed of the velocity buttons.
        /// </summary>
        public void SetVSlow(int speed)
        {
            SetSlowSpeed(speed);
        }

        /// <summary>
        /// Sets the fast speed of the velocity buttons.
        /// </summary>
        public void SetVFast(int speed)
        {
            SetFastSpeed(speed);
        }

        /// <summary>
        /// Reads the encoder counts (<see cref="Encoder"/>).
        /// </summary>
        public void EncoderInfo()
        {
            UpdateEncoder();
        }

        /// <summary>
        /// Zeroes the encoders.
        /// </summary>
        public void EncoderZero()
        {
            SendSet("ENCZ");
        }

        /// <summary>
        /// Zeroes the X encoder.
        /// </summary>
        public void EncoderZeroX()
        {
            SendSet("ENCZ X");
        }

        /// <summary>
        /// Zeroes the Y encoder.
        /// </summary>
        public void EncoderZeroY()
        {
            SendSet("ENCZ Y");
        }

        /// <summary>
        /// Zeroes the Z encoder.
        /// </summary>
        public void EncoderZeroZ()
        {
            SendSet("ENCZ Z");
        }

        /// <summary>
        /// Resets the PPL attached to the card.
        /// </summary>
        public void PPLReset()
        {
            SendSet("PPLRESET");
            // The flag is cleared whether or not the send timed out.
            PPLResetNeeded = false;
        }

        /// <summary>
        /// Raises <see cref="TypeChanged"/> for the last change of type.
        /// </summary>
        public void OnTypeChanged()
        {
            // Before any change of type, _OldType is still 0.
            TypeChanged?.Invoke(this, new TypeChangedEventArgs((SubType_t)_OldType, (SubType_t)m_Type));
        }

        /// <summary>
        /// Finds the sauron turret card that goes with this sauron card: the card of type 121 with the next or previous ID.
        /// </summary>
        public void FindSauronTurret()
        {
            // The turret card before this search, so a change can be reported at the end.
            Motion2Card _SauronTurretCard_old = _SauronTurretCard;
            if (Core.Cards == null)
                return;
            // A turret card has no turret of its own.
            if (Type == 121) //if it's the turret card then skip
                return;

            if (_SauronTurretCard != null)
            {
                // A card found as its own turret is dropped.
                if (_SauronTurretCard == this)
                {
                    _SauronTurretCard = null;
                    return;
                }

                // The link is kept while that card is still of the turret type.
                if (_SauronTurretCard.Type == 121) //still the turret card
                    return;

                // The handler is removed before the link is dropped, so a card found again later
                // is not subscribed twice.
                _SauronTurretCard.TypeChanged -= this.Handler_SauronTurretTypeChanged;
                _SauronTurretCard = null;
            }

            // Only a card of type 120 looks for a turret, and the first neighbour of type 121
            // found is taken.
            if (Type == 120)
            {
                foreach (Card c in Core.Cards)
                {
                    Motion2Card turret = c as Motion2Card;
                    // The turret card is the one whose ID is one more or one less than this
                    // card's.
                    if (turret != null && turret.Type == 121 && (turret.ID == (ID - 1) || turret.ID == (ID + 1)))
                    {
                        _SauronTurretCard = turret;
                        // A type change on the turret re-runs this search through
                        // Handler_SauronTurretTypeChanged.
                        _SauronTurretCard.TypeChanged += this.Handler_SauronTurretTypeChanged;
                        break;
                    }
                }
            }

            // Listeners hear only when the turret link actually changed.
            if (_SauronTurretCard_old != _SauronTurretCard)
            {
                NotifyPropertyChanged("TPresent");
                NotifyPropertyChanged("OPresent");
            }
        }

        /// <summary>
        /// The condenser's Z properties reach listeners of this card under their C names, and its
        /// XPresent reaches them as OPresent.
        /// </summary>
        private void CondensorCard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PositionZ":
                    NotifyPropertyChanged("PositionC");
                    break;
                case "ZPercent":
                    NotifyPropertyChanged("CPercent");
                    break;
                case "ZPresent":
                    NotifyPropertyChanged("CPresent");
                    break;
                case "XPresent":
                    NotifyPropertyChanged("OPresent");
                    break;
                case "PPLZLocked":
                    NotifyPropertyChanged("PPLCLocked");
                    break;
                // These two keep their own names.
                case "Objective":
                case "IsMoving":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        private void Handler_CondenserTypeChanged(object sender, TypeChangedEventArgs e)
        {
            // Listeners get the condenser card as sender, and then the condenser link is looked up
            // again for its new type.
            CondenserTypeChanged?.Invoke(sender, e);
            FindCondensor();
        }

        private void Handler_SauronTurretTypeChanged(object sender, TypeChangedEventArgs e)
        {
            SauronTurretTypeChanged?.Invoke(sender, e);
            FindSauronTurret();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Sends a line that sets something (the card answers A), counting a timeout like the Set methods.
        /// </summary>
        private void SendSet(string line, [CallerMemberName] string caller = "")
        {
            // Only a timeout is caught and counted, under the public caller's name, which Move
            // passes down. Every other exception reaches the caller.
            try
            {
                m_Connection.SendLine(line);
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(caller);
            }
        }

        /// <summary>
        /// Sends a line that starts a move; the card counts as moving until the next status poll.
        /// </summary>
        private void Move(string line, [CallerMemberName] string caller = "")
        {
            // _Moving is set before the line goes out, so a follow call made in the meantime does
            // not send a second move. No IsMoving notification is raised here. ReadStatus raises
            // one only when the polled state differs from _Moving.
            _Moving = true;
            SendSet(line, caller);
        }

        /// <summary>
        /// Raw values as the card takes them: whole numbers separated by spaces.
        /// </summary>
        private static string RawString(params double[] values)
        {
            // Each value is rounded to a whole raw unit and written without group separators.
            // Math.Round rounds halves to even, so 1234.5 gives "1234" and 1235.5 gives "1236".
            return String.Join(" ", values.Select(v => Math.Round(v).ToString(EN_US)));
        }

        /// <summary>
        /// The parts of an answer, split on spaces and tabs.
        /// </summary>
        private static string[] Tokens(string answer)
        {
            // Runs of spaces and the trailing CR/LF leave no empty tokens, so the answers' indexes
            // count only values.
            return answer.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// A card type as the card keeps it: 105 is 3.05.
        /// </summary>
        private static string ToCardType(ushort type)
        {
            // The subtraction is done in int and the division in double. For 105 that is 3 + 5 /
            // 100.0 = 3.05, sent as "3.05" with EN_US, so the separator is always a dot.
            return (3 + (type - 100) / 100.0).ToString("0.00", EN_US);
        }

        /// <summary>
        /// A card type from the 3.xx the card keeps: 3.05 is 105.
        /// </summary>
        private static ushort FromCardType(double type)
        {
            return (ushort)(UnitConvert.Card2SystemType(type) - 200);
        }

        private void ChangeType(ushort type)
        {
            // Nothing happens when the type is unchanged, so TypeChanged fires only on a real
            // change. _OldType must be saved before m_Type is overwritten, because OnTypeChanged
            // reports both.
            if (type != m_Type)
            {
                _OldType = m_Type;
                m_Type = type;
                NotifyPropertyChanged("Type");
                OnTypeChanged();
            }
        }

        private Limit_t GetLimit(int axis)
        {
            // Takes the two bits of the axis. For _Limits 52 (binary 110100): X gives 52 & 3 = 0
            // (none), Y gives (52 >> 2) & 3 = 1 (low), and Z gives (52 >> 4) & 3 = 3 (both, an
            // absent axis).
            switch ((_Limits >> (2 * axis)) & 3)
            {
                case 1:
                    return Limit_t.LIMIT_LOW;
                case 2:
                    return Limit_t.LIMIT_HIGH;
                case 3:
                    return Limit_t.LIMIT_BOTH;
                default:
                    return Limit_t.LIMIT_NONE;
            }
        }

        /// <summary>
        /// Sets the card's position of X, Y, Z (and A) in raw units, then reads it back.
        /// </summary>
        private void SetPosition(params double[] raw)
        {
            // The position is read back at once, so _RawPosition holds what the card took.
            SendSet("P " + RawString(raw));
            UpdatePosition();
        }

        private void SetJoystickScales()
        {
            // Both scales always go out together, so setting one resends the other as it was last
            // read or set.
            SendSet("JOYSCALE " + _JoystickNormalScale.ToString(EN_US) + " " + _JoystickPressedScale.ToString(EN_US));
        }

        #endregion

        #endregion

        #region Property Update Methods

        #region Polling

        /// <summary>
        /// Reads the position and whether the card moves, as a volatile poll.
        /// </summary>
        private void PositionInfo()
        {
            try
            {
                ReadPosition(m_Connection.SendLineGetLineVolitile("P ?"));
                ReadStatus(m_Connection.SendLineGetLineVolitile("S"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// The poll of every timer tick: position, status, limits (read again with <see cref="UpdateLimits"/> when they change),
        /// joystick percentages and the points stored in the card.
        /// </summary>
        private void VolitileInfo()
        {
            PositionInfo();
            try
            {
                // The full UpdateLimits runs only when the packed value changed. An answer past
                // the ushort range throws OverflowException, which is counted as a format error.
                if (TypeConvert.FromStringTo<ushort>(m_Connection.SendLineGetLineVolitile("LIMITS")) != _Limits)
                {
                    UpdateLimits();
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
            // These catch their own errors, so they run even when the limits read failed.
            UpdatePercent();
            UpdatePointCount();
            SyncPoints();
        }

        private void UpdatePosition()
        {
            try
            {
                ReadPosition(m_Connection.SendLineGetLine("P ?"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdateStatus()
        {
            try
            {
                ReadStatus(m_Connection.SendLineGetLine("S"));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Takes the answer to P ?: raw X, Y, Z and A.
        /// </summary>
        private void ReadPosition(string answer)
        {
            string[] str = Tokens(answer);
            if (str.Count() >= 3)
            {
                Position raw = new Position
                {
                    X = TypeConvert.FromStringTo<double>(str[0]),
                    Y = TypeConvert.FromStringTo<double>(str[1]),
                    Z = TypeConvert.FromStringTo<double>(str[2])
                };
                // A is optional in the answer. When only X, Y and Z come back, the last A is kept,
                // so it does not reset to 0.
                double a = str.Count() >= 4 ? TypeConvert.FromStringTo<double>(str[3]) : _RawA;
                // Change notices and _PositionData follow only a real change, so an idle card
                // raises no events every tick.
                if (raw != _RawPosition || a != _RawA)
                {
                    _RawPosition = raw;
                    _RawA = a;
                    _PositionData.Raw = raw;
                    _PositionData.RawA = a;
                    NotifyPropertyChanged("Position");
                    NotifyPropertyChanged("RawPosition");
                    NotifyPropertyChanged("PositionX");
                    NotifyPropertyChanged("PositionY");
                    NotifyPropertyChanged("PositionZ");
                    NotifyPropertyChanged("PositionA");
                }
            }
        }

        /// <summary>
        /// Takes the answer to S: 0 idle, 1 moving to a point, 2 moving at a velocity.
        /// </summary>
        private void ReadStatus(string answer)
        {
            // Any non-zero status, whether moving to a point or at a velocity, counts as moving.
            bool moving = TypeConvert.FromStringTo<double>(answer) != 0;
            if (moving != _Moving)
            {
                _Moving = moving;
                NotifyPropertyChanged("IsMoving");
            }
        }

        private void UpdatePercent()
        {
            try
            {
                string[] str = Tokens(m_Connection.SendLineGetLineVolitile("PERCENT"));
                // Fewer than four values leaves all four percentages and their notices as they
                // were.
                if (str.Count() >= 4)
                {
                    _XPercent = TypeConvert.FromStringTo<double>(str[0]);
                    _YPercent = TypeConvert.FromStringTo<double>(str[1]);
                    _ZPercent = TypeConvert.FromStringTo<double>(str[2]);
                    _APercent = TypeConvert.FromStringTo<double>(str[3]);
                    NotifyPropertyChanged("XPercent");
                    NotifyPropertyChanged("YPercent");
                    NotifyPropertyChanged("ZPercent");
                    NotifyPropertyChanged("APercent");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        /// <summary>
        /// Reads how many points the card stores and their total hash (see <see cref="M2PointsView.TotalHash"/>).
        /// </summary>
        private void UpdatePointCount()
        {
            try
            {
                string[] str = Tokens(m_Connection.SendLineGetLineVolitile("PNTCOUNT"));
                // The count and hash change only together, so the pair always comes from one
                // answer.
                if (str.Count() >= 2)
                {
                    _PointCount = TypeConvert.FromStringTo<int>(str[0]);
                    _PointTotalHash = TypeConvert.FromStringTo<int>(str[1]);
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdateRawLimits()
        {
            try
            {
                string[] str = Tokens(m_Connection.SendLineGetLineVolitile("LIMITS R"));
                // Fewer than three values leaves all three readings as they were.
                if (str.Count() >= 3)
                {
                    _RawX = TypeConvert.FromStringTo<ushort>(str[0]);
                    _RawY = TypeConvert.FromStringTo<ushort>(str[1]);
                    _RawZ = TypeConvert.FromStringTo<ushort>(str[2]);
                    NotifyPropertyChanged("RawX");
                    NotifyPropertyChanged("RawY");
                    NotifyPropertyChanged("RawZ");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdateTemperatures()
        {
            try
            {
                string[] str = Tokens(m_Connection.SendLineGetLineVolitile("TEMP"));
                if (str.Count() >= 2)
                {
                    _HeatSinkTemp = TypeConvert.FromStringTo<double>(str[0]);
                    _CPUTemp = TypeConvert.FromStringTo<double>(str[1]);
                    NotifyPropertyChanged("HeatSinkTemp");
                    NotifyPropertyChanged("CPUTemp");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdateEncoder()
        {
            Update(ref _Encoder, "ENC");
        }

        #endregion

        #region Identity

        private void UpdateType()
        {
            try
            {
                // A type outside the ushort range is counted as a format error.
                ChangeType(FromCardType(m_Connection.SendLineGetDouble("TYPE")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdateSubType()
        {
            try
            {
                ushort subType = FromCardType(m_Connection.SendLineGetDouble("STYPE"));
                if (subType != m_SubType)
                {
                    m_SubType = subType;
                    NotifyPropertyChanged("SubType");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
            catch (OverflowException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdateVersion()
        {
            Update(ref m_Version, "VER");
        }

        private void UpdateID()
        {
            Update(ref m_ID, "ID");
        }

        private void UpdateSerial()
        {
            Update(ref _Serial, "SERIAL");
        }

        private void UpdateHWRev()
        {
            Update(ref _HWRev, "HWREV");
        }

        private void UpdateUID()
        {
            Update(ref _UID, "UID");
        }

        private void UpdateDescription()
        {
            Update(ref m_Description, "DESC");
        }

        private void UpdatePPLType()
        {
            Update(ref _PPLType, "PPLTYPE");
        }

        /// <summary>
        /// Reads the unique ID of the PPL, which tells whether one is attached (<see cref="PPLPresent"/>).
        /// </summary>
        public void UpdatePPLUID()
        {
            Update(ref _PPLUID, "PPLUID");
            // PPLPresent depends on the UID, so it is notified after the UID is read.
            NotifyPropertyChanged("PPLPresent");
        }

        private void UpdatePPLSerial()
        {
            Update(ref _PPLSerial, "PPLSERIAL");
        }

        private void UpdatePPLVersion()
        {
            Update(ref _PPLVer, "PPLVER");
        }

        private void UpdatePPL()
        {
            Update(ref _PPL, "PPLMAP");
        }

        #endregion

        #region Motion Settings

        private void UpdateTopSpeed()
        {
            Update(ref _Top, "TOP");
        }

        private void UpdateTopSpeedZ()
        {
            Update(ref _TopZ, "TOPZ");
        }

        private void UpdateFirst()
        {
            Update(ref _First, "FIRST");
        }

        private void UpdateFirstZ()
        {
            Update(ref _FirstZ, "FIRSTZ");
        }

        private void UpdateAcceleration()
        {
            Update(ref _Acc, "ACC");
        }

        private void UpdateAccelerationZ()
        {
            Update(ref _AccZ, "ACCZ");
        }

        private void UpdateJerk()
        {
            Update(ref _Jerk, "JERK");
        }

        private void UpdateJerkZ()
        {
            Update(ref _JerkZ, "JERKZ");
        }

        private void UpdateJTopSpeed()
        {
            Update(ref _JTop, "JTOP");
        }

        private void UpdateJAcceleration()
        {
            Update(ref _JAcc, "JACC");
        }

        private void UpdateJAccelerationZ()
        {
            Update(ref _JAccZ, "JACCZ");
        }

        private void UpdateJSpeed()
        {
            Update(ref _JSpeed, "JSPEED");
        }

        private void UpdateJSSpeed()
        {
            Update(ref _JSSpeed, "JSSPEED");
        }

        private void UpdateTrapezoid()
        {
            // The trapezoid setting is read with "?", unlike the other settings, which are read by
            // name alone.
            Update(ref _Trapezoid, "TRAPEZOID ?");
        }

        private void UpdateStepSize()
        {
            Update(ref _StepSize, "SETSTEP");
        }

        private void UpdateStepSizeX()
        {
            Update(ref _StepSizeX, "SSX");
        }

        private void UpdateStepSizeY()
        {
            Update(ref _StepSizeY, "SSY");
        }

        private void UpdateStepSizeZ()
        {
            Update(ref _StepSizeZ, "SSZ");
        }

        private void UpdateStepSizeA()
        {
            Update(ref _StepSizeA, "SSA");
        }

        private void UpdateScale()
        {
            Update(ref _Axes[0].Scale, "SCALE X");
            Update(ref _Axes[1].Scale, "SCALE Y");
            Update(ref _Axes[2].Scale, "SCALE Z");
            Update(ref _Axes[3].Scale, "SCALE A");
        }

        #endregion

        #region Joystick

        private void UpdateJoystickCenter()
        {
            Update(ref _JoystickCenter, "JOYCENTER");
        }

        private void UpdateJoystickDeadzone()
        {
            Update(ref _JoystickDeadzone, "JOYDEAD");
        }

        private void UpdateJoystickRanges()
        {
            Update(ref _JoystickRanges, "JOYRANGE");
        }

        private void UpdateJoystickScales()
        {
            try
            {
                // Both scales are taken only from an answer with two values.
                string[] str = Tokens(m_Connection.SendLineGetLine("JOYSCALE"));
                if (str.Count() >= 2)
                {
                    _JoystickNormalScale = TypeConvert.FromStringTo<double>(str[0]);
                    _JoystickPressedScale = TypeConvert.FromStringTo<double>(str[1]);
                    NotifyPropertyChanged("JoystickNormalScale");
                    NotifyPropertyChanged("JoystickPressedScale");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement(MethodBase.GetCurrentMethod().Name);
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        #endregion

        #endregion
    }
}
