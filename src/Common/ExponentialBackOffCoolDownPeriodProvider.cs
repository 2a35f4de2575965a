using System;

namespace CA.Core.Common
{
    /// <summary>
    /// Creates a provider of exponential back off cooldown times.
    /// </summary>
    public delegate IExponentialBackOffCoolDownPeriodProvider ExponentialBackOffCoolDownPeriodProviderHandler(TimeSpan initialCoolDownPeriod, TimeSpan maxPeriodLimit);

    /// <summary>
    /// Contract to fetch and update exponential back off cooldown times.
    /// </summary>
    public interface IExponentialBackOffCoolDownPeriodProvider
    {
        /// <summary>
        /// Getter for the current cooldown period.
        /// </summary>
        TimeSpan CurrentCooldownPeriod { get; }

        /// <summary>
        /// Increment cooldownPeriod by calling this method.
        /// </summary>
        void IncrementPeriod();

        /// <summary>
        /// Reset cooldownPeriod to the initialCooldownPeriod
        /// </summary>
        void Reset();
    }

    internal class ExponentialBackOffCoolDownPeriodProvider : IExponentialBackOffCoolDownPeriodProvider, IManualExponentialBackOffCoolDownPeriodProvider
    {
        /// <summary>
        /// The period doubles after each failure past the first.
        /// </summary>
        private const int MultiplicationFactor = 2;
            
        /// <summary>
        /// Initialize with cooldown parameters. The cooldown period starts at
        /// the initialized value.
        /// </summary>
        /// <param name="initialCoolDownPeriod">
        /// The starting point for the function.
        /// </param>
        /// <param name="maxPeriodLimit">
        /// Maximum cooldown period cannot cross this limit.
        /// </param>
        public ExponentialBackOffCoolDownPeriodProvider(TimeSpan initialCoolDownPeriod, TimeSpan maxPeriodLimit)
        {
            this.initialCoolDownPeriod = initialCoolDownPeriod;
            this.maxPeriodLimit = maxPeriodLimit;
            // The period starts at the initial value and is not clamped to the limit until the
            // first doubling.
            this.currentCoolDownPeriod = initialCoolDownPeriod;
        }

        /// <summary>
        /// Value of current Cooldown Period.
        /// </summary>
        public TimeSpan CurrentCooldownPeriod => this.currentCoolDownPeriod;

        /// <summary>
        /// Increments the cooldown period by updating the cooldownpreiod value to
        /// 2 * cooldownPeriod.
        /// </summary>
        public void IncrementPeriod()
        {
            // The first increment after construction or Reset leaves the period unchanged, so the
            // initial period is used twice before doubling starts. Example with 1 s initial and 10
            // s limit: 1, 1, 2, 4, 8, 10, 10.
            if (this.firstPeriod)
            {
                this.firstPeriod = false;
            }
            else
            {
                // The product is capped at maxPeriodLimit, so once it reaches the limit it stays
                // there. If the initial period already exceeds the limit, the first doubling drops
                // it to the limit.
                this.currentCoolDownPeriod =  TimeSpan.FromSeconds(Math.Min( ExponentialBackOffCoolDownPeriodProvider.MultiplicationFactor * this.currentCoolDownPeriod.TotalSeconds, this.maxPeriodLimit.TotalSeconds));
            }
        }

        /// <summary>
        /// Resets the cooldown period to the boot up value.
        /// </summary>
        public void Reset()
        {
            // Restoring firstPeriod keeps the repeated initial period after a reset the same as
            // after construction.
            this.firstPeriod = true;
            this.currentCoolDownPeriod = this.initialCoolDownPeriod;
        }

        private readonly TimeSpan initialCoolDownPeriod;

        private readonly TimeSpan maxPeriodLimit;

        private TimeSpan currentCoolDownPeriod;

        private bool firstPeriod = true;
    }
}
