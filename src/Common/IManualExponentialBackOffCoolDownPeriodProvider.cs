/*
 * Back-off whose period the caller advances with IncrementPeriod and restarts with Reset.
 */
using System;

namespace CA.Core.Common
{
    public interface IManualExponentialBackOffCoolDownPeriodProvider
    {
        TimeSpan CurrentCooldownPeriod { get; }
        void IncrementPeriod();
        void Reset();
    }
}
