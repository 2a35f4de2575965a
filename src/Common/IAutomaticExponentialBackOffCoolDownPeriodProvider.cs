/*
 * Returns the next cooldown period, computed from the current UTC time passed in.
 */
using System;

namespace CA.Core.Common
{
    public interface IAutomaticExponentialBackOffCoolDownPeriodProvider
    {
        TimeSpan GetNextCooldownPeriod(DateTime utcNow);
    }
}
