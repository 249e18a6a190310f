/*
 * Runs four stepper axes (X, Y, Z and an angled A axis) as one drive, with point-to-point moves,
 * joystick-style velocity moves, stored points and home positions. A move command only sets
 * per-axis Scale factors or TargetVelocity values and switches State away from Idle. Nothing moves
 * until Tick is called, which either advances the shared xyz profile (plus the separate Z profile
 * when SeperateZ is set) or runs each axis's velocity loop, and then returns State to Idle with
 * Finish on every axis. With XYZ false, A takes the place of Z and positions are found by
 * projecting A through the current angle. The constructor only builds the axes and profiles;
 * ResetValues supplies every default, including the A offset that zeroes the A reading.
 */
using System;

namespace Obvavia.LLII_Core.Demo_2.Cards.Motion_2
{
    public class M2StepperDrive
    {
        /// <summary>
        /// The underlying byte values 0, 1 and 2 match the codes that IsMovingToSend reports.
        /// </summary>
        public enum MoveState : byte
        {
            Idle,
            P2P,
            Velocity
        };
        /// <summary>
        /// Gates the commands: MoveByXYZNow and MoveByA do nothing unless Idle, MoveXYZA_Velocity
        /// only updates targets in Velocity, and Tick dispatches on it.
        /// </summary>
        private MoveState _State;
        public MoveState State { get { return _State; } set { _State = value; } }

        //** Movement devices **//
        public M2StepperDrive()
        {
            _State = MoveState.Idle;
            _X = new M2Axis(Axis.X);
            _Y = new M2Axis(Axis.Y);
            _Z = new M2Axis(Axis.Z);
            _A = new M2Axis(Axis.A);
            // _xyzProfile carries the combined path length of every point-to-point move; _zProfile
            // is only ticked when SeperateZ is set, giving Z its own speed profile.
            _xyzProfile = new M2Profile();
            _zProfile = new M2Profile();
        }

        private M2Axis _X;
        private M2Axis _Y;
        private M2Axis _Z;
        private M2Axis _A;
        private M2Profile _xyzProfile;
        private M2Profile _zProfile;
        private bool _ApproachEnabled, _AutoAngle, _NegAngles;
        private double _OverrideAngle, _SensorAngle;
        private bool _XYZ, _SeperateZ, _XLR;
        public bool Approach { get { return _ApproachEnabled; } set { _ApproachEnabled = value; } }
        public bool AutoAngle { get { return _AutoAngle; } set { _AutoAngle = value; } }
        public bool NegAngles { get { return _NegAngles; } set { _NegAngles = value; } }
        /// <summary>
        /// Picks the measured sensor angle when AutoAngle is true, otherwise the manual override;
        /// every projection between A and X/Z uses this value.
        /// </summary>
        public double AngleDegrees
        {
            get { if (_AutoAngle) return SensorAngleDegrees; else return OverrideAngleDegrees; }
        }
        public double AngleRadians
        {
            get { if (_AutoAngle) return SensorAngleRadians; else return OverrideAngleRadians; }
        }
        public double OverrideAngleDegrees { get { return _OverrideAngle; } set { _OverrideAngle = value; } }
        /// <summary>
        /// Both angles are stored in degrees, so setting Math.PI / 2 radians stores 90 and reading
        /// converts back.
        /// </summary>
        public double OverrideAngleRadians { get { return _OverrideAngle * (Math.PI / 180); } set { _OverrideAngle = value * (180 / Math.PI); } }
        public double SensorAngleDegrees { get { return _SensorAngle; } set { _SensorAngle = value; } }
        public double SensorAngleRadians { get { return _SensorAngle * (Math.PI / 180); } set { _SensorAngle = value * (180 / Math.PI); } }
        public bool XYZ { get { return _XYZ; } set { _XYZ = value; } }
        public bool SeperateZ { get { return _SeperateZ; } set { _SeperateZ = value; } }
        public bool XLR { get { return _XLR; } set { _XLR = value; } }

        /// <summary>
        /// Capacity of the stored-point list; Save stops adding once 100 points are held.
        /// </summary>
        private const byte STOREDSIZE = 100;
        private int _StoredSize, _StoredGoto;
        public int StoredSize { get { return _StoredSize; } set { _StoredSize = value; } }
        public int StoredGoto { get { return _StoredGoto; } set { _StoredGoto = value; } }
        /// <summary>
        /// Position is used as a value type (locals are filled field by field without new), so
        /// unused slots hold zeroed positions.
        /// </summary>
        private Position[] _Stored = new Position[STOREDSIZE];
        public Position[] Stored { get { return _Stored; } }

        public bool IsMoving
        {
            get { return _State != MoveState.Idle ? true : false; }
        }

        /// <summary>
        /// Encodes State for sending: Idle 0, P2P 1, Velocity 2, with 0 as the fallback.
        /// </summary>
        public byte IsMovingToSend
        {
            get { if (_State == MoveState.Idle) return (byte)0; else if (_State == MoveState.P2P) return (byte)1; else if (_State == MoveState.Velocity) return (byte)2; else return (byte)0; }
        }

        //** In/Out / Offset **//
        private Position _HomeIn, _HomeOut, _Offset;
        /// <summary>
        /// When set, HomeOut records the current position as the new in-position and HomeIn
        /// subtracts Offset from it.
        /// </summary>
        private bool _DynHome;
        public Position HomeInPosition { get { return _HomeIn; } set { _HomeIn = value; } }
        public Position HomeOutPosition { get { return _HomeOut; } set { _HomeOut = value; } }
        public Position Offset { get { return _Offset; } set { _Offset = value; } }
        public bool DynHome { get { return _DynHome; } set { _DynHome = value; } }

        //** Objective **//
        private byte _Obj;
        private double _ObjectiveChangeSpeed;
        private int _ObjUpPos, _ObjLift, _ObjDisp;
        public byte Obj { get { return _Obj; } set { _Obj = value; } }
        public double ObjectiveChangeSpeed { get { return _ObjectiveChangeSpeed; } set { _ObjectiveChangeSpeed = value; } }
        public int ObjLiftDistance { get { return _ObjLift; } set { _ObjLift = value; } }
        public int ObjDispDistance { get { return _ObjDisp; } set { _ObjDisp = value; } }
        public int ObjUpPos { get { return _ObjUpPos; } set { _ObjUpPos = value; } }

