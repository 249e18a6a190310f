using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using Obvavia.LLII_Core.Util;

namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A card with a LLII firmware version older than 1.2.0 (serial number LLI0044 or less): the first motion card, which
    /// <see cref="MotionDemo"/> simulates. Newer cards are <see cref="Motion2Card"/>.
    /// <para />
    /// The card counts positions in raw units, tenths of a micron; this class gives them in microns. Like
    /// <see cref="Motion2Card"/> it polls the position and the status on a timer and raises <see cref="NewValues"/>.
    /// </summary>
    public class MotionCard : Card, IMotionCard
    {
        #region Fields

        /// <summary>
        /// Milliseconds between two polls of the card.
        /// </summary>
        private const double TIMER_INTERVAL = 100;

        /// <summary>
        /// Polls in a cycle: the limits (and the objective of a condenser) are read once a cycle.
        /// </summary>
        private const int POLL_STATES = 20;

        private static readonly CultureInfo EN_US = new CultureInfo("en-US");

        private Timer _Timer = new Timer(TIMER_INTERVAL);
        private object timerLock = new object();
        private int state;

        private MotionCard _CondensorCard;

        /// <summary>
        /// The type before the last change, for <see cref="TypeChanged"/>.
        /// </summary>
        private ushort _OldType;

        /// <summary>
        /// X, Y and Z in raw units as the card last told them.
        /// </summary>
        private Position _RawPosition;
        private bool _Moving;
        /// <summary>
        /// Two bits an axis, X in the lowest: bit 0 the low limit, bit 1 the high limit, both when the axis is absent.
        /// </summary>
        private ushort _Limits;
        /// <summary>
        /// Where A (the distance along the approach angle) is zero, in microns along the approach.
        /// </summary>
        private double _AZero;

        private ushort _Top, _First, _Acc, _JAcc, _JSpeed, _JSSpeed, _Mode, _Lowl, _Highl, _ZScale, _AngleAdjust, _PPL;
        private Current_Type _Current;
        private bool _RX, _RY, _RZ;
        private double _UUX, _UUY, _UUZ;
        private string _TTLA = "";

        /// <summary>
        /// Step sizes in raw units.
        /// </summary>
        private int _StepSize, _StepSizeX, _StepSizeY, _StepSizeZ;
        private double _Angle;
        private bool _UsingAutoAngle;
        private bool _Approach;
        private bool _FixedHomeIn;
        /// <summary>
        /// The home in offset in raw units.
        /// </summary>
        private Position _Offset;

        /// <summary>
        /// Objective lifts in raw units.
        /// </summary>
        private int _ObjLift1, _ObjLift2;
        private ushort _ObjChangeSpeed;
        private bool _ObjectiveFollow;
        private short _Objective;

        /// <summary>
        /// The follow matrix A B C D (FOLLOW): it turns X and Y moves of the followed card into moves of this card.
        /// </summary>
        private double[] _Follow = { 1, 0, 0, 1 };
        private Position _FollowZero, _FollowMasterZero;
        private bool _LinLabFollow, _IsMasterFollow, _FollowIgnoreZ, _FollowZOnly;
        private PointView _StopFollowing;
        private PointsView _StoredPoints;

        private bool _ZMaster, _ZFollowing;
        private double _ZFollowMasterStart, _ZFollowStart;

        #endregion

        #region Constructors

        /// <summary>
        /// A card without a connection, as a default value.
        /// </summary>
        public MotionCard() : base()
        {
        }

        /// <summary>
        /// A card on an open connection: downloads the card's values, then polls the card.
        /// </summary>
        /// <param name="connection">The connection the finder (or the demo) opened to the card.</param>
        public MotionCard(IConnection connection) : base(connection)
        {
            _Timer.Elapsed += Timer_Tick;
            Talk2Card();
            _Timer.Start();
        }

        #endregion

        #region Properties

        #region Identity

        /// <summary>
        /// The card type (<see cref="SubType_t"/>, 101 to 115). The card keeps it as 1.xx (1.05 for 105). Setting it sends TYPE
        /// and raises <see cref="TypeChanged"/>.
        /// </summary>
        public override ushort Type
        {
            get => m_Type;
            set => SetType(value);
        }

        /// <summary>
        /// The stage type of a stage card (<see cref="SubType_t"/>).
        /// </summary>
        public override ushort SubType
        {
            get => m_SubType;
            set => Set(ref m_SubType, value, "SUBTYPE");
        }

        /// <summary>
        /// The first motion card has no PPL with an ID.
        /// </summary>
        public string PPLUID { get => ""; }

        /// <summary>
        /// True for the manipulators: the cards that approach along an angle.
        /// </summary>
        public bool IsManipulator { get => CanApproach(); }

        /// <summary>
        /// True for the microscope stages (<see cref="SubTypeExtensions.IsStage"/>).
        /// </summary>
        public bool IsStage { get => ((SubType_t)Type).IsStage(); }

        #endregion

        #region Position

        /// <summary>
        /// X, Y and Z in microns. Setting it sets the card's position (PX, PY, PZ).
        /// </summary>
        public Position Position
        {
            get => RawToMicrons(_RawPosition);
            set => SetRawPosition(MicronsToRaw(value));
        }

        /// <summary>
        /// X, Y and Z in raw units (tenths of a micron).
        /// </summary>
        public Position RawPosition
        {
            get => _RawPosition;
            set => SetRawPosition(value);
        }

        /// <summary>
        /// X in microns; setting it sets the card's X position (0 zeroes X).
        /// </summary>
        public double PositionX
        {
            get => RawToMicrons(_RawPosition.X);
            set => SetAxisPosition("PX", value);
        }

        /// <summary>
        /// Y in microns; setting it sets the card's Y position.
        /// </summary>
        public double PositionY
        {
            get => RawToMicrons(_RawPosition.Y);
            set => SetAxisPosition("PY", value);
        }

        /// <summary>
        /// Z in microns; setting it sets the card's Z position.
        /// </summary>
        public double PositionZ
        {
            get => RawToMicrons(_RawPosition.Z);
            set => SetAxisPosition("PZ", value);
        }

        /// <summary>
        /// The distance along the approach angle (X and Z moved together, as STEP moves) in microns. The card has no A motor:
        /// setting it sets where A is counted from.
        /// </summary>
        public double PositionA
        {
            get => Approach(Position) - _AZero;
            set
            {
                _AZero = Approach(Position) - value;
                NotifyPropertyChanged("PositionA");
            }
        }

        /// <summary>
        /// The Z of the condenser card that goes with this card, in microns (0 without one).
        /// </summary>
        public double PositionC
        {
            get
            {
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

        #endregion

        #region Speeds and settings

        /// <summary>
        /// Top speed of a move.
        /// </summary>
        public ushort TopSpeed { get => _Top; set => Set(ref _Top, value, "TOP"); }
        /// <summary>
        /// Speed a move starts at.
        /// </summary>
        public ushort First { get => _First; set => Set(ref _First, value, "FIRST"); }
        /// <summary>
        /// Acceleration of a move.
        /// </summary>
        public ushort Acceleration { get => _Acc; set => Set(ref _Acc, value, "ACC"); }
        /// <summary>
        /// Acceleration of the joystick.
        /// </summary>
        public ushort JAcc { get => _JAcc; set => Set(ref _JAcc, value, "JACC"); }
        /// <summary>
        /// Fast joystick speed.
        /// </summary>
        public ushort JSpeed { get => _JSpeed; set => Set(ref _JSpeed, value, "JSPEED"); }
        /// <summary>
        /// Slow joystick speed.
        /// </summary>
        public ushort JSSpeed { get => _JSSpeed; set => Set(ref _JSSpeed, value, "JSSPEED"); }
        /// <summary>
        /// The card's mode.
        /// </summary>
        public ushort Mode { get => _Mode; set => Set(ref _Mode, value, "MODE"); }
        /// <summary>
        /// The low limit.
        /// </summary>
        public ushort Lowl { get => _Lowl; set => Set(ref _Lowl, value, "LOWL"); }
        /// <summary>
        /// The high limit.
        /// </summary>
        public ushort Highl { get => _Highl; set => Set(ref _Highl, value, "HIGHL"); }
        /// <summary>
        /// The Z scale of the focus drives.
        /// </summary>
        public ushort ZScale { get => _ZScale; set => Set(ref _ZScale, value, "ZSCALE"); }
        /// <summary>
        /// The PPL (input device) mapping.
        /// </summary>
        public ushort PPL { get => _PPL; set => Set(ref _PPL, value, "PPLMAP"); }

        /// <summary>
        /// The motor currents when running and at rest.
        /// </summary>
        public Current_Type Current
        {
            get => _Current;
            set
            {
                _Current = value;
                Send("CURRENT " + value.Run.ToString(EN_US) + " " + value.Standby.ToString(EN_US));
                NotifyPropertyChanged("Current");
            }
        }

        /// <summary>
        /// True if the input device moves X the other way (JDX).
        /// </summary>
        public bool RX { get => _RX; set => SetFlag(ref _RX, value, "JDX"); }
        /// <summary>
        /// True if the input device moves Y the other way (JDY).
        /// </summary>
        public bool RY { get => _RY; set => SetFlag(ref _RY, value, "JDY"); }
        /// <summary>
        /// True if the input device moves Z the other way (JDZ).
        /// </summary>
        public bool RZ { get => _RZ; set => SetFlag(ref _RZ, value, "JDZ"); }
        /// <summary>
        /// True if the input device moves the condenser's Z the other way.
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
        /// The user units of X: steps of the motor to a raw unit; the sign is the direction.
        /// </summary>
        public double UUX { get => _UUX; set => Set(ref _UUX, value, "UUX"); }
        /// <summary>
        /// The user units of Y.
        /// </summary>
        public double UUY { get => _UUY; set => Set(ref _UUY, value, "UUY"); }
        /// <summary>
        /// The user units of Z.
        /// </summary>
        public double UUZ { get => _UUZ; set => Set(ref _UUZ, value, "UUZ"); }
        /// <summary>
        /// The user units of the condenser's Z (its <see cref="UUZ"/>).
        /// </summary>
        public double UUC
        {
            get
            {
                FindCondensor();
                return _CondensorCard == null ? 0 : _CondensorCard.UUZ;
            }
            set
            {
                FindCondensor();
                if (_CondensorCard != null)
                {
                    _CondensorCard.UUZ = value;
                }
            }
        }

        /// <summary>
        /// What the card does on a TTL input: GOTO, STEP, STOP, SAVE or another command.
        /// </summary>
        public string TTLA { get => _TTLA; set => Set(ref _TTLA, value, "TTLA"); }

        #endregion

        #region Home and steps

        /// <summary>
        /// True if home in goes to a fixed position, false if it goes back to where home out was left (less the <see cref="Offset"/>).
        /// </summary>
        public bool FixedHomeIn { get => _FixedHomeIn; set => SetFlag(ref _FixedHomeIn, value, "INSET"); }

        /// <summary>
        /// The offset of a dynamic home in, in microns.
        /// </summary>
        public Position Offset
        {
            get => RawToMicrons(_Offset);
            set
            {
                _Offset = MicronsToRaw(value);
                Send("OFFSET " + RawString(_Offset.X, _Offset.Y, _Offset.Z));
                NotifyPropertyChanged("Offset");
            }
        }

        /// <summary>
        /// The step of step in and step out, in microns.
        /// </summary>
        public double StepSize { get => RawToMicrons(_StepSize); set => Set(ref _StepSize, RawInt(value), "STEP"); }
        /// <summary>
        /// The X step of the jog window, in microns.
        /// </summary>
        public double StepSizeX { get => RawToMicrons(_StepSizeX); set => Set(ref _StepSizeX, RawInt(value), "SSX"); }
        /// <summary>
        /// The Y step of the jog window, in microns.
        /// </summary>
        public double StepSizeY { get => RawToMicrons(_StepSizeY); set => Set(ref _StepSizeY, RawInt(value), "SSY"); }
        /// <summary>
        /// The Z step of the jog window, in microns.
        /// </summary>
        public double StepSizeZ { get => RawToMicrons(_StepSizeZ); set => Set(ref _StepSizeZ, RawInt(value), "SSZ"); }

        #endregion

        #region Approach

        /// <summary>
        /// The approach angle in degrees. Setting it turns <see cref="AutoAngle"/> off.
        /// </summary>
        public double ApproachAngle { get => _Angle; set => SetApproachAngle(value); }
        /// <summary>
        /// The approach angle in radians.
        /// </summary>
        public double ApproachAngleRad { get => UnitConvert.degToRad(_Angle); set => SetApproachAngle(value * 180 / Math.PI); }
        /// <summary>
        /// True if the angle comes from the angle sensor.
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
                    SetApproachAngle(_Angle);
                }
            }
        }
        /// <summary>
        /// The calibration of the angle sensor (ANGLE S).
        /// </summary>
        public ushort AngleAdjust { get => _AngleAdjust; set => Set(ref _AngleAdjust, value, "ANGLE S"); }
        /// <summary>
        /// True if step in, step out and home in move along the approach angle.
        /// </summary>
        public bool ApproachEnable { get => _Approach; set => SetFlag(ref _Approach, value, "APROACH"); }

        #endregion

        #region Objective

        /// <summary>
        /// How far the objective lifts when objective 1 comes in, in microns.
        /// </summary>
        public double ObjLift1 { get => RawToMicrons(_ObjLift1); set => Set(ref _ObjLift1, RawInt(value), "OBJL 1"); }
        /// <summary>
        /// How far the objective lifts when objective 2 comes in, in microns.
        /// </summary>
        public double ObjLift2 { get => RawToMicrons(_ObjLift2); set => Set(ref _ObjLift2, RawInt(value), "OBJL 2"); }
        /// <summary>
        /// The focus difference between the two objectives, in microns.
        /// </summary>
        public double ObjFocusDisp { get => ObjLift1 - ObjLift2; }
        /// <summary>
        /// The speed of an objective change.
        /// </summary>
        public double ObjChangeSpeed { get => _ObjChangeSpeed; set => Set(ref _ObjChangeSpeed, (ushort)Math.Round(value), "OBJS"); }
        /// <summary>
        /// True if the condenser follows the objective.
        /// </summary>
        public bool ObjectiveFollow
        {
            get
            {
                FindCondensor();
                return _CondensorCard == null ? _ObjectiveFollow : _CondensorCard.ObjectiveFollow;
            }
            set
            {
                FindCondensor();
                if (_CondensorCard == null)
                {
                    SetFlag(ref _ObjectiveFollow, value, "OBJF");
                }
                else
                {
                    _CondensorCard.ObjectiveFollow = value;
                }
            }
        }
        /// <summary>
        /// The objective in use (1 or 2), as the condenser card tells it.
        /// </summary>
        public short Objective
        {
            get
            {
                FindCondensor();
                return _CondensorCard == null ? _Objective : _CondensorCard.Objective;
            }
        }
        /// <summary>
        /// The description of the objective in use.
        /// </summary>
        public string ObjectiveString { get => Objective == 2 ? Obj2Desc : Obj1Desc; }
        /// <summary>
        /// The first motion card keeps no objective descriptions: empty.
        /// </summary>
        public string Obj1Desc { get => ""; }
        /// <summary>
        /// The first motion card keeps no objective descriptions: empty.
        /// </summary>
        public string Obj2Desc { get => ""; }

        #endregion

        #region Status and limits

        /// <summary>
        /// True while the card (or its condenser) moves.
        /// </summary>
        public bool IsMoving
        {
            get
            {
                if (Type == 112)
                {
                    return _Moving;
                }
                FindCondensor();
                return _Moving || (_CondensorCard != null && _CondensorCard.IsMoving);
            }
        }

        /// <summary>
        /// The limit status as the card tells it (LIMITS).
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
        /// The limit the condenser's Z is at.
        /// </summary>
        public Limit_t Limit_C
        {
            get
            {
                FindCondensor();
                return _CondensorCard == null ? Limit_t.LIMIT_BOTH : _CondensorCard.Limit_Z;
            }
        }

        /// <summary>
        /// True if the X motor is present.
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
        /// True if the card moves along an approach angle (A, from X and Z).
        /// </summary>
        public bool APresent { get => CanApproach(); }
        /// <summary>
        /// True if a condenser card with a Z motor goes with this card.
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
        /// True if the objective lifts: a slice scope with a condenser card.
        /// </summary>
        public bool OPresent
        {
            get
            {
                FindCondensor();
                return (Type == 111 || Type == 118) && _CondensorCard != null && _CondensorCard.Type == 112 && _CondensorCard.XPresent;
            }
        }
        /// <summary>
        /// The first motion card has no A motor.
        /// </summary>
        public bool AExists { get => false; }

        /// <summary>
        /// The first motion card does not tell the joystick deflection: 0.
        /// </summary>
        public double XPercent { get => 0; }
        /// <summary>
        /// The first motion card does not tell the joystick deflection: 0.
        /// </summary>
        public double YPercent { get => 0; }
        /// <summary>
        /// The first motion card does not tell the joystick deflection: 0.
        /// </summary>
        public double ZPercent { get => 0; }
        /// <summary>
        /// The first motion card does not tell the joystick deflection: 0.
        /// </summary>
        public double APercent { get => 0; }
        /// <summary>
        /// The joystick deflection of the condenser's Z.
        /// </summary>
        public double CPercent
        {
            get
            {
                FindCondensor();
                return _CondensorCard == null ? 0 : _CondensorCard.ZPercent;
            }
        }

        /// <summary>
        /// The first motion card drives stepper motors only: false.
        /// </summary>
        public bool XResistive { get => false; }
        /// <summary>
        /// The first motion card drives stepper motors only: false.
        /// </summary>
        public bool YResistive { get => false; }
        /// <summary>
        /// The first motion card drives stepper motors only: false.
        /// </summary>
        public bool ZResistive { get => false; }
        /// <summary>
        /// The first motion card drives stepper motors only: false.
        /// </summary>
        public bool AResistive { get => false; }
        /// <summary>
        /// The first motion card drives stepper motors only: false.
        /// </summary>
        public bool CResistive { get => false; }

        /// <summary>
        /// The card that is this card's condenser, if any: a first motion card of type 112 (<see cref="FindCondensor"/>).
        /// </summary>
        public Card Condenser { get => _CondensorCard; }

        #endregion

        #region Follow

        /// <summary>
        /// The points that have previously been stored.
        /// </summary>
        public PointsView Points { get => _StoredPoints; set => _StoredPoints = value; }

        /// <summary>
        /// True if this card follows the followed card. Turning it on zeroes following first if <see cref="Core.AutoZeroFollow"/>.
        /// </summary>
        public bool LLFollowEnable
        {
            get => _LinLabFollow;
            set
            {
                _LinLabFollow = value;
                if (value && Core.AutoZeroFollow)
                {
                    ZeroFollow();
                }
                if (value)
                    FollowController.AddCard(this);
                else
                    FollowController.RemoveCard(this);
                NotifyPropertyChanged("LLFollowEnable");
            }
        }

        /// <summary>
        /// True if this card is the one the others follow.
        /// </summary>
        public bool IsFollowMaster
        {
            get => _IsMasterFollow;
            set
            {
                _IsMasterFollow = value;
                NotifyPropertyChanged("IsFollowMaster");
            }
        }

        /// <summary>
        /// Where the followed card was when this card stopped following.
        /// </summary>
        public PointView StopedFollowing { get => _StopFollowing; set => _StopFollowing = value; }

        /// <summary>
        /// True if this card follows X and Y only.
        /// </summary>
        public bool FollowIgnoreZ
        {
            get => _FollowIgnoreZ;
            set
            {
                _FollowIgnoreZ = value;
                NotifyPropertyChanged("FollowIgnoreZ");
            }
        }

        /// <summary>
        /// True if this card follows Z only.
        /// </summary>
        public bool FollowZOnly
        {
            get => _FollowZOnly;
            set
            {
                _FollowZOnly = value;
                NotifyPropertyChanged("FollowZOnly");
                if (_FollowZOnly)
                {
                    FollowIgnoreZ = false;
                }
            }
        }

        /// <summary>
        /// The axes this card follows: XY with <see cref="FollowIgnoreZ"/>, Z with <see cref="FollowZOnly"/>, else the mode of all
        /// the first motion cards (<see cref="Card.MotionCardFollowMode"/>).
        /// </summary>
        public FollowMode FollowMode
        {
            get
            {
                if (FollowIgnoreZ)
                {
                    return FollowMode.XY;
                }
                if (FollowZOnly)
                {
                    return FollowMode.Z;
                }
                return MotionCardFollowMode;
            }
            set
            {
                switch (value)
                {
                    case FollowMode.XYZ:
                        FollowIgnoreZ = false;
                        FollowZOnly = false;
                        break;
                    case FollowMode.XY:
                        FollowIgnoreZ = true;
                        FollowZOnly = false;
                        break;
                    case FollowMode.Z:
                        FollowIgnoreZ = false;
                        FollowZOnly = true;
                        break;
                }
            }
        }

        /// <summary>
        /// True if this card is the master of a Z follow (<see cref="FollowZ"/> is raised on each poll).
        /// </summary>
        public bool ZMaster
        {
            get => _ZMaster;
            set
            {
                _ZMaster = value;
                NotifyPropertyChanged("ZMaster");
            }
        }

        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Raised after each poll of the card.
        /// </summary>
        public event EventHandler<EventArgs> NewValues;
        /// <summary>
        /// Raised when the card type changes.
        /// </summary>
        public event EventHandler<TypeChangedEventArgs> TypeChanged;
        /// <summary>
        /// Raised when the type of the condenser card changes.
        /// </summary>
        public event EventHandler<TypeChangedEventArgs> CondenserTypeChanged;
        /// <summary>
        /// The first motion card has no sauron turret: never raised.
        /// </summary>
        public event EventHandler<TypeChangedEventArgs> SauronTurretTypeChanged;
        /// <summary>
        /// Raised when a card stops following this one.
        /// </summary>
        public event EventHandler<StoppedFollowingEventArgs> FollowStopped;
        /// <summary>
        /// Raised on each poll of a Z follow master; the cards that follow it handle it with <see cref="FollowZHandler"/>.
        /// </summary>
        public event EventHandler<EventArgs> FollowZ;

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
        /// Moves to X, Y, Z in raw units. The card refuses it while it moves.
        /// </summary>
        public void MoveAbsoluteRaw(double x, double y, double z)
        {
            Move("ABS " + RawString(x, y, z));
        }

        /// <summary>
        /// Moves along the approach angle to a position of A in microns.
        /// </summary>
        public void MoveAbsoluteApproach(double a)
        {
            MoveRelativeApproach(a - PositionA);
        }

        /// <summary>
        /// Moves by X, Y, Z in microns.
        /// </summary>
        public void MoveRelative(double x, double y, double z)
        {
            MoveRelativeRaw(MicronsToRaw(x), MicronsToRaw(y), MicronsToRaw(z));
        }

        /// <summary>
        /// Moves by X, Y, Z in raw units. The card refuses it while it moves.
        /// </summary>
        public void MoveRelativeRaw(double x, double y, double z)
        {
            Move("REL " + RawString(x, y, z));
        }

        /// <summary>
        /// Moves along the approach angle by a distance in microns: X by its cosine, Z by its sine.
        /// </summary>
        public void MoveRelativeApproach(double a)
        {
            double angle = UnitConvert.degToRad(_Angle);
            MoveRelative(a * Math.Cos(angle), 0, a * Math.Sin(angle));
        }

        /// <summary>
        /// Moves X, Y, Z at a velocity (VJ, the virtual joystick); 0, 0, 0 stops.
        /// </summary>
        public void MoveVelocity(long x, long y, long z)
        {
            _Moving = x != 0 || y != 0 || z != 0;
            Send("VJ " + RawString(x, y, z));
        }

        /// <summary>
        /// Sets how far the next creep goes, in microns.
        /// </summary>
        public void CreepDistance(double distance)
        {
            Send("CDIST " + Math.Abs(MicronsToRaw(distance) * _UUZ).ToString(EN_US));
        }

        /// <summary>
        /// Creeps Z at a velocity (as <see cref="MoveVelocity"/>) until the <see cref="CreepDistance"/> is gone.
        /// </summary>
        public void CreepSpeed(double speed)
        {
            _Moving = true;
            Send("VJ 0 0 " + speed.ToString(EN_US) + " C");
        }

        /// <summary>
        /// Stops any move.
        /// </summary>
        public void Stop()
        {
            Send("STOP");
        }

        /// <summary>
        /// Makes the position the card is at zero.
        /// </summary>
        public void ZeroAllAxis()
        {
            Send("ZERO");
            UpdatePosition();
        }

        /// <summary>
        /// Makes the Z of the condenser zero.
        /// </summary>
        public void ZeroCondensor()
        {
            PositionC = 0;
        }

        /// <summary>
        /// Makes the position the card is at its home out position.
        /// </summary>
        public void SetHomeOutPosition()
        {
            Send("SET");
        }

        /// <summary>
        /// Goes to the home out position.
        /// </summary>
        public void HomeOut()
        {
            Move("OUT");
        }

        /// <summary>
        /// Goes to the home in position.
        /// </summary>
        public void HomeIn()
        {
            Move("IN");
        }

        /// <summary>
        /// Steps in by <see cref="StepSize"/>.
        /// </summary>
        public void StepIn()
        {
            Move("STEP");
        }

        /// <summary>
        /// Steps back by <see cref="StepSize"/>.
        /// </summary>
        public void StepOut()
        {
            Move("STEP BACK");
        }

        #endregion

        #region Points

        /// <summary>
        /// Stores the position the card is at in the card (M+).
        /// </summary>
        public void SavePoint()
        {
            Send("SAVE");
        }

        /// <summary>
        /// Goes to the next point stored in the card (MR).
        /// </summary>
        public void GotoPoint()
        {
            Move("GOTO");
        }

        /// <summary>
        /// Forgets the points stored in the card (MC).
        /// </summary>
        public void ClearPoints()
        {
            Send("CLEAR");
        }

        #endregion

        #region Calibration

        /// <summary>
        /// Calibrates Z from a move between two raw positions that was measured to be <paramref name="distance"/> microns:
        /// scales <see cref="UUZ"/>.
        /// </summary>
        public void CalibrateZ(double start, double end, double distance)
        {
            UUZ = _UUZ * Math.Abs(start - end) / MicronsToRaw(distance);
        }

        /// <summary>
        /// Calibrates the angle sensor with the rotary axis at 90°.
        /// </summary>
        public void CalibrateAngle()
        {
            Send("ANGLE C");
            UpdateAngleAdjust();
        }

        /// <summary>
        /// Sets the approach angle from the angle sensor.
        /// </summary>
        public void SetAutoAngle()
        {
            Send("ANGLE A");
            _UsingAutoAngle = true;
            NotifyPropertyChanged("AutoAngle");
            UpdateApproachAngle();
        }

        /// <summary>
        /// Sets the objective lift and the focus difference of the second objective, in microns.
        /// </summary>
        public void SetObjectiveCalibration(double lift, double focusDisp)
        {
            ObjLift1 = lift;
            ObjLift2 = lift - focusDisp;
            NotifyPropertyChanged("ObjFocusDisp");
        }

        #endregion

        #region Follow

        /// <summary>
        /// The position the following cards follow, in raw units.
        /// </summary>
        public Position GetRawFollowPosition()
        {
            return RawPosition;
        }

        /// <summary>
        /// The position the following cards follow, in microns.
        /// </summary>
        public Position GetPositionToFollow()
        {
            return Position;
        }

        /// <summary>
        /// The first motion card has no follow calibration points: its follow matrix is the one FOLLOW reads (<see cref="FollowCalculate"/>).
        /// </summary>
        public void SetFollowOffset()
        {
        }

        /// <summary>
        /// The first motion card has no follow calibration points (see <see cref="SetFollowOffset"/>).
        /// </summary>
        public void SetFollowPoint1(Position pos)
        {
        }

        /// <summary>
        /// The first motion card has no follow calibration points (see <see cref="SetFollowOffset"/>).
        /// </summary>
        public void SetFollowPoint2(Position pos)
        {
        }

        /// <summary>
        /// The first motion card has no follow calibration points (see <see cref="SetFollowOffset"/>).
        /// </summary>
        public void SetFollowPoint3(Position pos)
        {
        }

        /// <summary>
        /// Reads the follow matrix the card holds.
        /// </summary>
        public void FollowCalculate()
        {
            UpdateFollow();
        }

        /// <summary>
        /// Makes where this card and the followed card are now the start of following.
        /// </summary>
        public void ZeroFollow()
        {
            IMotionCard master = FollowController.FollowMaster ?? Core.GetFollowCard();
            if (master == null || master == this)
            {
                return;
            }
            _FollowMasterZero = master.GetPositionToFollow();
            _FollowZero = Position;
        }

        /// <summary>
        /// Follows the followed card to <paramref name="follow"/>: its move since following was zeroed, X and Y turned by the
        /// follow matrix, is made from where this card was then, on the axes of the <see cref="FollowMode"/>. A new place is
        /// sent once this card has stopped moving.
        /// </summary>
        public void FollowManipulator(Position follow)
        {
            double x = follow.X - _FollowMasterZero.X;
            double y = follow.Y - _FollowMasterZero.Y;
            Position target = Position;
            if (FollowMode != FollowMode.Z)
            {
                target.X = _FollowZero.X + _Follow[0] * x + _Follow[1] * y;
                target.Y = _FollowZero.Y + _Follow[2] * x + _Follow[3] * y;
            }
            if (FollowMode != FollowMode.XY)
            {
                target.Z = _FollowZero.Z + follow.Z - _FollowMasterZero.Z;
            }
            if (!_Moving && !IsAt(target))
            {
                MoveAbsolute(target.X, target.Y, target.Z);
            }
        }

        /// <summary>
        /// Raises <see cref="FollowStopped"/>.
        /// </summary>
        public void OnFollowingStopped(StoppedFollowingEventArgs e)
        {
            FollowStopped?.Invoke(this, e);
        }

        /// <summary>
        /// Starts following the Z of a master that is at <paramref name="masterZ"/> microns now (see <see cref="FollowZHandler"/>).
        /// </summary>
        public void StartFollow(double masterZ)
        {
            _ZFollowMasterStart = masterZ;
            _ZFollowStart = PositionZ;
            _ZFollowing = true;
        }

        /// <summary>
        /// Stops following the Z of <paramref name="master"/>, which is no longer a master.
        /// </summary>
        public void StopFollow(MotionCard master)
        {
            master.FollowZ -= FollowZHandler;
            master.ZMaster = false;
            _ZFollowing = false;
        }

        /// <summary>
        /// Handles <see cref="FollowZ"/> of the master (the sender): moves Z as far from where it started as the master's Z has
        /// moved, once this card has stopped moving.
        /// </summary>
        public void FollowZHandler(object sender, EventArgs e)
        {
            MotionCard master = sender as MotionCard;
            if (!_ZFollowing || master == null)
            {
                return;
            }
            Position target = Position;
            target.Z = _ZFollowStart + master.PositionZ - _ZFollowMasterStart;
            if (!_Moving && !IsAt(target))
            {
                MoveAbsolute(target.X, target.Y, target.Z);
            }
        }

        #endregion

        #region Condenser

        /// <summary>
        /// Finds the condenser card of a slice scope (type 111 or 118): the first motion card of type 112.
        /// </summary>
        public void FindCondensor()
        {
            MotionCard _CondensorCard_old = _CondensorCard;
            if (Core.Cards == null)
                return;
            if (Type == 112) //if it's the condensor card then skip
                return;

            if (_CondensorCard != null)
            {
                if (_CondensorCard == this)
                {
                    _CondensorCard = null;
                    return;
                }

                if (_CondensorCard.Type == 112) //still the condensor card
                    return;

                _CondensorCard.TypeChanged -= this.Handler_CondenserTypeChanged;
                _CondensorCard.PropertyChanged -= this.CondensorCard_PropertyChanged;
                _CondensorCard = null;
            }

            if (Type == 111 || Type == 118)
            {
                foreach (Card c in Core.Cards)
                {
                    if (c is MotionCard && c.Type == 112)
                    {
                        _CondensorCard = c as MotionCard;
                        _CondensorCard.TypeChanged += this.Handler_CondenserTypeChanged;
                        _CondensorCard.PropertyChanged += this.CondensorCard_PropertyChanged;
                        break;
                    }
                }
            }

            if (_CondensorCard_old != _CondensorCard)
            {
                NotifyPropertyChanged("CPresent");
                NotifyPropertyChanged("OPresent");
            }
        }

        /// <summary>
        /// The first motion card has no sauron turret.
        /// </summary>
        public void FindSauronTurret()
        {
        }

        /// <summary>
        /// Raises <see cref="TypeChanged"/> from the type before the last change to the type now.
        /// </summary>
        public void OnTypeChanged()
        {
            TypeChanged?.Invoke(this, new TypeChangedEventArgs((SubType_t)_OldType, (SubType_t)m_Type));
        }

        private void CondensorCard_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PositionZ":
                    NotifyPropertyChanged("PositionC");
                    break;
                case "ZPresent":
                    NotifyPropertyChanged("CPresent");
                    break;
                case "XPresent":
                    NotifyPropertyChanged("OPresent");
                    break;
                case "IsMoving":
                case "Objective":
                case "ObjectiveFollow":
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }

        private void Handler_CondenserTypeChanged(object sender, TypeChangedEventArgs e)
        {
            CondenserTypeChanged?.Invoke(sender, e);
        }

        #endregion

        #region Card

        /// <summary>
        /// Downloads all the values from the card.
        /// </summary>
        public override void Talk2Card()
        {
            UpdatePosition();
            UpdateType();
            UpdateSubType();
            UpdateVersion();
            UpdateDescription();
            UpdateIsMoving();
            UpdateLimits();

            UpdateTopSpeed();
            UpdateFirst();
            UpdateAcceleration();
            UpdateJAcc();
            UpdateJSpeed();
            UpdateJSSpeed();
            UpdateMode();
            UpdateLowl();
            UpdateHighl();
            UpdateZScale();
            UpdateCurrent();
            UpdatePPL();
            UpdateRX();
            UpdateRY();
            UpdateRZ();
            UpdateUUX();
            UpdateUUY();
            UpdateUUZ();
            UpdateTTLA();

            UpdateStepSize();
            UpdateStepSizeX();
            UpdateStepSizeY();
            UpdateStepSizeZ();
            UpdateFixedHomeIn();
            UpdateOffset();

            UpdateApproachAngle();
            if (Version > 2.35)
            {
                UpdateAngleAdjust();
            }
            if (Version >= 2.58)
            {
                UpdateAutoAngle();
            }
            UpdateApproachEnable();

            UpdateObjLift1();
            UpdateObjLift2();
            UpdateObjChangeSpeed();
            UpdateObjectiveFollow();
            UpdateObjective();

            UpdateFollow();
        }

        /// <summary>
        /// True if the card's polling is stopped.
        /// </summary>
        public override bool Paused()
        {
            return !_Timer.Enabled;
        }

        /// <summary>
        /// Stops (true) or restarts (false) the card's polling.
        /// </summary>
        public override void PauseTick(bool pause)
        {
            if (pause)
            {
                _Timer.Stop();
            }
            else
            {
                _Timer.Start();
            }
        }

        /// <summary>
        /// Stops the polling, then closes the card.
        /// </summary>
        public override void Dispose()
        {
            lock (timerLock)
            {
                _Timer.Stop();
                _Timer.Dispose();
            }
            base.Dispose();
        }

        #endregion

        #region Polling

        private void Timer_Tick(object sender, ElapsedEventArgs e)
        {
            lock (timerLock)
            {
                PositionInfo();
                if (state == 0)
                {
                    UpdateLimits();
                    if (Type == 112)
                    {
                        UpdateObjective();
                    }
                }
                state = (state + 1) % POLL_STATES;

                if (_ZMaster)
                {
                    FollowZ?.Invoke(this, EventArgs.Empty);
                }
                NewValues?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the position and whether the card moves, as a volatile poll.
        /// </summary>
        private void PositionInfo()
        {
            try
            {
                ReadPosition(TypeConvert.FromStringTo<Position>(m_Connection.SendLineGetLineVolitile("P")));
                bool moving = TypeConvert.FromStringTo<bool>(m_Connection.SendLineGetLineVolitile("S"));
                if (moving != _Moving)
                {
                    _Moving = moving;
                    NotifyPropertyChanged("IsMoving");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement("PositionInfo");
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        private void UpdatePosition()
        {
            try
            {
                ReadPosition(TypeConvert.FromStringTo<Position>(m_Connection.SendLineGetLine("P")));
            }
            catch (TimeoutException)
            {
                TimeOutIncrement("UpdatePosition");
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        private void ReadPosition(Position raw)
        {
            if (raw != _RawPosition)
            {
                _RawPosition = raw;
                NotifyPropertyChanged("RawPosition");
                NotifyPropertyChanged("Position");
                NotifyPropertyChanged("PositionX");
                NotifyPropertyChanged("PositionY");
                NotifyPropertyChanged("PositionZ");
                NotifyPropertyChanged("PositionA");
            }
        }

        private void UpdateIsMoving()
        {
            Update(ref _Moving, "S");
        }

        private void UpdateLimits()
        {
            ushort limits = _Limits;
            Update(ref _Limits, "LIMITS");
            if (limits != _Limits)
            {
                NotifyPropertyChanged("XPresent");
                NotifyPropertyChanged("YPresent");
                NotifyPropertyChanged("ZPresent");
            }
        }

        #endregion

        #region Property Update Methods

        private void UpdateType()
        {
            try
            {
                ushort type = UnitConvert.Card2SystemType(TypeConvert.FromStringTo<double>(m_Connection.SendLineGetLine("TYPE")));
                if (type != m_Type)
                {
                    _OldType = m_Type;
                    m_Type = type;
                    NotifyPropertyChanged("Type");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement("UpdateType");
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

        private void SetType(ushort type)
        {
            Send("TYPE " + (type / 100.0).ToString(EN_US));
            if (type != m_Type)
            {
                _OldType = m_Type;
                m_Type = type;
                NotifyPropertyChanged("Type");
                OnTypeChanged();
            }
        }

        private void UpdateSubType()
        {
            Update(ref m_SubType, "SUBTYPE");
        }

        private void UpdateVersion()
        {
            Update(ref m_Version, "VER");
        }

        private void UpdateDescription()
        {
            Update(ref m_Description, "DESC");
        }

        private void UpdateTopSpeed()
        {
            Update(ref _Top, "TOP");
        }

        private void UpdateFirst()
        {
            Update(ref _First, "FIRST");
        }

        private void UpdateAcceleration()
        {
            Update(ref _Acc, "ACC");
        }

        private void UpdateJAcc()
        {
            Update(ref _JAcc, "JACC");
        }

        private void UpdateJSpeed()
        {
            Update(ref _JSpeed, "JSPEED");
        }

        private void UpdateJSSpeed()
        {
            Update(ref _JSSpeed, "JSSPEED");
        }

        private void UpdateMode()
        {
            Update(ref _Mode, "MODE");
        }

        private void UpdateLowl()
        {
            Update(ref _Lowl, "LOWL");
        }

        private void UpdateHighl()
        {
            Update(ref _Highl, "HIGHL");
        }

        private void UpdateZScale()
        {
            Update(ref _ZScale, "ZSCALE");
        }

        private void UpdatePPL()
        {
            Update(ref _PPL, "PPLMAP");
        }

        private void UpdateRX()
        {
            Update(ref _RX, "JDX ?");
        }

        private void UpdateRY()
        {
            Update(ref _RY, "JDY ?");
        }

        private void UpdateRZ()
        {
            Update(ref _RZ, "JDZ ?");
        }

        private void UpdateUUX()
        {
            Update(ref _UUX, "UUX");
        }

        private void UpdateUUY()
        {
            Update(ref _UUY, "UUY");
        }

        private void UpdateUUZ()
        {
            Update(ref _UUZ, "UUZ");
        }

        private void UpdateTTLA()
        {
            Update(ref _TTLA, "TTLA");
        }

        private void UpdateStepSize()
        {
            Update(ref _StepSize, "STEP ?");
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

        private void UpdateFixedHomeIn()
        {
            Update(ref _FixedHomeIn, "INSET");
        }

        private void UpdateOffset()
        {
            Update(ref _Offset, "OFFSET");
        }

        private void UpdateApproachAngle()
        {
            Update(ref _Angle, "ANGLE");
        }

        private void UpdateAngleAdjust()
        {
            Update(ref _AngleAdjust, "ANGLE S");
        }

        private void UpdateAutoAngle()
        {
            Update(ref _UsingAutoAngle, "ANGLE E");
        }

        private void UpdateApproachEnable()
        {
            Update(ref _Approach, "APROACH");
        }

        private void UpdateObjLift1()
        {
            Update(ref _ObjLift1, "OBJL 1");
        }

        private void UpdateObjLift2()
        {
            Update(ref _ObjLift2, "OBJL 2");
        }

        private void UpdateObjChangeSpeed()
        {
            Update(ref _ObjChangeSpeed, "OBJS");
        }

        private void UpdateObjectiveFollow()
        {
            Update(ref _ObjectiveFollow, "OBJF");
        }

        private void UpdateObjective()
        {
            Update(ref _Objective, "OBJ");
        }

        private void UpdateCurrent()
        {
            try
            {
                string[] str = m_Connection.SendLineGetLine("CURRENT").Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                if (str.Count() >= 2)
                {
                    _Current = new Current_Type(TypeConvert.FromStringTo<byte>(str[0]), TypeConvert.FromStringTo<byte>(str[1]));
                    NotifyPropertyChanged("Current");
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement("UpdateCurrent");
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

        /// <summary>
        /// Reads the follow matrix (FOLLOW: A B C D); a card that refuses it keeps the one it had.
        /// </summary>
        private void UpdateFollow()
        {
            try
            {
                string[] str = m_Connection.SendLineGetLine("FOLLOW").Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                if (str.Count() >= 4)
                {
                    _Follow = str.Take(4).Select(s => TypeConvert.FromStringTo<double>(s)).ToArray();
                }
                else
                {
                    FormatErrorIncrement();
                }
            }
            catch (TimeoutException)
            {
                TimeOutIncrement("UpdateFollow");
            }
            catch (FormatException)
            {
                FormatErrorIncrement();
            }
        }

        private void SetApproachAngle(double angle)
        {
            _Angle = angle;
            _UsingAutoAngle = false;
            Send("ANGLE " + RawString(angle));
            NotifyPropertyChanged("ApproachAngle");
            NotifyPropertyChanged("AutoAngle");
            NotifyPropertyChanged("PositionA");
        }

        private void SetAxisPosition(string command, double microns)
        {
            Send(command + " " + RawString(MicronsToRaw(microns)));
            UpdatePosition();
        }

        private void SetRawPosition(Position raw)
        {
            Send("PX " + RawString(raw.X));
            Send("PY " + RawString(raw.Y));
            Send("PZ " + RawString(raw.Z));
            UpdatePosition();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Stores <paramref name="value"/>, sends "<paramref name="command"/> value" and notifies the property that set it.
        /// </summary>
        private void Set<T>(ref T field, T value, string command, [CallerMemberName] string property = "") where T : IConvertible
        {
            field = value;
            Send(command + " " + value.ToString(EN_US), property);
            NotifyPropertyChanged(property);
        }

        /// <summary>
        /// Stores <paramref name="value"/>, sends "<paramref name="command"/> 1" or "0" and notifies the property that set it.
        /// </summary>
        private void SetFlag(ref bool field, bool value, string command, [CallerMemberName] string property = "")
        {
            field = value;
            Send(command + (value ? " 1" : " 0"), property);
            NotifyPropertyChanged(property);
        }

        /// <summary>
        /// Sends a command whose answer is not needed.
        /// </summary>
        private void Send(string line, [CallerMemberName] string caller = "")
        {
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
        /// Sends a move; the card counts as moving until a poll tells otherwise.
        /// </summary>
        private void Move(string line, [CallerMemberName] string caller = "")
        {
            _Moving = true;
            Send(line, caller);
        }

        private bool CanApproach()
        {
            return m_Type == 105 || m_Type == 108 || m_Type == 114 || m_Type == 116 || m_Type == 117 || m_Type == 119;
        }

        private Limit_t GetLimit(int axis)
        {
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
        /// The distance of a position along the approach angle, in microns.
        /// </summary>
        private double Approach(Position position)
        {
            double angle = UnitConvert.degToRad(_Angle);
            return position.X * Math.Cos(angle) + position.Z * Math.Sin(angle);
        }

        /// <summary>
        /// True if the card is at <paramref name="target"/> (microns) to the raw unit.
        /// </summary>
        private bool IsAt(Position target)
        {
            Position raw = MicronsToRaw(target);
            return Math.Round(raw.X) == _RawPosition.X && Math.Round(raw.Y) == _RawPosition.Y && Math.Round(raw.Z) == _RawPosition.Z;
        }

        private static string RawString(params double[] values)
        {
            return string.Join(" ", values.Select(v => Math.Round(v).ToString(EN_US)));
        }

        private int RawInt(double microns)
        {
            return (int)Math.Round(MicronsToRaw(microns));
        }

        private double RawToMicrons(double value)
        {
            return value / 10.0;
        }

        private double MicronsToRaw(double value)
        {
            return value * 10.0;
        }

        private Position RawToMicrons(Position value)
        {
            return new Position { X = RawToMicrons(value.X), Y = RawToMicrons(value.Y), Z = RawToMicrons(value.Z) };
        }

        private Position MicronsToRaw(Position value)
        {
            return new Position { X = MicronsToRaw(value.X), Y = MicronsToRaw(value.Y), Z = MicronsToRaw(value.Z) };
        }

        #endregion

        #endregion
    }
}
