/*
 * Singly linked node storing a Y value with left and right bound edges.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class LocalMinima
    {
        internal long Y;
        internal TEdge leftBound;
        internal TEdge rightBound;
        internal LocalMinima next;
    }
}
