/*
 * Supplies the current UTC time through an interface rather than a static clock.
 */
using System;

namespace CA.Core.Time
{
    public interface IDateTimeWrapper
    {
        DateTime UtcNow { get; }
    }
}
