/*
 * Record grouping an OutPt chain and bottom points with an index, a hole flag, links to other
 * records and side flags.
 */
namespace CA.Core.Metadata.PolygonIntersection.Private
{
    internal class OutRec
    {
        internal int idx;
        internal bool isHole;
        internal OutRec FirstLeft;
        internal OutRec AppendLink;
        internal OutPt pts;
        internal OutPt bottomPt;
        internal OutPt bottomFlag;
        internal EdgeSide sides;
    }
}
