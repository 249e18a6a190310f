namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A position of the three axes of a motion card.
    /// </summary>
    public struct Position
    {
        public double X;
        public double Y;
        public double Z;

        public static bool operator ==(Position a, Position b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }

        public static bool operator !=(Position a, Position b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Position && this == (Position)obj;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() << 7) ^ (Z.GetHashCode() << 14);
        }

        /// <summary>
        /// The axes as an array { X, Y, Z }.
        /// </summary>
        public double[] ToArray()
        {
            return new double[] { X, Y, Z };
        }
    }

    public static class PositionExtensionMethods
    {
        /// <summary>
        /// The first three values as the X, Y and Z of a position.
        /// </summary>
        public static Position ToPosition(this double[] values)
        {
            return new Position { X = values[0], Y = values[1], Z = values[2] };
        }
    }
}