        //** Joystick parameters **//
        private byte _PPLMap;
        /// <summary>
        /// A false flag negates that joystick axis at the start of JoyMove.
        /// </summary>
        private bool _JDX, _JDY, _JDZ;
        public byte PPLMap { get { return _PPLMap; } set { _PPLMap = value; } }
        public bool JDX { get { return _JDX; } set { _JDX = value; } }
        public bool JDY { get { return _JDY; } set { _JDY = value; } }
        public bool JDZ { get { return _JDZ; } set { _JDZ = value; } }

        /// <summary>
        /// The getter reads only the xyz profile, while the setter writes both profiles, so the two
        /// stay matched when set through here.
        /// </summary>
        public bool Trapezoid { get { return _xyzProfile.Trapezoid; } set { _xyzProfile.Trapezoid = value; _zProfile.Trapezoid = value; } }

        private double _Top, _TopZ;
        /// <summary>
        /// Top, Acc, First and Jerk (and their Z forms) push straight into the matching profile.
        /// The joystick J-values are only stored and are applied by SetVelocityParameters(false).
        /// </summary>
        public double Top { get { return _Top; } set { _Top = value; _xyzProfile.Top = _Top; } }
        public double TopZ { get { return _TopZ; } set { _TopZ = value; _zProfile.Top = _TopZ; } }

        private double _JTop, _JTopZ;
        public double JTop { get { return _JTop; } set { _JTop = value; } }
        public double JTopZ { get { return _JTopZ; } set { _JTopZ = value; } }

        private double _Acc, _AccZ;
        public double Acc { get { return _Acc; } set { _Acc = value; _xyzProfile.Acc = _Acc; } }
        public double AccZ { get { return _AccZ; } set { _AccZ = value; _zProfile.Acc = _AccZ; } }

        private double _JAcc, _JAccZ;
        public double JAcc { get { return _JAcc; } set { _JAcc = value; } }
        public double JAccZ { get { return _JAccZ; } set { _JAccZ = value; } }

        private double _First, _FirstZ;
        public double First { get { return _First; } set { _First = value; _xyzProfile.First = _First; } }
        public double FirstZ { get { return _FirstZ; } set { _FirstZ = value; _zProfile.First = _FirstZ; } }

        private byte _Jerk, _JerkZ;
        public byte Jerk { get { return _Jerk; } set { _Jerk = value; _xyzProfile.Jerk = _Jerk; } }
        public byte JerkZ { get { return _JerkZ; } set { _JerkZ = value; _zProfile.Jerk = _JerkZ; } }

        private double _JSpeed;
        private double _JSSpeed;
        public double JSpeed { get { return _JSpeed; } set { _JSpeed = value; } }
        public double JSSpeed { get { return _JSSpeed; } set { _JSSpeed = value; } }

        /// <summary>
        /// Lowl and Highl are written to all four axes but read back from X alone.
        /// </summary>
        public ushort Lowl { get { return _X.Lowl; } set { _X.Lowl = value; _Y.Lowl = value; _Z.Lowl = value; _A.Lowl = value; } }
        public ushort Highl { get { return _X.Highl; } set { _X.Highl = value; _Y.Highl = value; _Z.Highl = value; _A.Highl = value; } }

        //** Model type variables **//
        private SubType_t _Type;
        private SubType_t _SubType;
        /// <summary>
        /// Setting Type goes through SetType, which also changes X travel and, for CONDENSER, the X
        /// position.
        /// </summary>
        public SubType_t Type { get { return _Type; } set { SetType(value); } }
        public SubType_t SubType { get { return _SubType; } set { _SubType = value; } }
        private bool _ReverseStep;
        private int _StepSize;

        public bool ReverseStep { get { return _ReverseStep; } set { _ReverseStep = value; } }
        public int StepSize { get { return _StepSize; } set { _StepSize = value; } }

        /// <summary>
        /// Puts every parameter back to its default and idles the drive. It uses the property
        /// setters where they forward values to profiles or axes, so the profiles receive Top, Acc,
        /// First and Jerk too.
        /// </summary>
        public void ResetValues()
        {
            _State = MoveState.Idle;

            _X.ResetValues();
            _Y.ResetValues();
            _Z.ResetValues();
            _A.ResetValues();

            _xyzProfile.ResetValues();
            _zProfile.ResetValues();

            _ApproachEnabled = false;
            _AutoAngle = true;
            OverrideAngleDegrees = 0;
            SensorAngleDegrees = 0;
            _XYZ = true;
            _SeperateZ = false;
            _XLR = false;

            _StoredSize = 0;
            _StoredGoto = 0;

            _HomeIn = new Position();
            _HomeOut = new Position();
            Offset = new Position();
            DynHome = false;

            _Obj = 1;
            _ObjectiveChangeSpeed = 75000;
            // Runs after _Z.ResetValues, so the objective up-position is whatever Z position the
            // axis reset leaves.
            ObjUpPos = _Z.PosNow;
            _ObjLift = 1000000;
            _ObjDisp = 0;

            PPLMap = 0;
            JDX = false;
            JDY = false;
            JDZ = false;

            // Point-to-point and joystick limits start equal; SetVelocityParameters chooses
            // between the two sets later.
            Top = 23.0;
            TopZ = 23.0;
            JTop = 23.0;
            JTopZ = 23.0;
            First = 0.5;
            FirstZ = 0.5;
            Jerk = 10;
            JerkZ = 10;
            Acc = 195.0;
            AccZ = 195.0;
            JAcc = 195.0;
            JAccZ = 195.0;
            JSpeed = 10;
            JSSpeed = 0.2;
            // Goes through SetType, so X travel becomes 2000000.
            Type = SubType_t.PATCHSTAR;
            SubType = SubType_t.SLICE_SCOPE;
            ReverseStep = false;
            StepSize = 100;

            // The offset must be cleared first because GetPosition(Axis.A) subtracts it. With XYZ
            // already true, the new offset equals the current projected A value, so A then reads
            // zero at the present X/Z position.
            _A.Offset = 0;//This is seriously the only place where this can go!!
            _A.Offset = GetPosition(Axis.A);
        }

