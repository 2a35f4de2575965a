/*
 * Contract for telemetry settings: named Boolean values with a default, a user id that may read as
 * empty, and the enabled flag.
 */
using System;
namespace CA.Core.Telemetering.Private{
    public interface ITelemetryRegistryIO{
        Boolean GetBooleanValue(String valueName, Boolean defaultValue = false);
        String GetUserIdOrEmpty();
        void SetValue(String valueName, Boolean value);
        void SetUserId(String value);
        Boolean GetTelemetryEnabled();
        void SetTelemetryEnabled(Boolean value);
    }
}
