namespace CA.Core.Diagnostics
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Windows API calls of the diagnostics: event-log backup (advapi32) and GUI handle counts (user32).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr OpenEventLog(string lpUNCServerName, string lpSourceName);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseEventLog(IntPtr hEventLog);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool BackupEventLog(IntPtr hEventLog, string backupFile);

        /// <summary>
        /// uiFlags 0 counts the GDI objects of the process, 1 its USER objects.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern int GetGuiResources(IntPtr hProcess, int uiFlags);
    }
}
