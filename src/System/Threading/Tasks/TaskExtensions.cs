using System;
using Telvonex.Core.Logging;

namespace System.Threading.Tasks
{
    /// <summary>
    /// Provides value extensions to <see cref="Task"/>.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Gets the result or default value if there is an exception.
        /// </summary>
        /// <typeparam name="T">The type of <see cref="Task"/>.</typeparam>
        /// <param name="task">The <see cref="Task"/>.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The result or default.</returns>
        public static T ResultOrDefault<T>(this Task<T> task, T defaultValue = default(T))
        {
            // Task.Result blocks until the task finishes; a faulted or cancelled task yields the
            // default instead of throwing.
            try
            {
                return task.Result;
            }
            catch (AggregateException)
            {
                // Exceptions are swallowed without logging, so callers cannot tell a failure from
                // a real result equal to the default.
                return defaultValue;
            }
        }
    }
}
