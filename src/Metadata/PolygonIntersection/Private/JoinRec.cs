/*
 * Holds two pairs of integer points, each pair tagged with its own polygon index.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class JoinRec
    {
        internal IntPoint pt1a;
        internal IntPoint pt1b;
        internal int poly1Idx;
        internal IntPoint pt2a;
        internal IntPoint pt2b;
        internal int poly2Idx;
    }
}