        /// <summary>
        /// Raising stores the target, current Z plus dist, in _ObjUpPos so lowering by the same
        /// dist returns to the start. Example: Z at 5000 and dist 1000 moves up to 6000; lowering
        /// with 1000 moves to 5000. Positions are raw steps with no offset.
        /// </summary>
        public void ObjLift(bool up, int dist)
        {
            if (up)
            {
                _ObjUpPos = _Z.PosNow + dist;
                MoveToZNow(_ObjUpPos);
            }
            else
            {
                MoveToZNow(_ObjUpPos - dist);
            }
        }
        /// <summary>
        /// Turns an absolute target into a relative move. Axis offsets are added, and current
        /// positions come from raw PosNow in XYZ mode or from the A-compensated values otherwise.
        /// No ScaleIn is applied. Example: x 100 with offset 20 and X at 50 moves X by 70.
        /// </summary>
        public void MoveToXY(int x, int y)
        {
            x += _X.Offset;
            y += _Y.Offset;
            if (_XYZ) MoveByXYZNow(x - _X.PosNow, y - _Y.PosNow, 0);
            else MoveByXYZNow(x - ApproachCalculatePositionNow(Axis.X), y - ApproachCalculatePositionNow(Axis.Y), 0);
        }
        /// <summary>
        /// Same as MoveToXY for Z alone, with the Z offset added.
        /// </summary>
        public void MoveToZ(int z)
        {
            z += _Z.Offset;
            if (_XYZ) MoveByXYZNow(0, 0, z - _Z.PosNow);
            else MoveByXYZNow(0, 0, z - ApproachCalculatePositionNow(Axis.Z));
        }
        /// <summary>
        /// Raw step target with no offset added, used by ObjLift.
        /// </summary>
        public void MoveToZNow(int z)
        {
            if (_XYZ) MoveByXYZNow(0, 0, z - _Z.PosNow);
            else MoveByXYZNow(0, 0, z - ApproachCalculatePositionNow(Axis.Z));
        }
        /// <summary>
        /// Routes through MoveByA, so the move follows the angle in XYZ mode or drives the A motor
        /// alone otherwise.
        /// </summary>
        public void MoveToA(int a)
        {
            MoveByA(a - ApproachCalculatePositionNow(Axis.A) + _A.Offset);
        }
        public void MoveToXYZ(Position pos)
        {
            // Position coordinates are cast to int, which truncates toward zero.
            MoveToXYZ((int)pos.X, (int)pos.Y, (int)pos.Z);
        }
        public void MoveToXYZ(int x, int y, int z)
        {
            x += _X.Offset;
            y += _Y.Offset;
            z += _Z.Offset;
            if (_XYZ) MoveByXYZNow(x - _X.PosNow, y - _Y.PosNow, z - _Z.PosNow);
            else MoveByXYZNow(x - ApproachCalculatePositionNow(Axis.X), y - ApproachCalculatePositionNow(Axis.Y), z - ApproachCalculatePositionNow(Axis.Z));
        }
        public void MoveToXYZNow(Position pos)
        {
            MoveToXYZNow((int)pos.X, (int)pos.Y, (int)pos.Z);
        }
        public void MoveToXYZNow(int x, int y, int z)
        {
            if (_XYZ) MoveByXYZNow(x - _X.PosNow, y - _Y.PosNow, z - _Z.PosNow);
            else MoveByXYZNow(x - ApproachCalculatePositionNow(Axis.X), y - ApproachCalculatePositionNow(Axis.Y), z - ApproachCalculatePositionNow(Axis.Z));
        }
        /// <summary>
        /// Converts the relative distances with each axis's ScaleIn before starting the step-level
        /// move.
        /// </summary>
        public void MoveByXYZ(int x, int y, int z)
        {
            x = (int)_X.ScaleIn(x);
            y = (int)_Y.ScaleIn(y);
            z = (int)_Z.ScaleIn(z);
            MoveByXYZNow(x, y, z);
        }
        /// <summary>
        /// Core point-to-point start. It splits a relative step move into per-axis Scale factors,
        /// which Tick multiplies by each profile increment, and hands the path length to a profile.
        /// </summary>
        public void MoveByXYZNow(int x, int y, int z)
        {
            double xd = x, yd = y, zd = z;
            // A move requested while any motion is running is dropped without error.
            if (_State != MoveState.Idle)
                return;

            // In this mode X and Y share the xyz profile along their planar diagonal, and Z runs
            // on its own profile at unit scale.
            if (SeperateZ)
            {
                // Example: x 3000, y 4000 gives xy 5000, X.Scale 0.6 and Y.Scale 0.8. The length
                // is truncated to int.
                int xy = (int)Math.Sqrt(xd * xd + yd * yd);
                int ad = (int)Math.Abs(zd);
                if (xy != 0)
                {
                    _X.Scale = xd / xy;
                    _Y.Scale = yd / xy;
                    _xyzProfile.MoveBy(xy);
                }
                else
                {
                    _X.Scale = 0;
                    _Y.Scale = 0;
                }
                // Z.Scale is only the sign, because _zProfile is given the absolute Z distance.
                // Example: z -200 gives scale -1 and a 200-step Z profile.
                if (ad != 0)
                {
                    if (zd < 0) _Z.Scale = -1;
                    else _Z.Scale = 1;
                    _zProfile.MoveBy(ad);
                }
                else _Z.Scale = 0;
                _A.Scale = 0;
            }
            else
            {
                // The divisor is the length of the requested x, y, z vector. A zero-length move
                // returns here and leaves State Idle, unlike the SeperateZ branch, which still
                // sets P2P.
                double dist = Math.Sqrt(xd * xd + yd * yd + zd * zd);
                if (dist == 0) return;
                // In XYZ mode the scales are the direction cosines of the move. Example: (3000,
                // 4000, 0) gives a distance of 5000 and scales 0.6, 0.8 and 0.
                if (_XYZ)
                {
                    _X.Scale = xd / dist;
                    _Y.Scale = yd / dist;
                    _Z.Scale = zd / dist;
                    _A.Scale = 0;
                }
                else
                {
                    //Calculation for z(A) on approach
                    int a = (int)(z / Math.Cos(AngleRadians));
                    // The requested z is converted to A travel a = z / cos(angle), and X is
                    // corrected by a * sin(angle), negated for XLR. Example at 30 degrees: z 1000
                    // gives a 1154 and offsetx 577.
                    int offsetx = (int)(a * Math.Sin(AngleRadians));
                    if (_XLR) offsetx = -offsetx;
                    x -= offsetx;
                    xd = x;
                    int dista = -a;

                    // The scales still divide by the original dist, so the adjusted X and the A
                    // travel (-a) are spread over the same profile length.
                    _X.Scale = xd / dist;
                    _Y.Scale = yd / dist;
                    _Z.Scale = 0;
                    _A.Scale = dista / dist;
                }
                // The profile receives the distance rounded to whole steps; every axis then moves
                // by its Scale times each increment.
                _xyzProfile.MoveBy((int)Math.Round(dist));
            }
            // Reached in the SeperateZ branch even when both distances are zero.
            _State = MoveState.P2P;
        }
        /// <summary>
        /// Moves along the angled A direction by a steps. With SeperateZ it becomes a plain Z move;
        /// otherwise it needs a nonzero a and an Idle drive.
        /// </summary>
        public void MoveByA(int a)
        {
            if (_SeperateZ)
            {
                MoveByXYZNow(0, 0, a);
            }
            else if (a != 0 && _State == MoveState.Idle)
            {
                bool neg = false;
                if (a < 0)
                {
                    neg = true;
                    a *= -1;
                }
                // In XYZ mode there is no A motor motion. X and Z share the move by cos and sin of
                // the angle. Example: a -500 at 30 degrees gives X.Scale -0.866, Z.Scale -0.5 and
                // a 500-step profile.
                if (XYZ)
                {
                    _X.Scale = Math.Cos(AngleRadians);
                    _Z.Scale = Math.Sin(AngleRadians);
                    _Y.Scale = 0;
                    _A.Scale = 0;//For neg angles move down towards the front of sample

                    if (neg)
                    {
                        _X.Scale = -_X.Scale;
                        _Z.Scale = -_Z.Scale;
                    }
                }
                else
                {
                    // In non-XYZ mode only the A motor moves, at unit scale with the sign of a.
                    _X.Scale = 0;
                    _Y.Scale = 0;
                    _Z.Scale = 0;
                    if (neg) _A.Scale = -1;
                    else _A.Scale = 1;
                }

                // a has been made positive above, so the profile always gets a positive distance
                // and the direction lives in the scales.
                _xyzProfile.MoveBy(a);

                _State = MoveState.P2P;
            }
        }
        /// <summary>
        /// Turns joystick deflections into velocity targets using the joystick speed limits. Inputs
        /// are first negated per the JD flags, then optionally permuted by PPLMap, then routed to
        /// X, Y, Z or A by mode.
        /// </summary>
        public void JoyMove(int x, int y, int z, bool remap)
        {
            if (!_JDX)//!X direction
                x = -x;
            if (!_JDY)//!Y direction
                y = -y;
            if (!_JDZ)//!Z direction
                z = -z;

            // The inputs are copied so the permutation reads the unswapped values. Example: map 1
            // with (1, 2, 3) gives (1, 3, 2). A PPLMap above 5 leaves the order unchanged.
            int px = x, py = y, pz = z;
            if (remap)
            {
                switch (_PPLMap)
                {
                    case 0:
                        break;
                    case 1:
                        x = px; y = pz; z = py;
                        break;
                    case 2:
                        x = py; y = px; z = pz;
                        break;
                    case 3:
                        x = py; y = pz; z = px;
                        break;
                    case 4:
                        x = pz; y = px; z = py;
                        break;
                    case 5:
                        x = pz; y = py; z = px;
                        break;
                }
            }

            // CONDENSER zeroes X and Y, so only the z input (or A) can move.
            if (_Type == SubType_t.CONDENSER)//If conedesnr no X, Y values
            {
                x = 0;
                y = 0;
            }

            // Non-XYZ mode: the z input drives A when approach is enabled and Z when it is not.
            if ((_ApproachEnabled) && (!_XYZ))//Apporach enabled and condencer mode
            {
                VelocityXYZA_JParams(x, y, 0, z);
            }
            else if ((!_ApproachEnabled) && (!_XYZ))//Apporach disabled and condensr mode
            {
                VelocityXYZA_JParams(x, y, z, 0);
            }
            else if ((_ApproachEnabled) && (remap == true))//Apporach enabled and remapped to A
            {
                // In XYZ mode with approach and remap, these types send the x input to A and hold
                // X; any other type falls back to plain XYZ.
                switch (_Type)
                {
                    case SubType_t.PATCHSTAR:
                    case SubType_t.MICROSTAR:
                    case SubType_t.PATCHSTAR_EXT:
                    case SubType_t.IVM_MANIPULATOR:
                        VelocityXYZA_JParams(0, y, z, x);
                        return;
                    default: VelocityXYZA_JParams(x, y, z, 0); return;
                }
            }
            else
            {
                VelocityXYZA_JParams(x, y, z, 0);
            }
        }
        /// <summary>
        /// Loads each axis's velocity ceiling and acceleration from the point-to-point set (normal)
        /// or the joystick set. Z takes its own Z values only when SeperateZ is set.
        /// </summary>
        public void SetVelocityParameters(bool normal)
        {
            if (normal)
            {
                _X.VelTop = Top;
                _X.VelAcc = Acc;
                _Y.VelTop = Top;
                _Y.VelAcc = Acc;
                _A.VelTop = Top;
                _A.VelAcc = Acc;
                if (_SeperateZ)
                {
                    _Z.VelTop = TopZ;
                    _Z.VelAcc = AccZ;
                }
                else
                {
                    _Z.VelTop = Top;
                    _Z.VelAcc = Acc;
                }
            }
            else
            {
                _X.VelTop = JTop;
                _X.VelAcc = JAcc;
                _Y.VelTop = JTop;
                _Y.VelAcc = JAcc;
                _A.VelTop = JTop;
                _A.VelAcc = JAcc;
                if (_SeperateZ)
                {
                    _Z.VelTop = JTopZ;
                    _Z.VelAcc = JAccZ;
                }
                else
                {
                    _Z.VelTop = JTop;
                    _Z.VelAcc = JAcc;
                }
            }
        }
        /// <summary>
        /// VelocityXYZA_JParams and VelocityXYZA_NormParams differ only in which limit set they
        /// load before starting the velocity move.
        /// </summary>
        public void VelocityXYZA_JParams(int x, int y, int z, int a)
        {
            SetVelocityParameters(false);
            MoveXYZA_Velocity(x, y, z, a);
        }
        public void VelocityXYZA_NormParams(int x, int y, int z, int a)
        {
            SetVelocityParameters(true);
            MoveXYZA_Velocity(x, y, z, a);
        }
        /// <summary>
        /// Sets velocity targets after correcting direction. Each value is negated unless its axis
        /// is marked Reverse, but X is never negated for CONDENSER.
        /// </summary>
        public void MoveXYZA_Velocity(int x, int y, int z, int a)
        {
            if ((!_X.Reverse) && (Type != SubType_t.CONDENSER))//Apply direction
                x = -x;
            if (!_Y.Reverse)
                y = -y;
            if (!_Z.Reverse)
                z = -z;
            if (!_A.Reverse)
                a = -a;

            // Axis velocity state is reset only when starting from Idle. An all-zero request from
            // Idle leaves the drive Idle.
            if (_State == MoveState.Idle)
            {
                _X.VelocityResetValues();
                _Y.VelocityResetValues();
                _Z.VelocityResetValues();
                _A.VelocityResetValues();

                if (x != 0 || y != 0 || z != 0 || a != 0)
                {
                    _State = MoveState.Velocity;
                }
            }

            // Targets are only written in Velocity state, so a call during a P2P move has no
            // effect. All-zero targets let the axes slow down, and Tick ends the move once they
            // stop.
            if (_State == MoveState.Velocity)
            {
                _X.TargetVelocity = x;
                _Y.TargetVelocity = y;
                _Z.TargetVelocity = z;
                _A.TargetVelocity = a;
            }
        }

