namespace CA.Core.Diagnostics
{
    using System;

    /// <summary>
    /// The event-log calls of the Windows API, behind an interface so they can be replaced.
    /// </summary>
    public interface INativeMethods
    {
        IntPtr OpenEventLog(string serverName, string sourceLogName);

        bool CloseEventLog(IntPtr eventLogHandle);

        bool BackupEventLog(IntPtr eventLogHandle, string backupFile);
    }
}
