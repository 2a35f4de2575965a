/*
 * Pairs each telemetry getter with a setter, and adds name-based boolean access plus a list of
 * persistent value names per product type. Counters and the generation read back as int?, which
 * leaves room for an absent value apart from zero. GetBooleanValue's defaultValue is false unless
 * passed.
 */
using System.Collections.Generic;

namespace CA.Core.Telemetering;

public interface ITelemetryRegistryIO
{
    bool GetBooleanValue(string valueName, bool defaultValue = false);
    IReadOnlyCollection<string> GetPersistentValueNames(TelvonexProductType productType);
    string GetUserId();
    int? GetUserIdGeneration();
    string GetTrialUserId();
    int? GetChangeCountTrialUserId();
    int? GetChangeCountHardwareHashes();
    string[] GetHardwareHashes();
    bool GetTelemetryEnabled();

    void SetValue(string valueName, bool value);
    void SetUserId(string value);
    void SetUserIdGeneration(int value);
    void SetTrialUserId(string value);
    void SetChangeCountTrialUserId(int value);
    void SetChangeCountHardwareHashes(int value);
    void SetHardwareHashes(IEnumerable<string> values);
    void SetTelemetryEnabled(bool value);
}
