using System;
using System.Collections.Generic;
using System.Linq;
using CA.Core.Metadata.PolygonIntersection.Private;
using JetBrains.Annotations;

namespace CA.Core.Metadata.PolygonIntersection
{
    /// <inheritdoc />
    public class PolygonClipper : IPolygonClipper
    {
        // scale factor is used here because we need to handle data with higher precision then integer.
        // Clipper works with integer, so setting a value of e.g. 1000000 means 0.000001 precision.
        private static readonly double ScaleFactor = 1000000;

        /// <inheritdoc />
        public bool AreIntersecting([NotNull] Polygon polygon1, [NotNull] Polygon polygon2)
        {
            // convert to clipper structure
            List<IntPoint> clipperPolygon1 = ConvertToClipperPolygon(polygon1);
            List<IntPoint> clipperPolygon2 = ConvertToClipperPolygon(polygon2);

            // only the existence of an intersection is checked, the resulting polygons are not used
            var intersectingPolygon = new List<List<IntPoint>>();
            
            var clipper = new Clipper();
            // Subject and clip roles do not change the result of an intersection test, so argument
            // order does not matter.
            clipper.AddPolygon(clipperPolygon1, PolyType.ptSubject);
            clipper.AddPolygon(clipperPolygon2, PolyType.ptClip);

            // Edges that only touch yield no area, so touching polygons may count as not
            // intersecting.
            return clipper.Execute(ClipType.ctIntersection, intersectingPolygon) && intersectingPolygon.Count > 0;
        }

        /// <inheritdoc />
        public double GetArea(Polygon polygon)
        {
            // Absolute value because the signed area is negative for one winding direction.
            return Math.Abs(Clipper.Area(ConvertToClipperPolygon(polygon))) / (ScaleFactor * ScaleFactor);
        }

        private static List<IntPoint> ConvertToClipperPolygon(Polygon polygon)
        {
            return polygon.Points
                .Select(point => new IntPoint((long)(point.X * ScaleFactor), (long)(point.Y * ScaleFactor)))
                .ToList();
        }
    }
}
