/*
 * An exception type that carries only a message and is marked serializable.
 */
using System;
namespace CA.Core.Metadata.PolygonIntersection.Private
{
  [Serializable]
  public class ClipperException : Exception
  {
    public ClipperException(string description) : base(description)
    {
    }
  }
}
