/*
 * Doubly linked point node with next and prev links and an index.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class OutPt
    {
        internal int idx;
        internal IntPoint pt;
        internal OutPt next;
        internal OutPt prev;
    }
}
