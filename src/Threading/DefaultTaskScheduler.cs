/*
 * Replaces the process-wide default task scheduler by writing a private static field of
 * TaskScheduler through reflection. An instance records the default in place at construction and
 * restores it on Dispose. Since the field is static, the change affects every thread and all code
 * reading TaskScheduler.Default. Nested instances must be disposed in reverse order, or an
 * intermediate scheduler is left installed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading.Tasks;

namespace CA.Core.Threading
{
    /// <summary>
    /// Replaces the value of <see cref="TaskScheduler.Default"/> with a supplied scheduler and restores the previous one when disposed.
    /// </summary>
    public sealed class DefaultTaskScheduler : IDisposable
    {
        private TaskScheduler previousDefaultScheduler;

        public DefaultTaskScheduler(TaskScheduler taskScheduler)
        {
            // Read before the swap so Dispose can put it back.
            this.previousDefaultScheduler = TaskScheduler.Default;
            SetAsDefault(taskScheduler);
        }

        /// <summary>
        /// Read once when the type's static fields are initialized; SetAsDefault never updates it.
        /// </summary>
        private static readonly TaskScheduler SystemDefaultScheduler = TaskScheduler.Default;

        public static TaskScheduler SystemScheduler =>
            SystemDefaultScheduler;


        /// <summary>
        /// Live value, so it reflects any replacement made by SetAsDefault.
        /// </summary>
        public static TaskScheduler CurrentScheduler =>
            TaskScheduler.Default;


        [SuppressMessage("Reliability", "CA2001:Avoid calling problematic methods", Justification = "See class description")]
        public static void SetAsDefault(TaskScheduler taskScheduler)
        {
            // The field name is a private runtime detail; if the lookup finds nothing, the method
            // throws below rather than silently leaving the default unchanged.
            var info = typeof(TaskScheduler)
                .GetField("s_defaultTaskScheduler", BindingFlags.NonPublic | BindingFlags.Static);
            if (info != null)
            {
                // A null target is passed because the field is static.
                info.SetValue(null, taskScheduler);
                return;
            }
            throw new InvalidOperationException(
                "Failed to set default Task Scheduler, could not get a reference to the private s_defaultTaskScheduler, in order to set the default task scheduler.");
        }

        public void Dispose()
        {
            SetAsDefault(this.previousDefaultScheduler);
        }

    }
}
