/*
 * Singly linked node that holds two edges and one integer point.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class IntersectNode
    {
        internal TEdge edge1;
        internal TEdge edge2;
        internal IntPoint pt;
        internal IntersectNode next;
    }
}
