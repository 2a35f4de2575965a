using System;
using System.Runtime.InteropServices;

namespace CA.Core.OS
{
    /// <summary>
    /// The Windows API calls of the OS helpers: domain join (netapi32), window messages and the
    /// system menu (user32), the console window (kernel32).
    /// </summary>
    internal static class NativeMethods
    {
        internal const uint MF_BYCOMMAND = 0x00000000;

        internal enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName,
        }

        internal enum SystemMenu : uint
        {
            SC_CLOSE = 0xF060,
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int NetGetJoinInformation(string server, out IntPtr domain, out NetJoinStatus status);

        [DllImport("netapi32.dll", SetLastError = true)]
        internal static extern int NetApiBufferFree(IntPtr buffer);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Nonzero on success.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern int PostMessageA(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        internal static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bRevert);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);
    }
}
