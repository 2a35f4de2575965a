using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CA.Core.Telemetering.ExceptionStatistics.Private
{
    /// <summary>
    /// Group of exceptions that should be tracked.
    /// Exceptions can be parsed in a, optionally, list of general exceptions to exclude.
    /// </summary>
    internal class ExceptionStatisticsGroup
    {
        /// <summary>
        /// The key uses the type as well as the problem id, so different types with colliding hash
        /// values stay apart.
        /// </summary>
        private readonly ConcurrentDictionary<(Type ExceptionType, int ProblemId), ExceptionStatistics> exceptionDictionary;
        private readonly IEnumerable<Type> excludedExceptionTypes;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionStatisticsGroup"/> class.
        /// </summary>
        /// <param name="category">The category of the telemetry.</param>
        /// <param name="groupId">Group id.</param>
        /// <param name="excludedExceptionTypes">List of exception types that should be excluded.</param>
        public ExceptionStatisticsGroup(TelemetryCategory category, string groupId, IEnumerable<Type> excludedExceptionTypes)
        {
            exceptionDictionary = new ConcurrentDictionary<(Type ExceptionType, int ProblemId), ExceptionStatistics>();
            Category = category;
            GroupId = groupId;
            this.excludedExceptionTypes = excludedExceptionTypes;
        }

        /// <summary>
        /// Gets the category of the exception group.
        /// </summary>
        public TelemetryCategory Category { get; }

        /// <summary>
        /// Gets the group id for the exception group.
        /// </summary>
        public string GroupId { get; }

        /// <summary>
        /// Gets the list of exception statistics in the exception group.
        /// </summary>
        public ICollection<ExceptionStatistics> Exceptions => exceptionDictionary.Values;

        /// <summary>
        /// Add exception statistic for exceptions that are not excluded.
        /// </summary>
        /// <param name="exception">Exception to add.</param>
        /// <param name="method">Parameter to know in what method the exception occured.</param>
        public void AddException(Exception exception, string method)
        {
            // Don't add excluded exceptions
            if (excludedExceptionTypes?.Contains(exception.GetType()) == true)
            {
                return;
            }

            var problemId = GetProblemId(exception);
            // The new entry is built even when the key already exists, and it is discarded in that
            // case.
            exceptionDictionary.AddOrUpdate(
                (exception.GetType(), problemId),
                new ExceptionStatistics(exception, problemId, method),
                (_, exc) => { exc.IncreaseCount(); return exc; });
        }

        /// <summary>
        /// Clears all the exceptions from exception dictionary.
        /// </summary>
        public void ClearExceptions()
        {
            exceptionDictionary.Clear();
        }

        /// <summary>
        /// Calculates the problemId. The problemId is an integer based
        /// on the exceptions type and the call stack.
        /// </summary>
        /// <param name="exception">The exception to calculate the problem id for.</param>
        /// <returns>Problem id for a certain exception as integer.</returns>
        public static int GetProblemId(Exception exception)
        {
            // A stable hash (System.HashCode is seeded per process), so one problem keeps its id across runs.
            var text = string.Concat(GetExceptionsAsFlatList(exception).Select(ex => ex.GetType().FullName + "\n" + ex.StackTrace + "\n"));
            return BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(text)), 0);
        }

        private static IEnumerable<Exception> GetExceptionsAsFlatList(Exception exception)
        {
            while (exception != null)
            {
                yield return exception;

                exception = exception.InnerException;
            }
        }
    }
}
