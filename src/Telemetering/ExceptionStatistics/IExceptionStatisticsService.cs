/*
 * Telemetry source contract: groups are registered per category, optionally excluding exception
 * types, then exceptions are recorded by group id and mapped to integer problem ids.
 */
using System;
using System.Collections.Generic;

namespace CA.Core.Telemetering.ExceptionStatistics
{
    public interface IExceptionStatisticsService : ITelemetrySource
    {
        void AddGroup(TelemetryCategory category, string groupId, IEnumerable<Type> excludedExceptions = null);

        void AddException(string groupId, Exception exception, string method = null);

        int GetExceptionProblemId(Exception exception);
    }
}
