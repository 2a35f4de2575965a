namespace CA.Core.Threading
{
    using System;
    using System.Threading;

    /// <summary>Base for classes with cancel and timeout features.</summary>
    public class Waitable
    {
        /// <summary>The locker for set or wait.</summary>
        private readonly object syncRoot = new object();

        /// <summary>Gets or sets a value indicating whether the result is set for waitable instance.</summary>
        protected bool ResultIsSet { get; set; }

        /// <summary>Gets the locker for synchronized get or set.</summary>
        protected object SyncRoot
        {
            get { return this.syncRoot; }
        }

        /// <summary>Waits for the varialble to be set or for a timeout.</summary>
        /// <param name="timeout">The time to wait.</param>
        /// <returns>True if varialble is set, false if timeout is exceeded.</returns>
        public bool Wait(TimeSpan timeout)
        {
            // Fractional milliseconds are truncated; values above int.MaxValue overflow the cast.
            return this.Wait((int)timeout.TotalMilliseconds);
        }

        /// <summary>Waits for the varialble to be set or for a timeout.</summary>
        /// <param name="millisecondsTimeout">The time to wait.</param>
        /// <returns>True if varialble is set, false if timeout is exceeded.</returns>
        public bool Wait(int millisecondsTimeout)
        {
            lock (this.syncRoot)
            {
                // The loop guards against waking without the result being set, but every wake-up
                // restarts the full timeout, so the total wait can exceed it.
                while (!this.ResultIsSet)
                {
                    // Setters must set ResultIsSet and pulse SyncRoot while holding it, or a
                    // waiter is not woken.
                    if (!Monitor.Wait(this.syncRoot, millisecondsTimeout))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
