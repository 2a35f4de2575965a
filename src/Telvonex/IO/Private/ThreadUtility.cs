/*
 * Puts the current thread into a lowered I/O and memory priority mode and returns a Scope that
 * restores it on dispose. On systems older than Windows 6.0, or if setting the priority fails, it
 * returns Scope.Empty, so the caller can always dispose the result.
 */
namespace Telvonex.IO.Private
{
   using System;
   using System.Security.Permissions;
   using System.Threading;

   internal class ThreadUtility
   {
      public const Int32 ThreadModeBackgroundBegin = 0x00010000; // Lowers IO and memory priority.
      public const Int32 ThreadModeBackgroundEnd = 0x00020000; // Restores IO and memory priority.

      [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlThread)]
      internal static Scope EnterBackgroundProcessingMode()
      {
         if (IsWindowsVistaOrHigher() == false)
            return Scope.Empty;

         // Thread affinity is entered first so the managed thread stays on this OS thread while
         // the priority mode is in effect. The returned scope must be disposed on this same
         // thread, because EndThreadAffinity has to be called there.
         Thread.BeginThreadAffinity();
         var threadHandle = NativeMethods.GetCurrentThread();
         var success = NativeMethods.SetThreadPriority(threadHandle, ThreadModeBackgroundBegin);
         if (success == false)
         {
            // Affinity is released on failure, because the returned Empty scope will not release
            // it.
            Thread.EndThreadAffinity();
            return Scope.Empty;
         }

         return Scope.Create(() =>
                             {
                                NativeMethods.SetThreadPriority(threadHandle, ThreadModeBackgroundEnd);
                                Thread.EndThreadAffinity();
                             });
      }
      
      private static Boolean IsWindowsVistaOrHigher()
      {
         var osInfo = Environment.OSVersion;
         return osInfo.Platform == PlatformID.Win32NT && osInfo.Version >= new Version(6, 0);
      }
   }
}
