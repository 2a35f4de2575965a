/*
 * Builds telemetry property sets as lazy sequences of tuples that callers extend by appending and
 * finally flatten into a string dictionary keyed by each property's name. Appending never replaces
 * an entry with the same key, so a property added twice makes ToDictionary throw.
 */
using Telvonex.Core.Logging;
using CA.Core.FeatureToggling;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CA.Core.Telemetering.Extensions
{
    internal static class TelemetryPropertiesExtensions
    {
        public static IEnumerable<(TelemetryProperty, TelemetryPropertyValue)> AsTuple(
            this IEnumerable<KeyValuePair<TelemetryProperty, TelemetryPropertyValue>> properties) =>
            properties.Select(x => (x.Key, x.Value));

        public static IEnumerable<(TelemetryProperty, TelemetryPropertyValue)> With(
            this IEnumerable<(TelemetryProperty, TelemetryPropertyValue)> properties,
            TelemetryProperty property, TelemetryPropertyValue value) =>
            properties.Append((property, value));

        public static IEnumerable<(TelemetryProperty, TelemetryPropertyValue)> WithUserInfo(this IEnumerable<(TelemetryProperty, TelemetryPropertyValue)> properties)
        {
            // While the SendUserTelemetry development feature is off, the sequence comes back
            // unchanged and no machine or user name is added.
            if (!DevelopmentFeatures.SendUserTelemetry)
                return properties;

            // Environment.MachineName is read eagerly as an argument, so a failure is caught here,
            // logged at debug level, and the user name is still appended.
            try
            {
                properties = properties.With(
                    TelemetryProperty.ComputerName, Environment.MachineName);
            }
            catch (InvalidOperationException ex)
            {
                Log.Debug("Unable to attach computer name to telemetry: {0}", ex);
            }
            return properties.With(
                TelemetryProperty.WindowsUserName, Environment.UserName);
        }

        public static IDictionary<string, string> ToStringDictionary(this IEnumerable<(TelemetryProperty, TelemetryPropertyValue)> properties)
        {
            return properties.ToDictionary(
                x => x.Item1.ToString(),
                x => x.Item2.Value);
        }
    }
}
