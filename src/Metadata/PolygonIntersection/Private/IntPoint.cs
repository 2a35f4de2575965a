/*
 * Integer X/Y pair; PolygonClipper builds each one by multiplying double coordinates by 1000000
 * and truncating to long.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal struct IntPoint
    {
        internal IntPoint(long X, long Y)
        {
            this.X = X;
            this.Y = Y;
        }

        internal IntPoint(IntPoint pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        internal long X;
        internal long Y;
    }
}
