using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Logging;
using CA.Core.Metadata;
using Clipper2Lib;

namespace CA.Core.PolygonIntersection.Private
{
    /// <summary>
    /// Responsible for clipping two shapes together using the Clipper2 library.
    /// </summary>
    public class PolygonClipper : IPolygonClipper
    {
        /// <summary>
        /// Clipper works on integers, so coordinates are scaled by a million; 0.1234567 becomes
        /// 123456, losing digits beyond the sixth decimal.
        /// </summary>
        private static readonly double ScaleFactor = 1e6;

        /// <summary>
        /// Checks if the two polygons are intersecting.
        /// </summary>
        /// <param name="polygon1">A polygon to clip.</param>
        /// <param name="polygon2">A second polygon to clip.</param>
        /// <returns>True if the polygons intersect, false if they do not.</returns>
        public bool AreIntersecting(Polygon polygon1, Polygon polygon2)
        {
            var subject = ConvertToClipperPolygon(polygon1);
            var clip = ConvertToClipperPolygon(polygon2);

            // Polygons that only touch at an edge or point produce no solution and so count as
            // not intersecting.
            var solutionPolygons = Clipper.Intersect(new Paths64 { subject }, new Paths64 { clip }, FillRule.EvenOdd);

            // An empty solution means there is no intersection.
            return solutionPolygons.Count > 0;
        }

        /// <summary>
        /// Determines the area of a given polygon.
        /// </summary>
        /// <param name="polygon">The polygon to determin the area of.</param>
        /// <returns>The area of the polygon.</returns>
        public double GetArea(Polygon polygon)
        {
            // Clipper's signed area depends on winding order; taking the absolute value makes
            // clockwise and counter-clockwise polygons agree. The area is taken at the same scale as
            // the intersection test and scaled back.
            return Math.Abs(Clipper.Area(ConvertToClipperPolygon(polygon))) / (ScaleFactor * ScaleFactor);
        }

        private static Path64 ConvertToClipperPolygon(Polygon polygon)
        {
            var convertPoint = new Func<Point, Point64>(
                point => new Point64(
                    (long)(point.X * ScaleFactor),
                    (long)(point.Y * ScaleFactor)));

            // Casting to long truncates toward zero rather than rounding.
            return new Path64(polygon.Points.Select(convertPoint));
        }
    }
}
