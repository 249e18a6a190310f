using System;

namespace Obvavia.LLII_Core.Util.XInput
{
    /// <summary>
    /// The deflection of a thumb stick as XInput reports it (-32768 to 32767 on each axis) and the dead zone of the stick.
    /// </summary>
    public struct StickVector
    {
        private const double MAX = 32767;

        private readonly double _DeadZone;

        public StickVector(double x, double y, double deadZone)
        {
            X = x;
            Y = y;
            _DeadZone = deadZone;
        }

        public double X { get; }

        public double Y { get; }

        /// <summary>
        /// The deflection with the dead zone taken out: 0, 0 inside the dead zone, outside it the distance past the dead zone
        /// scaled to 0 - 1 at full deflection, in the stick's direction.
        /// </summary>
        public StickVector CorrectedXY()
        {
            double magnitude = Math.Sqrt(X * X + Y * Y);
            if (magnitude <= _DeadZone)
                return new StickVector(0, 0, 0);

            double scale = (Math.Min(magnitude, MAX) - _DeadZone) / (MAX - _DeadZone) / magnitude;
            return new StickVector(X * scale, Y * scale, 0);
        }
    }
}