        /// <summary>
        /// Any unrecognized axis value falls back to X.
        /// </summary>
        public M2Axis GetAxis(Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    return _X;
                case Axis.Y:
                    return _Y;
                case Axis.Z:
                    return _Z;
                case Axis.A:
                    return _A;
                default:
                    return _X;
            }
        }
        /// <summary>
        /// Reports where an axis sits within its travel as a fraction. X, Y and Z in XYZ mode, and
        /// X, Y and A in non-XYZ mode, return the axis Percent directly, skipping the reverse and
        /// clamping steps below.
        /// </summary>
        public double GetAxisPercent(Axis a)
        {
            double p;
            M2Axis axist = GetAxis(a);
            if (_XYZ)
            {
                if (a == Axis.X || a == Axis.Y || a == Axis.Z)
                {
                    return axist.Percent;
                }
                else
                {
                    // A in XYZ mode has no motor of its own here, so its fraction comes from X and
                    // Z. At 0 and plus or minus 90 degrees it simply follows one of them.
                    double xper = _X.Percent, zper = _Z.Percent;
                    if (AngleDegrees == 0)
                    {
                        p = xper;
                    }
                    else if (AngleDegrees == 90)
                    {
                        p = zper;
                    }
                    else if (AngleDegrees == -90)
                    {
                        p = -zper;
                    }
                    else//This part of the code calculates the true percentage of the motion. It's complicated so please try giving it a lot of time to figure out.
                    {
                        // The A line through the current point is traced both ways to where it
                        // leaves the unit X/Z range, and the result is the position between those
                        // two ends. Z room is converted to X units by dividing by tan(angle).
                        double x1 = 0.0;
                        double x0 = 0.0;
                        double xd = 1.0 - xper;
                        double zd = (1.0 - zper) / Math.Tan(AngleRadians);
                        double x2 = xper;
                        double z2 = zper / Math.Tan(AngleRadians);

                        // x1 is the far end along X: it is 1 if Z has more room than X, otherwise
                        // where Z runs out.
                        if (zd > xd)
                        {
                            x1 = 1;
                        }
                        else
                        {
                            x1 = zd + xper;
                        }

                        // x0 is the near end, found the same way toward zero.
                        if (z2 > x2)
                        {
                            x0 = 0;
                        }
                        else
                        {
                            x0 = xper - z2;
                        }

                        // Example at 45 degrees with X 0.5 and Z 0.2: x1 = 1 and x0 = 0.3, so p =
                        // 0.2 / 0.7, about 0.286.
                        p = (xper - x0) / (x1 - x0);
                    }
                }
            }
            else
            {
                if (a == Axis.X || a == Axis.Y)
                    return axist.Percent;
                else if (a == Axis.A)//A on normal mode is really the XY of apporach mode
                {
                    // In non-XYZ mode, A reports the Z fraction and Z itself reports 0.
                    return _Z.Percent;
                }
                else
                    return 0;
            }

            // Only the derived A value reaches here. It is flipped for a reversed A motor and
            // clamped to 0..1, so -zper at -90 degrees ends up 0 unless flipped.
            if (axist.MotorReverse)
                p = 1 - p;
            if (p < 0)
                p = 0;
            if (p > 1)
                p = 1;
            return p;
        }

