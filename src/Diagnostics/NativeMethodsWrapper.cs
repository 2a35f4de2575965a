namespace CA.Core.Diagnostics
{
    using System;
    using System.Security;
    using System.Security.Permissions;

    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Native methods wrapper
    /// </summary>
    public class NativeMethodsWrapper : INativeMethods
    {
        /// <summary>
        /// Opens the event log.
        /// </summary>
        /// <param name="serverName">The server name.</param>
        /// <param name="sourceLogName">The source name.</param>
        /// <returns>Returns a pointer to the handle of the event log.</returns>
        public IntPtr OpenEventLog(string serverName, string sourceLogName)
        {
            // Returns IntPtr.Zero when the log cannot be opened. Callers must test for it.
            return NativeMethods.OpenEventLog(serverName, sourceLogName);
        }

        /// <summary>
        /// Closes the event log.
        /// </summary>
        /// <param name="eventLogHandle">The handle of the event log.</param>
        /// <returns>Return true if the operation completes successfully</returns>
        public bool CloseEventLog(IntPtr eventLogHandle)
        {
            // Every handle from OpenEventLog must be released here exactly once.
            return NativeMethods.CloseEventLog(eventLogHandle);
        }

        /// <summary>
        /// Save the specified event log to a backup file. The backup file format is the same as that used by the <b>EventLog.Save</b> method.
        /// </summary>
        /// <param name="eventLogHandle">The event log handle.</param>
        /// <param name="backupFile">Backup file.</param>
        /// <returns>Return true if the operation completes successfully</returns>
        public bool BackupEventLog(IntPtr eventLogHandle, string backupFile)
        {
            // The target file should not already exist. Callers receive only the boolean result.
            return NativeMethods.BackupEventLog(eventLogHandle, backupFile);
        }
    }
}
