/*
 * Compares two instances by reflecting over the properties tagged with TelemetryPropertyAttribute.
 * Changed values are reported keyed by the attribute's Name, either as a dictionary or as a JSON
 * string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CA.Core.Telemetering.Attributes;
using Newtonsoft.Json;

namespace CA.Core.Telemetering
{
    public static class TelemetryHelper
    {
        public static string TryGetPropertyName(PropertyInfo property)
        {
            var telemetryPropertyAttribute = property.GetCustomAttribute<TelemetryPropertyAttribute>();

            // Returns null when the property has no such attribute.
            return telemetryPropertyAttribute?.Name;
        }

        public static Dictionary<string, PropertyDiff> GetPropertyDiffs<T>(T oldInstance, T newInstance)
        {
            var propertyDiff = new Dictionary<string, PropertyDiff>();
            
            // Only the public properties of the static type T are inspected, not those added by a
            // runtime subtype.
            foreach (var property in typeof(T).GetProperties())
            {
                if (!HasTelemetryPropertyAttribute(property))
                    continue;

                var propertyName = TryGetPropertyName(property);
                // Values are compared by their ToString text, so two nulls count as equal. An old
                // value of 3 and a new value of 5 gives PropertyDiff("3", "5").
                var oldValue = property.GetValue(oldInstance)?.ToString();
                var newValue = property.GetValue(newInstance)?.ToString();

                if (oldValue == newValue)
                    continue;
                
                propertyDiff[propertyName] = new PropertyDiff(oldValue, newValue);
            }

            return propertyDiff;
        }
        
        public static string TryGetDiff<T>(T oldInstance, T newInstance)
        {
            var propertyDiff = GetPropertyDiffs(oldInstance, newInstance);

            // When no property changed, this returns null rather than an empty JSON object.
            if (!propertyDiff.Any())
                return null;

            return JsonConvert.SerializeObject(propertyDiff);
        }

        #region Private members

        private static bool HasTelemetryPropertyAttribute(PropertyInfo property)
        {
            return property.GetCustomAttribute<TelemetryPropertyAttribute>() != null;
        }

        #endregion
    }
}