        /// <summary>
        /// User-facing position: offset removed, ScaleOut applied and the sign negated for axes not
        /// marked Reverse. GetCurrentPositionRaw instead returns A-compensated motor steps, the
        /// form Save, home positions and MoveToXYZNow work in.
        /// </summary>
        public Position GetCurrentPosition()
        {
            Position pos;
            pos.X = GetPosition(Axis.X);
            pos.Y = GetPosition(Axis.Y);
            pos.Z = GetPosition(Axis.Z);
            pos.X = ApplyReverseIfNeeded(Axis.X, (int)pos.X);
            pos.Y = ApplyReverseIfNeeded(Axis.Y, (int)pos.Y);
            pos.Z = ApplyReverseIfNeeded(Axis.Z, (int)pos.Z);
            return pos;
        }
        public Position GetCurrentPositionRaw()
        {
            Position pos;
            pos.X = GetRawPosition(Axis.X);
            pos.Y = GetRawPosition(Axis.Y);
            pos.Z = GetRawPosition(Axis.Z);
            return pos;
        }
        public int GetPosition(Axis axis)//For checking position
        {
            return ApproachCalculatePosition(axis);
        }
        public int GetRawPosition(Axis axis)
        {
            return ApproachCalculatePositionNow(axis);
        }
        /// <summary>
        /// Redefines an axis offset so the axis reads the given position. The position is negated
        /// for non-Reverse axes to match ApplyReverseIfNeeded. Example: a reading of 100, offset 0,
        /// Reverse set and position 40 give a new offset of 60.
        /// </summary>
        public void SetPosition(Axis a, int position)
        {
            M2Axis axist = GetAxis(a);
            if (!axist.Reverse)
                position = -position;
            axist.Offset = ApproachCalculatePosition(a) + axist.Offset - position;
        }

