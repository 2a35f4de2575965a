using System;
using System.Threading;

namespace CA.Core.IO.Private
{
  /// <summary>
  /// A utility object for working with threads.
  /// </summary>
  internal class ThreadUtility
  {
    // Thread priority mode 65536 and 131072 are available for OS versions Vista or higher.
    public const int ThreadModeBackgroundBegin = 0x00010000;
    /// <summary>
    /// Values passed to SetThreadPriority to begin and end background processing mode.
    /// </summary>
    public const int ThreadModeBackgroundEnd = 0x00020000;

    /// <summary>
    /// Enters a special mode to configure the operating system to process IO tasks in the background.
    /// This routine has no effect if the custom priority modes are not supported for the underlying OS version.
    /// </summary>
    /// <returns>A disposable object.</returns>
    internal static Scope EnterBackgroundProcessingMode()
    {
      if (!IsWindowsVistaOrHigher())
        return Scope.Empty;

      // Thread affinity keeps the managed thread on this OS thread, because the priority mode
      // applies to the native thread.
      Thread.BeginThreadAffinity();
      IntPtr threadHandle = NativeMethods.GetCurrentThread();

      // On failure affinity is released at once and an empty scope is returned, so callers always
      // dispose safely.
      if (NativeMethods.SetThreadPriority(threadHandle, ThreadModeBackgroundBegin))
      {
        return Scope.Create((() =>
                             {
                               // Must run on the same thread that entered the mode; the pseudo
                               // handle always means the current thread.
                               NativeMethods.SetThreadPriority(threadHandle, ThreadModeBackgroundEnd);
                               Thread.EndThreadAffinity();
                             }));
      }

      Thread.EndThreadAffinity();
      return Scope.Empty;
    }

    /// <summary>
    /// Determines whether current OS version is windowsvista or higher.
    /// </summary>
    /// <returns>true, if OS version is windowsvista or higher, false otherwise.</returns>
    private static bool IsWindowsVistaOrHigher()
    {
      OperatingSystem os = Environment.OSVersion;
      return os.Platform == PlatformID.Win32NT && os.Version >= new Version(6, 0);
    }
  }
}
