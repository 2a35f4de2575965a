/*
 * Contract for testing two polygons for overlap and measuring a polygon's area.
 */
using CA.Core.Metadata;

namespace CA.Core.PolygonIntersection
{
    public interface IPolygonClipper
    {       
        bool AreIntersecting(Polygon polygon1, Polygon polygon2);

        double GetArea(Polygon polygon);
    }
}
