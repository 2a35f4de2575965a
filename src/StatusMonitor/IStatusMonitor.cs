/*
 * Declares a monitor with a Status and a StatusChanged event. RequestRefresh returns nothing,
 * while RefreshAsync yields a MonitorStatus; both RefreshAsync and WaitForOkAsync return tasks and
 * take a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.StatusMonitor
{
    public enum MonitorState { NotStarted, Running, Stopping }
    public enum MonitorStatus { Unknown, Ok, Error }

    public interface IStatusMonitor
    {
        public event EventHandler<MonitorStatusChangedEventArgs> StatusChanged;
        public MonitorStatus Status { get; }
        void RequestRefresh();
        Task<MonitorStatus> RefreshAsync(CancellationToken ct);
        Task WaitForOkAsync(CancellationToken ct);
    }
}
