using Telvonex.Core.DependencyInjection;
using CA.Core.Diagnostics;
using CA.Core.Telemetering.ExceptionStatistics.Private;
using CA.Core.Telemetering.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Telemetering.ExceptionStatistics
{
    /// <summary>
    /// Service for collecting statistics for different exceptions.
    /// The service is thread safe.
    /// </summary>
    [SingleInstance]
    public class ExceptionStatisticsService : IExceptionStatisticsService, ITelemetrySource
    {
        /// <summary>
        /// This serialises AddException calls. Reading and clearing the telemetry does not take
        /// this lock.
        /// </summary>
        private readonly object syncObject = new object();

        private readonly ConcurrentDictionary<string, ExceptionStatisticsGroup> exceptionGroups = new ConcurrentDictionary<string, ExceptionStatisticsGroup>();

        /// <summary>
        /// Indicates if telemetry will be send before the application closes.
        /// </summary>
        public bool SendTelemetryBeforeClosing => true;

        /// <summary>
        /// Add a group of exceptions that you want hold statistics for. Exceptions are none specific
        /// List of exceptions to exclude from the group can be passed.
        /// </summary>
        /// <param name="category">The category of the telemetry.</param>
        /// <param name="groupId">Exception id.</param>
        /// <param name="excludedExceptions">Exclude exceptions from the group.</param>
        public void AddGroup(TelemetryCategory category, string groupId, IEnumerable<Type> excludedExceptions = null)
        {
            // If the group id is already registered, the first registration is kept and the new
            // category and exclusions are silently ignored.
            exceptionGroups.TryAdd(groupId, new ExceptionStatisticsGroup(category, groupId, excludedExceptions));
        }

        /// <summary>
        /// Add an exception to one of the groups.
        /// </summary>
        /// <param name="groupId">Group id.</param>
        /// <param name="exception">Exception to add.</param>
        /// <param name="method">Parameter to know in what method the exception occured.</param>
        public void AddException(string groupId, Exception exception, string method = null)
        {
            // Null exceptions and unknown group ids are dropped silently, never reported as
            // errors.
            if (exception == null)
                return;

            lock (syncObject)
            {
                if (!exceptionGroups.TryGetValue(groupId, out var group))
                {
                    return;
                }

                // The exception is cleaned before it is grouped, so the problem id and stack trace
                // come from the cleaned exception.
                group.AddException(exception.CleanUp(), method);
            }
        }

        /// <summary>
        /// Gets problem id for the exception.
        /// </summary>
        /// <param name="exception">The exception to calculate the problem id for.</param>
        /// <returns>The problem id for the exception.</returns>
        public int GetExceptionProblemId(Exception exception)
        {
            // The same id that grouping uses, so callers can match their reports against the
            // statistics sent.
            return ExceptionStatisticsGroup.GetProblemId(exception.CleanUp());
        }

        /// <summary>
        /// Gets the list of telemetry records.
        /// </summary>
        /// <param name="ct">A cancellation token.</param>
        /// <returns>Complete enumerable list.</returns>
        public Task<IEnumerable<TelemetryRecord>> GetTelemetryAsync(CancellationToken ct)
        {
            var records = new List<TelemetryRecord>();
            if (exceptionGroups.IsEmpty)
            {
                return Task.FromResult<IEnumerable<TelemetryRecord>>(records);
            }

            lock (syncObject)
            {
                foreach (var statisticsGroup in exceptionGroups.Values)
                {
                    records.AddRange(GetTelemetryRecordsForGroup(statisticsGroup));

                    statisticsGroup.ClearExceptions();
                }
            }

            return Task.FromResult<IEnumerable<TelemetryRecord>>(records);
        }

        private static IEnumerable<TelemetryRecord> GetTelemetryRecordsForGroup(ExceptionStatisticsGroup statisticsGroup)
        {
            // Each distinct exception type and problem id pair gives one record, carrying its
            // occurrence count. The message comes from the innermost exception.
            return statisticsGroup.Exceptions.Select(exceptionStatistics => new TelemetryRecord
            {
                Category = statisticsGroup.Category,
                Label = "ExceptionGroupStatistics",
                Properties = new TelemetryProperties
                    {
                        { TelemetryProperty.ExceptionGroupId, statisticsGroup.GroupId.ToString(CultureInfo.InvariantCulture) },
                        { TelemetryProperty.ExceptionGroupExceptionMethod, exceptionStatistics.Method },
                        { TelemetryProperty.ExceptionGroupExceptionName, exceptionStatistics.Exception.GetType().FullName },
                        { TelemetryProperty.ExceptionGroupExceptionProblemId, exceptionStatistics.ProblemId.ToString(CultureInfo.InvariantCulture) },
                        { TelemetryProperty.ExceptionGroupExceptionStackTrace, exceptionStatistics.StackTrace },
                        { TelemetryProperty.ExceptionGroupExceptionMessage, exceptionStatistics.Exception.GetBaseException().Message },
                        { TelemetryProperty.ExceptionGroupExceptionOccurences, exceptionStatistics.Occurrences.ToString(CultureInfo.InvariantCulture) },
                    }
            });
        }
    }
}