        public bool Creeping()
        {
            return _X.Creeping || _Y.Creeping || _Z.Creeping || _A.Creeping;
        }

        public int XVelocity()
        {
            return _X.ActualVelocity;
        }
        public int YVelocity()
        {
            return _Y.ActualVelocity;
        }
        public int ZVelocity()
        {
            return _Z.ActualVelocity;
        }
        public int AVelocity()
        {
            return _A.ActualVelocity;
        }
        /// <summary>
        /// ApplyOffset subtracts and RemoveOffset adds the axis offset, so the two undo each other.
        /// </summary>
        public int ApplyOffset(Axis a, int position)
        {
            M2Axis axist = GetAxis(a);
            return position - axist.Offset;
        }
        public int RemoveOffset(Axis a, int position)
        {
            M2Axis axist = GetAxis(a);
            return position + axist.Offset;
        }
        /// <summary>
        /// Negates when the axis is not marked Reverse; the same sign rule is used by SetPosition
        /// and MoveXYZA_Velocity.
        /// </summary>
        public double ApplyReverseIfNeeded(Axis a, int position)
        {
            if (!(GetAxis(a)).Reverse)
                position = -position;
            return position;
        }
        /// <summary>
        /// Packs two limit bits per axis into one byte: X in bits 0-1 (not masked), Y in 2-3, Z in
        /// 4-5, A in 6-7. Example: X 1 and Z 2 give 0x21.
        /// </summary>
        public byte LimitsToSend()
        {
            byte l1 = 0;
            l1 |= (byte)(0x00 | _X.Limits);
            l1 |= (byte)(0x00 | ((_Y.Limits & 0x03) << 2));
            l1 |= (byte)(0x00 | ((_Z.Limits & 0x03) << 4));
            l1 |= (byte)(0x00 | ((_A.Limits & 0x03) << 6));
            return l1;
        }
        /// <summary>
        /// Maps the sensor angle to a value centred on 32600, with slope -192 for positive angles
        /// and 194 for negative ones. Example: 10 gives 30680 and -10 gives 30660.
        /// </summary>
        public ushort AutoAnglePot()
        {
            double m, c = 32600;
            if (_SensorAngle > 0)
                m = -192;
            else if (_SensorAngle < 0)
                m = 194;
            else
                return (ushort)c;
            return (ushort)(_SensorAngle * m + c);
        }
        /// <summary>
        /// Stops the point-to-point profiles only; velocity targets on the axes are left as they
        /// are.
        /// </summary>
        public void Stop()
        {
            _xyzProfile.Stop();
            _zProfile.Stop();
        }

        /// <summary>
        /// Jogs by StepSize either along A through MoveByA, for approach-enabled types in this
        /// list, or along Z through MoveByXYZ with ScaleIn. Unlike JoyMove's list, this one
        /// includes IVM_MINI and both IVM_3000 types but not PATCHSTAR_EXT.
        /// </summary>
        public void Step(bool back)
        {
            if (back)//Backwards
            {
                if ((Approach) && ((Type == SubType_t.PATCHSTAR) || (Type == SubType_t.MICROSTAR) || (Type == SubType_t.IVM_MANIPULATOR) || (Type == SubType_t.IVM_MINI) || (Type == SubType_t.IVM_3000) || (Type == SubType_t.IVM_3000_XYZ)))//Apporach is enabled for patch or micro star
                {
                    MoveByA(-StepSize);
                }
                else
                {
                    MoveByXYZ(0, 0, -StepSize);
                }
            }
            else
            {
                if ((Approach) && ((Type == SubType_t.PATCHSTAR) || (Type == SubType_t.MICROSTAR) || (Type == SubType_t.IVM_MANIPULATOR) || (Type == SubType_t.IVM_MINI) || (Type == SubType_t.IVM_3000) || (Type == SubType_t.IVM_3000_XYZ)))//Apporach is enabled for patch or micro star
                {
                    MoveByA(StepSize);
                }
                else
                {
                    MoveByXYZ(0, 0, StepSize);
                }
            }
        }

        /// <summary>
        /// Appends the raw current X/Y/Z and points StoredGoto at it. A point equal to the last
        /// saved one is skipped, and nothing is added once STOREDSIZE points are held.
        /// </summary>
        public void Save()
        {
            // For an empty list this wraps to 255, but it is only used when at least one point
            // exists.
            byte cur = (byte)(_StoredSize - 1);
            if (_StoredSize < STOREDSIZE)
            {
                int posx = GetRawPosition(Axis.X);
                int posy = GetRawPosition(Axis.Y);
                int posz = GetRawPosition(Axis.Z);
                if (_StoredSize == 0)
                {
                    _Stored[_StoredSize].X = posx;
                    _Stored[_StoredSize].Y = posy;
                    _Stored[_StoredSize].Z = posz;
                    _StoredGoto = _StoredSize;
                    _StoredSize++;
                }
                else if ((_Stored[cur].X != posx) || (_Stored[cur].Y != posy) || (_Stored[cur].Z != posz))
                {
                    _Stored[_StoredSize].X = posx;
                    _Stored[_StoredSize].Y = posy;
                    _Stored[_StoredSize].Z = posz;
                    _StoredGoto = _StoredSize;
                    _StoredSize++;
                }
            }
        }

        /// <summary>
        /// Only the counters are reset; old entries stay in the array and are overwritten by later
        /// saves.
        /// </summary>
        public void Clear()
        {
            _StoredSize = 0;
            _StoredGoto = 0;
        }

