/*
 * Carries a MonitorStatus as event data; the status is set once at construction and only read
 * afterwards.
 */
using System;

namespace CA.Core.ConnectionStatus
{
    public class MonitorStatusChangedEventArgs : EventArgs
    {
        private readonly MonitorStatus status;

        public MonitorStatusChangedEventArgs(MonitorStatus status)
        {
            this.status = status;
        }

        public MonitorStatus Status
        {
            get
            {
                return status;
            }
        }
    }
}
