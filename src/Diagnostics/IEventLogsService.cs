namespace CA.Core.Diagnostics
{
    using System.Threading.Tasks;

    /// <summary>
    /// Backs up the Windows Application and System event logs.
    /// </summary>
    public interface IEventLogsService
    {
        void BackupEventLogs(string backupPath);

        Task<bool> BackupEventLogsAsync(string backupPath);

        string CreateTemporaryDirectory();

        void DeleteTemporaryDirectory(string temporaryDirectory);
    }
}
