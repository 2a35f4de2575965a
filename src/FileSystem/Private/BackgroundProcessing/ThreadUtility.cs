/*
 * Switches the calling thread into background processing mode and returns a Scope that switches it
 * back and ends thread affinity. On failure it ends affinity at once and returns Scope.Empty.
 */
using System;
using System.Threading;

namespace CA.Core.FileSystem.Private.BackgroundProcessing
{
    class ThreadUtility
    {
        public const int ThreadModeBackgroundBegin = 0x00010000;
        public const int ThreadModeBackgroundEnd = 0x00020000;

        internal static Scope EnterBackgroundProcessingMode()
        {
            // Affinity keeps the managed thread on its OS thread while the mode is active; dispose
            // the scope on the thread that entered, because EndThreadAffinity applies to the
            // caller.
            Thread.BeginThreadAffinity();
            IntPtr threadHandle = NativeMethods.GetCurrentThread();
            if (!NativeMethods.SetThreadPriority(threadHandle, ThreadModeBackgroundBegin))
            {
                Thread.EndThreadAffinity();
                return Scope.Empty;
            }

            return Scope.Create(() =>
            {
                NativeMethods.SetThreadPriority(threadHandle, ThreadModeBackgroundEnd);
                Thread.EndThreadAffinity();
            });
        }
    }
}
