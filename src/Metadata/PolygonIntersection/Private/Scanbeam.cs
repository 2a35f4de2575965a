/*
 * Singly linked list node carrying one long Y value.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class Scanbeam
    {
        internal long Y;
        internal Scanbeam next;
    }
}
