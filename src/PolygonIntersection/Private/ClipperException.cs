/*
 * Exception carrying only a description message; marked serializable like standard exceptions.
 */
using System;

namespace CA.Core.PolygonIntersection.Private
{
    [Serializable]
    public class ClipperException : Exception
    {
        public ClipperException(string description)
            : base(description)
        { }
    }
}
