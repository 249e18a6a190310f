using System;

namespace Obvavia.LLII_Core.Demo_2.Cards.Motion_2
{
    /// <summary>
    /// Jerk-limited point to point move of the simulated second-generation motion card, one tick at a time, through the
    /// phases of <see cref="M2_P2P_MovePhase"/>: from the first (start) speed the acceleration ramps up over
    /// <see cref="Jerk"/> ticks, holds, ramps down at the top speed (or the highest the move can brake from in its
    /// distance), and the same backwards when one more tick would leave too little to brake in; the last steps are made at
    /// the first speed. <see cref="Trapezoid"/> ramps in one tick.
    /// </summary>
    public class M2Profile
    {
        /// <summary>Milliseconds of a tick.</summary>
        public const int TICK = 10;
        /// <summary>Steps per tick of one unit of <see cref="Top"/> and <see cref="First"/>.</summary>
        public const double VELSCALE = 10;
        /// <summary>Steps per tick per tick of one unit of <see cref="Acc"/>.</summary>
        public const double ACCSCALE = 0.1;

        private M2_P2P_MovePhase _Phase;
        private bool _Trapezoid;
        private double _Top, _Acc, _First;
        private byte _Jerk;
        private double _Vel, _AccNow, _Left, _Peak, _Done;
        private int _DoneSteps, _MoveByDist;

        public M2Profile()
        {
            ResetValues();
        }

        public bool Trapezoid { get { return _Trapezoid; } set { _Trapezoid = value; } }
        public double Top { get { return _Top; } set { _Top = value; } }
        public double Acc { get { return _Acc; } set { _Acc = value; } }
        public double First { get { return _First; } set { _First = value; } }
        public byte Jerk { get { return _Jerk; } set { _Jerk = value; } }

        public void ResetValues()
        {
            _Phase = M2_P2P_MovePhase.Idle;
            _Vel = 0;
            _AccNow = 0;
            _Left = 0;
            _MoveByDist = 0;
        }

        /// <summary>
        /// Starts a move of dist steps (the axes give the direction).
        /// </summary>
        public void MoveBy(int dist)
        {
            if (dist <= 0)
                return;
            _Done = 0;
            _DoneSteps = 0;
            //The highest speed from which the move can brake in time
            double low = _First * VELSCALE, high = Math.Max(_Top, _First) * VELSCALE;
            for (int i = 0; i < 20; i++)
            {
                _Peak = (low + high) / 2;
                _Phase = M2_P2P_MovePhase.FirstUp;
                _Vel = 0;
                _AccNow = 0;
                _Left = 0;
                while (_Phase < M2_P2P_MovePhase.FixedVelocity)
                {
                    Step(ref _Phase, ref _Vel, ref _AccNow);
                    _Left += _Vel;
                }
                if (_Left + Braking(_Vel, _AccNow) <= dist) low = _Peak;
                else high = _Peak;
            }
            _Peak = low;
            _Phase = M2_P2P_MovePhase.FirstUp;
            _Vel = 0;
            _AccNow = 0;
            _Left = dist;
        }

        public void Stop()
        {
            if (_Phase != M2_P2P_MovePhase.Idle)
                _Phase = M2_P2P_MovePhase.Stop;
        }

        /// <summary>
        /// Moves one tick.
        /// </summary>
        /// <returns>True when the move is finished (or there is none)</returns>
        public bool Tick()
        {
            if (_Phase == M2_P2P_MovePhase.Idle || _Phase == M2_P2P_MovePhase.Stop)
            {
                ResetValues();
                return true;
            }
            if (_Phase <= M2_P2P_MovePhase.FixedVelocity)
            {
                M2_P2P_MovePhase phase = _Phase;
                double vel = _Vel, accNow = _AccNow;
                Step(ref phase, ref vel, ref accNow);
                if (_Left - vel < Braking(vel, accNow))//One more tick would leave too little to brake in
                    _Phase = M2_P2P_MovePhase.Jerk3;
            }
            Step(ref _Phase, ref _Vel, ref _AccNow);

            double step = Math.Min(Math.Max(_Vel, 1), _Left);
            _Left -= step;
            _Done += step;
            _MoveByDist = (int)Math.Round(_Done) - _DoneSteps;
            _DoneSteps += _MoveByDist;

            if (_Left > 0)
                return false;
            _Phase = M2_P2P_MovePhase.Idle;
            _Vel = 0;
            _AccNow = 0;
            return true;
        }

        /// <summary>
        /// Steps made by the last <see cref="Tick"/>.
        /// </summary>
        public int GetMoveByDist()
        {
            return _MoveByDist;
        }

        /// <summary>
        /// One tick of the phases: the next phase, acceleration and speed.
        /// </summary>
        private void Step(ref M2_P2P_MovePhase phase, ref double vel, ref double accNow)
        {
            double top = Math.Min(Math.Max(_Top, _First) * VELSCALE, _Peak), first = _First * VELSCALE, acc = _Acc * ACCSCALE;
            int ticks = (_Trapezoid || _Jerk == 0) ? 1 : _Jerk;//The acceleration ramps over this many ticks
            double ramp = acc * ticks / 2;//Speed gained while it ramps down

            switch (phase)
            {
                case M2_P2P_MovePhase.FirstUp:
                    phase = M2_P2P_MovePhase.Jerk1;
                    break;
                case M2_P2P_MovePhase.Jerk1:
                    accNow = Math.Min(accNow + acc / ticks, acc);
                    if (accNow >= acc) phase = M2_P2P_MovePhase.FixedAcceleration;
                    break;
                case M2_P2P_MovePhase.FixedAcceleration:
                    if (top - vel <= ramp || acc <= 0) phase = M2_P2P_MovePhase.Jerk2;
                    break;
                case M2_P2P_MovePhase.Jerk2:
                    accNow = Math.Max(accNow - acc / ticks, 0);
                    if (accNow <= 0 || vel >= top) phase = M2_P2P_MovePhase.FixedVelocity;
                    break;
                case M2_P2P_MovePhase.FixedVelocity:
                    accNow = 0;
                    break;
                case M2_P2P_MovePhase.Jerk3:
                    accNow = Math.Max(accNow - acc / ticks, -acc);
                    if (accNow <= -acc) phase = M2_P2P_MovePhase.FixedDeceleration;
                    break;
                case M2_P2P_MovePhase.FixedDeceleration:
                    if (vel - first <= ramp || acc <= 0) phase = M2_P2P_MovePhase.Jerk4;
                    break;
                case M2_P2P_MovePhase.Jerk4:
                    accNow = Math.Min(accNow + acc / ticks, 0);
                    if (accNow >= 0) phase = M2_P2P_MovePhase.FirstDown;
                    break;
                case M2_P2P_MovePhase.FirstDown:
                    accNow = 0;
                    vel = first;
                    break;
            }
            vel = Math.Max(first, Math.Min(top, vel + accNow));
        }

        /// <summary>
        /// Distance the deceleration phases take from this speed and acceleration down to the first speed.
        /// </summary>
        private double Braking(double vel, double accNow)
        {
            M2_P2P_MovePhase phase = M2_P2P_MovePhase.Jerk3;
            double dist = 0, first = _First * VELSCALE;
            do
            {
                Step(ref phase, ref vel, ref accNow);
                dist += vel;
            } while (phase != M2_P2P_MovePhase.FirstDown && vel > first);
            return dist;
        }
    }
}
