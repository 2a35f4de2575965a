/*
 * Factory delegate building a manual back-off provider from initial and maximum periods.
 */
using System;

namespace CA.Core.Common
{
    public delegate IManualExponentialBackOffCoolDownPeriodProvider ManualExponentialBackOffCoolDownPeriodProviderHandler(TimeSpan initialCoolDownPeriod, TimeSpan maxPeriodLimit);
}
