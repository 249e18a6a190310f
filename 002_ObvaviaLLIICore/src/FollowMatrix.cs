namespace Obvavia.LLII_Core
{
    /// <summary>
    /// The 2x2 matrix (A B / C D) a motion card is calibrated with for following (FCAL, ABCD): it turns X and Y moves of
    /// the followed card into moves of this card. Z is followed one to one.
    /// </summary>
    public struct FollowMatrix
    {
        public double A;
        public double B;
        public double C;
        public double D;

        /// <summary>
        /// The matrix that leaves X and Y as they are.
        /// </summary>
        public static FollowMatrix Identity
        {
            get { return new FollowMatrix { A = 1, D = 1 }; }
        }

        /// <summary>
        /// The inverse matrix; the identity if this one has none.
        /// </summary>
        public FollowMatrix Inverse
        {
            get
            {
                double det = A * D - B * C;
                if (det == 0)
                {
                    return Identity;
                }
                return new FollowMatrix { A = D / det, B = -B / det, C = -C / det, D = A / det };
            }
        }

        /// <summary>
        /// The position with X and Y turned by the matrix.
        /// </summary>
        public Position Apply(Position p)
        {
            return new Position { X = A * p.X + B * p.Y, Y = C * p.X + D * p.Y, Z = p.Z };
        }
    }
}
