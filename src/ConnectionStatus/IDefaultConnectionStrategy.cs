namespace CA.Core.ConnectionStatus
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Decides when a connection is ready to use, escalating on each failed start.
    /// </summary>
    public interface IDefaultConnectionStrategy
    {
        Task WaitUntilReadyAsync(TimeSpan timeout, CancellationToken ct);

        void ReportStartOkay();

        void ReportStartFailure();
    }
}
