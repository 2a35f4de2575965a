/*
 * Static access to registry values by full key path, used by the telemetry classes for counters,
 * flags and the track id.
 */
namespace CA.Core.Telemetry.Private
{
    using Microsoft.Win32;

    internal static class TelemetryRegistryWrapper
    {
        public static object GetValue(string keyName, string valueName, object defaultValue)
        {
            // Registry.GetValue returns null when the key itself is missing, so the default also
            // covers that case, not just a missing value name.
            return Registry.GetValue(keyName, valueName, defaultValue) ?? defaultValue;
        }

        public static void SetValue(string keyName, string valueName, object value)
        {
            Registry.SetValue(keyName, valueName, value);
        }
    }
}
