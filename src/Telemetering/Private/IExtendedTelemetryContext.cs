/*
 * Internal read-only view of user id, trial user id and hardware hash data, where counts and
 * generations may be absent.
 */
namespace CA.Core.Telemetering.Private
{
    internal interface IExtendedTelemetryContext
    {
        string UserId { get; }

        int? UserIdGeneration { get; }

        string TrialUserId { get; }

        int? TrialUserIdChanges { get; }

        int? HardwareHashCount { get; }

        int? HardwareHashChanges { get; }
    }
}
