using System.Collections.Generic;

namespace CA.Core.Metadata
{
    /// <summary>
    /// Polygon.
    /// </summary>
    public class Polygon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Polygon"/> class.
        /// </summary>
        public Polygon()
        {
            Points = new List<Point>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Polygon"/> class, using existing points.
        /// </summary>
        /// <param name="points">The points.</param>
        public Polygon(IList<Point> points)
        {
            // The list is stored as given, not copied, so later changes by the caller show through
            // Points.
            Points = points;
        }

        /// <summary>
        /// Gets the polygon points.
        /// </summary>
        public IList<Point> Points { get; private set; }
    }
}
