namespace CA.Core.Diagnostics
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using CA.Core.RegistryAccess;

    using Telvonex.Core.Contracts;
    using Telvonex.Core.Logging;

    /// <summary>
    /// Backup event logs
    /// </summary>
    public class EventLogsService : IEventLogsService
    {
        private const string AppEventFileName = "AppEvent.Evt";
        private const string AppEventKeyName = "Application";
        private const string SysEventFileName = "SysEvent.Evt";
        private const string SystemEventKeyName = "System";
        private readonly INativeMethods nativeMethodsWrapper;
        private readonly ITemporaryDirectoryService temporaryDirectoryService;

        /// <summary>
        /// Creates a new instance of the <see cref="EventLogsService"/> class.
        /// </summary>
        public EventLogsService()
            : this(new NativeMethodsWrapper(), new TemporaryDirectoryService())
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="EventLogsService"/> class.
        /// </summary>
        /// <param name="nativeMethodsWrapper">The native methods wrapper</param>
        /// <param name="temporaryDirectoryService">The temporary directory service</param>
        public EventLogsService(INativeMethods nativeMethodsWrapper, ITemporaryDirectoryService temporaryDirectoryService)
        {
            // Only the native wrapper is checked here. A null directory service fails only when a
            // temporary-directory method is called.
            Parameter.RequiresNotNull(nativeMethodsWrapper);
            this.nativeMethodsWrapper = nativeMethodsWrapper;
            this.temporaryDirectoryService = temporaryDirectoryService;
        }

        /// <summary>
        /// Save windows Application and System event logs to the specified location
        /// </summary>
        /// <param name="backupPath">Event logs backup path</param>
        public void BackupEventLogs(string backupPath)
        {
            Parameter.RequiresNotNull(backupPath);
            Log.Info("Backing up event logs: {0}", backupPath);
            // Application is backed up before System. If Application fails, the exception stops
            // the System backup as well.
            BackupEventLog(AppEventKeyName, AppEventFileName, backupPath);
            BackupEventLog(SystemEventKeyName, SysEventFileName, backupPath);
        }

        /// <summary>
        /// Save windows event logs to the specified location
        /// </summary>
        /// <param name="backupPath">Event logs backup path</param>
        /// <returns>True if the operation completes successfully</returns>
        public Task<bool> BackupEventLogsAsync(string backupPath)
        {
            // LongRunning keeps the blocking native calls off the shared thread pool. Then runs
            // only on success, and ContinueWith turns any fault into a bool result.
            return Task.Factory.StartNew(() => BackupEventLogs(backupPath), TaskCreationOptions.LongRunning)
                    .Then(() =>
                    {
                        Log.Info("Backing up event logs done.");
                        return true;
                    })
                    .ContinueWith(e => ParseResult(e)); // Implicit conversion from Task<bool> to Task
        }

        /// <summary>
        /// Creates a temporary directory with the current user as rules
        /// </summary>
        /// <returns>The temporary Directory path.</returns>
        public string CreateTemporaryDirectory()
        {
            return temporaryDirectoryService.CreateTemporaryDirectory();
        }

        /// <summary>
        /// Deletes the temporary directory.
        /// </summary>
        /// <param name="temporaryDirectory">The directory path.</param>
        public void DeleteTemporaryDirectory(string temporaryDirectory)
        {
            temporaryDirectoryService.DeleteDirectory(temporaryDirectory);
        }

        private void BackupEventLog(string eventLogKeyName, string outputFileName, string backupPath)
        {
            // A null server name opens the log on the local machine.
            var eventLogHandle = nativeMethodsWrapper.OpenEventLog(null, eventLogKeyName);
            if (eventLogHandle != IntPtr.Zero)
            {
                // A failed copy becomes an IOException, which ParseResult maps to false. If this
                // call throws, the handle is not closed.
                var backedUp = nativeMethodsWrapper.BackupEventLog(eventLogHandle, Path.Combine(backupPath, outputFileName));
                nativeMethodsWrapper.CloseEventLog(eventLogHandle);
                if (!backedUp)
                {
                    throw new IOException("Unable to back up event log.");
                }
            }
            else
            {
                // IOException is one of the types ParseResult maps to false, so a log that cannot
                // be opened yields false instead of faulting the task.
                throw new IOException("Unable to open event Log.");
            }
        }

        /// <summary>
        /// Returns false for expected I/O, access and state errors. Any other fault is rethrown,
        /// which faults the returned task.
        /// </summary>
        private static bool ParseResult(Task task)
        {
            if (task.IsFaulted && task.Exception != null)
            {
                // Flatten unwraps nested AggregateExceptions so the type test below sees the real
                // error.
                var ex = task.Exception.Flatten().InnerException;
                Log.Error("Backing up event logs failed: {0}", ex);
                if (ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException)
                {
                    return false;
                }

                // "throw ex" resets the stack trace of the original exception.
                throw ex;
            }
            else
            {
                Log.Info("Backing up event logs done.");
            }

            return true;
        }
    }
}
