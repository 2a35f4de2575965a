namespace CA.Core.ConnectionStatus
{
    using System;
    using System.Collections.Generic;
    using CA.Core.StatusMonitor;

    /// <summary>Event arguments to notify that a list of connection monitors has been added.</summary>
    public class MonitorEventArgs : EventArgs
    {
        /// <summary>Constructs a monitor opened event argument.</summary>
        /// <param name="monitors">monitors to be reflected in the event rguments.</param>
        public MonitorEventArgs(IList<IStatusMonitor> monitors)
        {
            // The list is stored by reference, so later changes by the sender are visible to
            // handlers.
            Monitors = monitors;
        }

        /// <summary>Gets or sets the monitor associated with the event.</summary>
        public IList<IStatusMonitor> Monitors { get; private set; }
    }
}
