/*
 * Option and state enumerations for the private polygon clipping code. Members without explicit
 * values are numbered from zero in declaration order, so reordering them changes their numeric
 * values.
 */
using System;

namespace CA.Core.PolygonIntersection.Private
{
    internal enum ClipType
    {
        ctIntersection,
        ctUnion,
        ctDifference,
        ctXor
    }

    internal enum Direction
    {
        dRightToLeft,
        dLeftToRight,
    }

    [Flags]
    internal enum EdgeSide
    {
        esNeither = 0,
        esLeft = 1,
        esRight = 2,
        /// <summary>
        /// esBoth equals esLeft | esRight (1 | 2 = 3); Protects follows the same layout.
        /// </summary>
        esBoth = 3
    }

    internal enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    }

    internal enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    }

    internal enum PolyType
    {
        ptSubject,
        ptClip
    }

    [Flags]
    internal enum Protects
    {
        ipNone = 0,
        ipLeft = 1,
        ipRight = 2,
        ipBoth = 3
    }
}
