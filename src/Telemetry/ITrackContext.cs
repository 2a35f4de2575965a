/*
 * Describes the product identity, instrumentation key and track id that the telemetry setup reads,
 * plus where fatal-exception counters live and how the enabled flag is persisted.
 */
namespace CA.Core.Telemetry
{
    public interface ITrackContext
    {
        string TrackIdRegPath { get; }

        bool IsEnabledByConfig { get; }

        string InstrumentationKey { get; }

        string TrackId { get; }

        string UserAgent { get; }
        
        string ProgramVersion { get; }

        string ProductVersion { get; }

        string ProductName { get; }

        string ProductSubName { get; }

        string CompanyName { get; }

        string OperatingSystem { get; }

        string FatalRegPath();

        void SetIsEnabledByConfig(bool isEnable);
    }
}
