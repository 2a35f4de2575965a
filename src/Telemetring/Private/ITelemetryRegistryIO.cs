/*
 * Declares a contract for reading and writing named values as int, bool, Guid, string or DateTime,
 * where only the int and bool getters take a caller-supplied fallback.
 */
using System;

namespace CA.Core.Telemetring.Private
{
    public interface ITelemetryRegistryIO
    {
        int GetInt32Value(string valueName, int defaultValue);
        bool GetBooleanValue(string valueName, bool defaultValue = false);
        /// <summary>
        /// Same as the overload above, but also takes a product type.
        /// </summary>
        bool GetBooleanValue(TelvonexProductType productType, string valueName, bool defaultValue = false);
        Guid GetGuidValue(string valueName);
        string GetStringValue(string valueName);
        /// <summary>
        /// The nullable return gives the getter a way to report no value.
        /// </summary>
        DateTime? GetDateTimeValue(string valueName);
        void SetValue(string valueName, bool value);
        void SetValue(string valueName, Guid value);
        void SetValue(string valueName, int value);
        void SetValue(string valueName, string value);
        void SetValue(string valueName, DateTime dateTime);
        bool IsKeySet(string key);
    }
}