        public int NumOfStoredPoints()
        {
            return _StoredSize;
        }

        /// <summary>
        /// Index 0 is the oldest point, and any index at or past the count throws.
        /// </summary>
        public Position GetPoint(byte i)
        {
            if (i >= _StoredSize)//0 first
                throw new System.ArgumentException("Invalid index");
            return _Stored[i];
        }

        /// <summary>
        /// Steps StoredGoto through the saved points with wraparound and moves there. Example with
        /// 3 points: forward from 2 goes to 0, back from 0 goes to 2. A single point is simply
        /// revisited.
        /// </summary>
        public void GoToNextPoint(bool forwards)
        {
            if (_StoredSize > 0)
            {
                if (forwards)
                {
                    if (_StoredGoto >= _StoredSize - 1)//0 first
                        _StoredGoto = 0;
                    else
                        _StoredGoto++;
                }
                else //Backwards
                {
                    if (_StoredGoto == 0)//0 first
                    {
                        if (_StoredSize > 1)//Wrap to the last point, otherwise stuck on the same point
                            _StoredGoto = _StoredSize - 1;
                        else
                            _StoredGoto = 0;
                    }
                    else
                        _StoredGoto--;
                }

                // Stored points are raw steps, so the move uses the Now form, which adds no
                // offsets.
                MoveToXYZNow(_Stored[_StoredGoto]);
            }
        }

        /// <summary>
        /// Moves to the in-position. With DynHome set, Offset is subtracted first: as X/Y/Z step
        /// amounts without approach, or with approach as Offset.Z treated as A travel and split
        /// into X (cos) and Z (sin) parts.
        /// </summary>
        public void HomeIn()//OffsetValice is really only for condenser xyz control
        {
            Position p = _HomeIn;
            if (_DynHome)
            {
                if (_ApproachEnabled)
                {
                    if (_Offset.Z != 0)
                    {
                        p.X -= _X.ScaleIn(ApproachXYZGetXfromA((int)_A.ScaleIn(_Offset.Z)));
                        p.Z -= _Z.ScaleIn(ApproachXYZGetZfromA((int)_A.ScaleIn(_Offset.Z)));
                    }
                }
                else
                {
                    p.X -= _X.ScaleIn(_Offset.X);
                    p.Y -= _Y.ScaleIn(_Offset.Y);
                    p.Z -= _Z.ScaleIn(_Offset.Z);
                }
            }
            MoveToXYZNow(p);
        }

        /// <summary>
        /// Captures the raw current position as the in-position unless it equals the out-position,
        /// so calling HomeOut while already out does not overwrite the in-position.
        /// </summary>
        public void SetDynHomeIn()
        {
            Position cur = GetCurrentPositionRaw();
            if (_HomeOut != cur)
                _HomeIn = cur;
        }

        /// <summary>
        /// The capture has to happen before the move, while the drive is still at the position to
        /// return to.
        /// </summary>
        public void HomeOut()
        {
            if (_DynHome)
                SetDynHomeIn();
            MoveToXYZNow(_HomeOut);
        }

        /// <summary>
        /// Drives X at ObjectiveChangeSpeed with the normal limits: negative for value 1, positive
        /// otherwise, before MoveXYZA_Velocity applies the direction rule. Tick records which X
        /// limit is reached in Obj.
        /// </summary>
        public void MoveObj(byte value)
        {
            if (value == 1)
                VelocityXYZA_NormParams(-(int)ObjectiveChangeSpeed, 0, 0, 0);
            else
                VelocityXYZA_NormParams((int)ObjectiveChangeSpeed, 0, 0, 0);
        }

        /// <summary>
        /// CONDENSER limits X travel to 97800 and places X at 97800; every other type gets travel
        /// 2000000.
        /// </summary>
        private void SetType(SubType_t type)
        {
            _Type = type;
            if (_Type == SubType_t.CONDENSER)
            {
                _X.Travel = 97800;
                _X.PosNow = 97800;
            }
            else
            {
                _X.Travel = 2000000;
            }
        }


        /// <summary>
        /// These helpers project A travel onto X (cos) and Z (sin), and return 0 when approach is
        /// disabled, which stops Tick from adding A-driven X/Z motion.
        /// </summary>
        private int ApproachXYZGetXfromA(int a)
        {
            if (_ApproachEnabled)
            {
                a = (int)(a * Math.Cos(AngleRadians));
                return a;
            }
            return 0;
        }
        private int ApproachXYZGetZfromA(int a)
        {
            if (_ApproachEnabled)
            {
                a = (int)(a * Math.Sin(AngleRadians));
                return a;
            }
            return 0;
        }
        /// <summary>
        /// Projects A onto the cos component regardless of approach.
        /// </summary>
        private int ApproachXYAGetZfromA(int a)//Only use when no Z motion required (condenser mode), since it probabley neeeds the X motion when in xyz mode.
        {
            a = (int)(a * Math.Cos(AngleRadians));
            return a;
        }
        /// <summary>
        /// Inverse of the cos projection. Example at 30 degrees: 1000 becomes 1154 after
        /// truncation.
        /// </summary>
        private int ApproachXYAGetAfromZ(int z)
        {
            z = (int)(z / Math.Cos(AngleRadians));
            return z;
        }

