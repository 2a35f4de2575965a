/*
 * Record pairing one edge with a saved integer index.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class HorzJoinRec
    {
        internal TEdge edge;
        internal int savedIdx;
    }
}
