using System;

namespace CA.Core.StatusMonitor
{
    /// <summary>
    /// Event args for handling <see cref="MonitorStatus"/> change events.
    /// </summary>
    public class MonitorStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor; the args are immutable.
        /// </summary>
        private readonly MonitorStatus status;

        /// <summary>
        /// Create instance of <see cref="MonitorStatusChangedEventArgs"/> for the given <paramref name="status"/>.
        /// </summary>
        /// <param name="status">Monitor status.</param>
        public MonitorStatusChangedEventArgs(MonitorStatus status)
        {
            this.status = status;
        }

        /// <summary>
        /// Gets the monitor status.
        /// </summary>
        public MonitorStatus Status => status;
    }
}
