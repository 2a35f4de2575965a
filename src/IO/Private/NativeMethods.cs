using System;
using System.Runtime.InteropServices;

namespace CA.Core.IO.Private
{
  /// <summary>
  /// kernel32 calls used by <see cref="ThreadUtility"/> (Windows only).
  /// </summary>
  internal static class NativeMethods
  {
    /// <summary>
    /// A pseudo handle that always means the calling thread; it needs no closing.
    /// </summary>
    [DllImport("kernel32.dll")]
    internal static extern IntPtr GetCurrentThread();

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool SetThreadPriority(IntPtr hThread, int nPriority);
  }
}
