// Stand-in for the outside Telvonex.Telemetry.ITelemetryContext: what the program tells the telemetry
// instance about itself (key, ids, versions, limiter settings, extra processors).
using System;
using System.Collections.Generic;

namespace Telvonex.Telemetry
{
    public interface ITelemetryContext
    {
        string InstrumentationKey { get; }
        string TrackId { get; }
        string UserAgent { get; }
        string ProgramVersion { get; }
        string ProductVersion { get; }
        string OperatingSystem { get; }
        bool MessageLimiterActive { get; }
        int MessageLimiterMaxMessages { get; }
        TimeSpan MessageLimiterOvertimeSpan { get; }
        IDictionary<string, string> CustomProperties { get; }

        IExtendedTelemetryProcessor[] GetCustomExtendedTelemetryProcessor();
    }
}
