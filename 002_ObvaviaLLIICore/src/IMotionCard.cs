using System;

namespace Obvavia.LLII_Core
{
    using Util;

    /// <summary>
    /// A motion card exposing positions and moves for X, Y, Z, A and C, plus limits, status, follow
    /// and objective control.
    /// </summary>
    public interface IMotionCard
    {
        byte ID {
            get;
        }
        /// <summary>
        /// String representation of the PPLU ID
        /// </summary>
        string PPLUID {
            get;
        }
        /// <summary>
        /// Motion card type.
        /// </summary>
        ushort Type {
            get;
            set;
        }
        /// <summary>
        /// True if the motor in the micromanipulator
        /// </summary>
        bool IsManipulator {
            get;
        }
        /// <summary>
        /// True if the motor is in the microscope stage
        /// </summary>
        bool IsStage {
            get;
        }
        string Description {
            get;
            set;
        }
        /// <summary>
        /// The point view of the Micromanipulator interface.
        /// </summary>
        PointsView Points {
            get;
            set;
        }

        Position Position {
            get;
            set;
        }

        /// <summary>
        /// Position and RawPosition are separate settable values, and the moves come in matching
        /// plain and Raw forms.
        /// </summary>
        Position RawPosition {
            get;
            set;
        }

        /// <summary>
        /// Current X position.
        /// </summary>
        double PositionX {
            get;
            set;
        }
        /// <summary>
        /// Current Y position.
        /// </summary>
        double PositionY {
            get;
            set;
        }
        /// <summary>
        /// Current Z position.
        /// </summary>
        double PositionZ {
            get;
            set;
        }

        /// <summary>
        /// Current A position.
        /// </summary>
        double PositionA {
            get;
            set;
        }

        /// <summary>
        /// C has presence, limit and resistive status but, unlike X to A, no percent reading.
        /// </summary>
        double PositionC {
            get;
            set;
        }

        /// <summary>
        /// Current offset.
        /// </summary>
        Position Offset {
            get;
            set;
        }
        /// <summary>
        /// Approach angle.
        /// </summary>
        double ApproachAngle {
            get;
            set;
        }
        /// <summary>
        /// Auto Angle
        /// </summary>
        bool AutoAngle {
            get;
            set;
        }

        /// <summary>
        /// A single StepSize sits beside per-axis sizes for X, Y and Z; there is none for A or C.
        /// </summary>
        double StepSize {
            get;
            set;
        }

        double StepSizeX {
            get;
            set;
        }

        double StepSizeY {
            get;
            set;
        }

        double StepSizeZ {
            get;
            set;
        }

        bool FixedHomeIn {
            get;
            set;
        }
        ushort PPL {
            get;
            set;
        }
        double ObjChangeSpeed {
            get;
            set;
        }
        bool ObjectiveFollow {
            get;
            set;
        }
        string Obj1Desc {
            get;
        }
        string Obj2Desc {
            get;
        }

        /// <summary>
        /// Move to the absolute X, Y, Z location
        /// </summary>
        void MoveAbsolute(double x, double y, double z);

        /// <summary>
        /// Move to the absolute X, Y, Z location
        /// </summary>
        void MoveAbsoluteRaw(double x, double y, double z);

        /// <summary>
        /// Move to the absolute distance at the angle positioned in the system
        /// </summary>
        /// <param name="a">The distance to move</param>
        void MoveAbsoluteApproach(double a);
        /// <summary>
        /// Move a step in the current position
        /// </summary>
        void MoveRelative(double x, double y, double z);

        /// <summary>
        /// Move a step in the current position
        /// </summary>
        void MoveRelativeRaw(double x, double y, double z);

        /// <summary>
        /// Like MoveAbsoluteApproach, this takes one distance along the approach angle rather than
        /// per-axis values.
        /// </summary>
        void MoveRelativeApproach(double a);

        /// <summary>
        /// Velocities are long integers, unlike the double distances of the other moves, and there
        /// is no A component.
        /// </summary>
        void MoveVelocity(long x, long y, long z);

