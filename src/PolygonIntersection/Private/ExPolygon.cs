/*
 * Pairs one outer list of integer points with a list of hole point lists.
 */
using System.Collections.Generic;

namespace CA.Core.PolygonIntersection.Private
{
    internal struct ExPolygon
    {
        internal List<IntPoint> outer;
        internal List<List<IntPoint>> holes;
    }
}
