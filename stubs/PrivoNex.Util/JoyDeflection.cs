// Stand-in for JoyDeflection of the outside library PrivoNex.Util, which no package registry here serves.
// Written from the program's calls (User_Controls/uC_Joy.xaml.cs) with only what they use.
using System;

namespace PrivoNex.Util
{
    /// <summary>
    /// Deflection of an on-screen joystick: a point (Y up) from the joystick's centre, kept within
    /// <see cref="MaxDeflect"/> of it.
    /// </summary>
    public class JoyDeflection
    {
        /// <summary>
        /// Largest distance of the deflection from the centre.
        /// </summary>
        public double MaxDeflect { get; set; }

        /// <summary>
        /// Horizontal deflection, positive to the right.
        /// </summary>
        public double XCoord { get; set; }

        /// <summary>
        /// Vertical deflection, positive upwards.
        /// </summary>
        public double YCoord { get; set; }

        /// <summary>
        /// Brings a deflection further than <see cref="MaxDeflect"/> from the centre back onto that circle,
        /// keeping its direction.
        /// </summary>
        public void Calculate()
        {
            double distance = Math.Sqrt(XCoord * XCoord + YCoord * YCoord);
            if (distance > MaxDeflect)
            {
                XCoord *= MaxDeflect / distance;
                YCoord *= MaxDeflect / distance;
            }
        }

        /// <summary>
        /// Direction of the deflection in degrees, anticlockwise from the positive X axis.
        /// </summary>
        public double GetAngle()
        {
            return Math.Atan2(YCoord, XCoord) * 180.0 / Math.PI;
        }
    }
}