        //Limits & Status
        /// <summary>
        /// Current stage objective.
        /// </summary>
        short Objective {
            get;
        }
        bool IsMoving {
            get;
        }
        /// <summary>
        /// Presence flags exist for X, Y, Z, A, C and O. AExists separately reports a physically
        /// present A motor.
        /// </summary>
        bool XPresent {
            get;
        }
        bool YPresent {
            get;
        }
        bool ZPresent {
            get;
        }
        bool APresent {
            get;
        }

        bool CPresent {
            get;
        }

        bool OPresent { get; }

        /// <summary>
        /// True if a motor is physically present in the appropriate
        /// stage.
        /// </summary>
        bool AExists {
            get;
        }
        /// <summary>
        /// Raw, unprocessed limit stasus.
        /// </summary>
        ushort Limits {
            get;
        }
        /// <summary>
        /// Each axis returns Limit_t, so a state that is not known reads as LIMIT_UNKNOWN (0),
        /// distinct from LIMIT_NONE.
        /// </summary>
        Limit_t Limit_X {
            get;
        }
        Limit_t Limit_Y {
            get;
        }
        Limit_t Limit_Z {
            get;
        }
        Limit_t Limit_A {
            get;
        }

        Limit_t Limit_C {
            get;
        }

        double XPercent {
            get;
        }
        double YPercent {
            get;
        }
        double ZPercent {
            get;
        }
        double APercent {
            get;
        }

        bool XResistive {
            get;
        }
        bool YResistive {
            get;
        }
        bool ZResistive {
            get;
        }
        bool AResistive {
            get;
        }
        bool CResistive {
            get;
        }

        void Stop();

        void ZeroAllAxis();

        void SetHomeOutPosition();

        void HomeOut();

        void HomeIn();

        void StepIn();
        void StepOut();

        void SavePoint();

        void GotoPoint();

        void ClearPoints();
        void CalibrateZ(double start, double end, double distance);

        Position GetRawFollowPosition();
        Position GetPositionToFollow();

        void SetFollowOffset();

        bool LLFollowEnable {
            get;
            set;
        }

        void FollowManipulator(Position follow);

        /// <summary>
        /// The three follow points are set with one call each. FollowCalculate takes no arguments.
        /// </summary>
        void SetFollowPoint1 (Position pos);
        void SetFollowPoint2(Position pos);
        void SetFollowPoint3(Position pos);

        void FollowCalculate();

        void ZeroFollow();

        PointView StopedFollowing {
            get;
            set;
        }
        void OnFollowingStopped(StoppedFollowingEventArgs e);

        /// <summary>
        /// XYZ is value 0, so an unset FollowMode means all three axes.
        /// </summary>
        FollowMode FollowMode {
            get;
            set;
        }

        bool IsFollowMaster {
            get;
            set;
        }

        /// <summary>
        /// Find the condenser if it can
        /// </summary>
        void FindCondensor();
        /// <summary>
        /// Find the sauron
        /// </summary>
        void FindSauronTurret();
        /// <summary>
        /// Get-only. The interface offers no way to assign the condenser card.
        /// </summary>
        Card Condenser {
            get;
        }
        void OnTypeChanged();
        /// <summary>
        /// Handlers get plain EventArgs with no data, so the new values have to be read from the
        /// card's properties.
        /// </summary>
        event EventHandler<EventArgs> NewValues;
        /// <summary>
        /// Used when the motion card type changes
        /// </summary>
        event EventHandler<TypeChangedEventArgs> TypeChanged;
        /// <summary>
        /// Condenser and sauron turret changes reuse TypeChangedEventArgs, the same argument type
        /// as TypeChanged.
        /// </summary>
        event EventHandler<TypeChangedEventArgs> CondenserTypeChanged;
        event EventHandler<TypeChangedEventArgs> SauronTurretTypeChanged;
        event EventHandler<StoppedFollowingEventArgs> FollowStopped;
    }
}
