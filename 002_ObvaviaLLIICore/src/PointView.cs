namespace Obvavia.LLII_Core
{
    /// <summary>
    /// A point shown in a card's point list, e.g. the place where a card stopped following.
    /// </summary>
    public class PointView
    {
        /// <summary>
        /// The name shown for the point.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The category the point is listed under.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// The grade the user gave the point.
        /// </summary>
        public Grade Grade { get; set; }

        /// <summary>
        /// X in microns.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y in microns.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Z in microns.
        /// </summary>
        public double Z { get; set; }

        /// <summary>
        /// The position in the card's raw units.
        /// </summary>
        public Position Raw { get; set; }

        /// <summary>
        /// How the point is kept.
        /// </summary>
        public PointStyle Style { get; set; }
    }

    /// <summary>
    /// How a point is kept.
    /// </summary>
    public enum PointStyle
    {
        /// <summary>
        /// A fixed point, recorded by the program.
        /// </summary>
        Fix
    }

    /// <summary>
    /// The grade of a point.
    /// </summary>
    public enum Grade
    {
        /// <summary>
        /// Not graded.
        /// </summary>
        None
    }
}
