/*
 * Factory delegate building an automatic back-off provider from initial and maximum periods.
 */
using System;

namespace CA.Core.Common
{
    public delegate IAutomaticExponentialBackOffCoolDownPeriodProvider AutomaticExponentialBackOffCoolDownPeriodProviderHandler(TimeSpan initialCooldownPeriod, TimeSpan maxCooldownLimit);
}
