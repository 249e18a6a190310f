using System;

namespace Obvavia.LLII_Core.Demo_2.Cards.Motion_2
{
    /// <summary>
    /// One simulated motor of the second-generation motion card. The position is counted in steps from 0 to
    /// <see cref="Travel"/>; the soft limits <see cref="Lowl"/>/<see cref="Highl"/> are the ends of the travel in 1/65535ths
    /// (as the limit sensor reads them), and a move stops there. Target velocities are in steps per second.
    /// </summary>
    public class M2Axis
    {
        private const int TRAVEL = 2000000;

        private int _PosNow, _Offset, _Travel, _TargetVelocity, _CreepLeft;
        private double _Scale, _Rest, _Velocity, _VelTop, _VelAcc;
        private bool _Reverse, _MotorReverse, _Creeping;
        private ushort _Lowl, _Highl;
        private byte _Limits;

        public M2Axis(Axis axis)
        {
            ResetValues();
        }

        /// <summary>Position in steps, 0 to <see cref="Travel"/>.</summary>
        public int PosNow { get { return _PosNow; } set { _PosNow = value; } }
        /// <summary>Steps of <see cref="PosNow"/> that read as position 0.</summary>
        public int Offset { get { return _Offset; } set { _Offset = value; } }
        public int Travel { get { return _Travel; } set { _Travel = value; } }
        /// <summary>Share of the profile's distance this axis makes in the current point to point move (signed).</summary>
        public double Scale { get { return _Scale; } set { _Scale = value; } }
        public double VelTop { get { return _VelTop; } set { _VelTop = value; } }
        public double VelAcc { get { return _VelAcc; } set { _VelAcc = value; } }
        public double Percent { get { return (double)_PosNow / _Travel; } }
        /// <summary>User direction: false would read and drive the axis the other way (always true here).</summary>
        public bool Reverse { get { return _Reverse; } }
        public bool MotorReverse { get { return _MotorReverse; } }
        /// <summary>True while the axis creeps (<see cref="Creep"/>).</summary>
        public bool Creeping { get { return _Creeping; } }
        /// <summary>Steps the creep has still to go.</summary>
        public int CreepRemaining { get { return _CreepLeft; } }
        public ushort Lowl { get { return _Lowl; } set { _Lowl = value; } }
        public ushort Highl { get { return _Highl; } set { _Highl = value; } }
        public int TargetVelocity { get { return _TargetVelocity; } set { _TargetVelocity = value; } }
        public int ActualVelocity { get { return (int)Math.Round(_Velocity * 1000 / M2Profile.TICK); } }
        /// <summary>Bit 0: at the low limit, bit 1: at the high limit.</summary>
        public byte Limits { get { return _Limits; } }
        public bool NegativeLimit { get { return (_Limits & 0x01) != 0; } }
        public bool PositiveLimit { get { return (_Limits & 0x02) != 0; } }

        public void ResetValues()
        {
            _Travel = TRAVEL;
            _PosNow = TRAVEL / 2;
            _Offset = _PosNow;
            _Scale = 0;
            _Reverse = true;
            _MotorReverse = false;
            _Lowl = 0;
            _Highl = ushort.MaxValue;
            _Limits = 0;
            VelocityResetValues();
            Finish();
        }

        public void VelocityResetValues()
        {
            _TargetVelocity = 0;
            _Velocity = 0;
            _Creeping = false;
            _CreepLeft = 0;
        }

        /// <summary>
        /// Makes the velocity move going on stop after distance steps.
        /// </summary>
        public void Creep(int distance)
        {
            _CreepLeft = Math.Abs(distance);
            _Creeping = true;
        }

        /// <summary>
        /// Brings the velocity one tick nearer the target (within <see cref="VelTop"/>, by <see cref="VelAcc"/>).
        /// </summary>
        /// <returns>The steps to move this tick</returns>
        public int VelocityTick()
        {
            double top = _VelTop * M2Profile.VELSCALE, acc = _VelAcc * M2Profile.ACCSCALE;
            double target = Math.Max(-top, Math.Min(top, _TargetVelocity * M2Profile.TICK / 1000.0));
            if (_Velocity < target)
                _Velocity = Math.Min(_Velocity + acc, target);
            else
                _Velocity = Math.Max(_Velocity - acc, target);
            int steps = Steps(_Velocity);
            if (_Creeping)
            {
                steps = Math.Sign(steps) * Math.Min(Math.Abs(steps), _CreepLeft);
                _CreepLeft -= Math.Abs(steps);
                if (_CreepLeft == 0)
                    VelocityResetValues();
            }
            return steps;
        }

        /// <summary>
        /// Moves this axis' share (<see cref="Scale"/>) of the profile's distance.
        /// </summary>
        /// <returns>True when a limit stopped the axis</returns>
        public bool MoveScale(int dist)
        {
            return Move(Steps(_Scale * dist));
        }

        /// <summary>
        /// Moves by steps, up to the limit in the way.
        /// </summary>
        /// <returns>True when a limit stopped the axis</returns>
        public bool Move(int steps)
        {
            int low = (int)Math.Ceiling((double)_Travel * _Lowl / ushort.MaxValue);
            int high = (int)Math.Floor((double)_Travel * _Highl / ushort.MaxValue);
            int pos = _PosNow + steps;
            if (steps < 0 && pos < low)
                pos = Math.Min(_PosNow, low);
            if (steps > 0 && pos > high)
                pos = Math.Max(_PosNow, high);
            bool hit = pos != _PosNow + steps;
            _PosNow = pos;
            _Limits = (byte)((_PosNow <= low ? 0x01 : 0) | (_PosNow >= high ? 0x02 : 0));
            return hit;
        }

        public void Finish()
        {
            _Rest = 0;
            _Creeping = false;
        }

        /// <summary>
        /// Position in the units the card reports to steps (one step each).
        /// </summary>
        public double ScaleIn(double value)
        {
            return value;
        }

        /// <summary>
        /// Steps to the units the card reports.
        /// </summary>
        public double ScaleOut(double value)
        {
            return value;
        }

        private int Steps(double move)
        {
            _Rest += move;
            int steps = (int)Math.Round(_Rest);
            _Rest -= steps;
            return steps;
        }
    }
}