        //The calculate the given axis position based of movement of the other motors
        private int ApproachCalculatePosition(Axis axis)
        {
            // Offset- and scale-corrected reading for one axis. In non-XYZ mode A's contribution
            // is removed from X (A * sin) and Z (A * cos) before the offset is subtracted and
            // ScaleOut applied. Any other axis value reads 0.
            switch (axis)
            {
                case Axis.X:
                    if (_XYZ)
                    {
                        return (int)_X.ScaleOut(_X.PosNow - _X.Offset);
                    }
                    else
                    {
                        return (int)_X.ScaleOut((int)Math.Round(_X.PosNow - ((_A.PosNow) * Math.Sin(AngleRadians)) - _X.Offset));//May be wrong, think this whole thing (-) the offset may have to go, because could cause problem with sample stage, condenser.
                    }
                case Axis.Y:
                    return (int)_Y.ScaleOut(_Y.PosNow - _Y.Offset);
                case Axis.Z:
                    if (_XYZ)
                    {
                        return (int)_Z.ScaleOut(_Z.PosNow - _Z.Offset);
                    }
                    else
                    {
                        return (int)_Z.ScaleOut((int)Math.Round(_Z.PosNow - ((_A.PosNow) * Math.Cos(AngleRadians)) - _Z.Offset)); //May be wrong, think this whole thing (-) the offset may have to go, because could cause problem with sample stage, condenser.
                    }
                case Axis.A:
                    // In XYZ mode A is the projection of the scaled X and Z onto the angle, and
                    // the A offset is subtracted after scaling.
                    if (_XYZ)
                        return (int)_A.ScaleOut((int)_Z.ScaleOut(_Z.PosNow * Math.Sin(AngleRadians)) + _X.ScaleOut(_X.PosNow * Math.Cos(AngleRadians))) - _A.Offset;
                    else
                        return (int)_A.ScaleOut(_A.PosNow - _A.Offset);

                default: return 0;
            }
        }
        /// <summary>
        /// Same geometry as ApproachCalculatePosition, but in raw steps with no offset and no
        /// scaling; the move commands use it to turn targets into relative distances.
        /// </summary>
        private int ApproachCalculatePositionNow(Axis axis)
        {
            switch (axis)
            {
                case Axis.X:
                    if (_XYZ)
                    {
                        return _X.PosNow;
                    }
                    else
                    {
                        // Removes the X motion that A travel contributes at the current angle,
                        // rounded to a whole step.
                        return (int)Math.Round(_X.PosNow - (_A.PosNow * Math.Sin(AngleRadians)));//May be wrong, think this whole thing (-) the offset may have to go, because could cause problem with sample stage, condenser.
                    }
                case Axis.Y:
                    return _Y.PosNow;
                case Axis.Z:
                    if (_XYZ)
                    {
                        return _Z.PosNow;
                    }
                    else
                    {
                        return (int)Math.Round(_Z.PosNow - (_A.PosNow * Math.Cos(AngleRadians)));//May be wrong, think this whole thing (-) the offset may have to go, because could cause problem with sample stage, condenser.
                    }
                case Axis.A:
                    // With no A motor in XYZ mode, the angled position is the projection of X and
                    // Z onto the angle.
                    if (_XYZ)//Actual angled postion
                        return (int)Math.Round((_Z.PosNow * Math.Sin(AngleRadians)) + (_X.PosNow * Math.Cos(AngleRadians)));
                    else
                        return _A.PosNow;

                default: return 0;
            }
        }

        /// <summary>
        /// Advances whatever motion is active by one step and returns to Idle when it ends.
        /// </summary>
        public void Tick()
        {
            bool finish = false;
            if (_State == MoveState.P2P)
            {
                finish = _xyzProfile.Tick();
                int dist = _xyzProfile.GetMoveByDist();
                // The single | makes every axis take its share even when an earlier one reports a
                // limit, and any limit then stops both profiles.
                if (_X.MoveScale(dist) | _Y.MoveScale(dist) | _Z.MoveScale(dist) | _A.MoveScale(dist))//Any of the motors hit limit (Doesnt work for _Z in apporach XYs :- ( ).
                    Stop();//Stop all motors
                // finish becomes true only when both the xyz and the Z profile report done.
                if (SeperateZ)
                {
                    finish &= _zProfile.Tick();
                    if (_Z.MoveScale(_zProfile.GetMoveByDist()))//Any of the motors hit limit (Doesnt work for _Z in apporach XYs :- ( ).
                        Stop();//Stop all motors
                }
            }
            else if (_State == MoveState.Velocity)
            {
                // Each axis advances its own velocity loop and returns the steps for this tick.
                int x = _X.VelocityTick();
                int y = _Y.VelocityTick();
                int z = _Z.VelocityTick();
                int a = _A.VelocityTick();

                if (x != 0 || y != 0 || z != 0 || a != 0)
                {
                    // A steps are split into X (cos) and Z (sin) motion, since A has no motor in
                    // XYZ mode. The split is 0 unless approach is enabled.
                    if (_XYZ)
                    {
                        int offsetx = 0;
                        int offsetz = 0;
                        if (a != 0)
                        {
                            offsetx = ApproachXYZGetXfromA(a);
                            offsetz = ApproachXYZGetZfromA(a);
                            if (a < 0)
                            {
                                if (_X.PositiveLimit || _Z.PositiveLimit)
                                    finish = true;
                            }
                            else
                            {
                                if (_X.NegativeLimit || _Z.NegativeLimit)
                                    finish = true;
                            }
                        }

                        _X.Move(x + offsetx);
                        _Y.Move( y);
                        _Z.Move(z + offsetz);
                    }
                    else//Angles XY mode, Z is really A in full apporach mode, (NEW) normal mode convert Z to A, and move A down so z is always up
                    {
                        // Z steps become A travel, and X is corrected by the cos projection of
                        // that travel, negated for XLR, mirroring the non-XYZ branch of
                        // MoveByXYZNow.
                        int za = ApproachXYAGetAfromZ(z);
                        int asv = ApproachXYZGetXfromA(za);
                        if (_XLR) asv = -asv;
                        _X.Move(x + asv);//when offset causes X to be less then 1 motor acts weird, and if X is 0 any further offsets will be applied in angled mode :S
                        _Y.Move(y);
                        _A.Move(a + za);
                    }
                    // Any nonzero step keeps the move running; with no steps, the move ends only
                    // once every actual velocity is zero.
                    finish = false;
                }
                else finish = XVelocity() == 0 && YVelocity() == 0 && ZVelocity() == 0 && AVelocity() == 0;//Every axis has come to rest

                // Records which X limit the drive is on after an objective change, 1 for positive
                // and 2 for negative.
                if (_X.PositiveLimit)
                {
                    _Obj = 1;
                }
                else if (_X.NegativeLimit)
                {
                    _Obj = 2;
                }
            }

            // Ending either kind of motion idles the drive and calls Finish on all four axes.
            if (finish)
            {
                _State = MoveState.Idle;
                _X.Finish();
                _Y.Finish();
                _Z.Finish();
                _A.Finish();
            }
        }
    }
}
