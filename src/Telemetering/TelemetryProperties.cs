/*
 * Holds telemetry key/value pairs in a dictionary keyed by TelemetryProperty, and supports
 * collection-initializer syntax through the Add overloads. Equality compares each key's string
 * Value, regardless of insertion order, and the hash code combines the pairs in a way that
 * matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CA.Core.Telemetering
{
    public class TelemetryProperties : IEnumerable<KeyValuePair<TelemetryProperty, TelemetryPropertyValue>>, IEquatable<TelemetryProperties>
    {
        private readonly Dictionary<TelemetryProperty, TelemetryPropertyValue> properties =
            new Dictionary<TelemetryProperty, TelemetryPropertyValue>();

        public int Count => properties.Count;

        public TelemetryPropertyValue this[TelemetryProperty property]
        {
            get => properties[property];
            // Unlike Add, the setter overwrites an existing key instead of throwing.
            set => properties[property] = value;
        }

        public void Add(TelemetryProperty property, string value)
        {
            // Dictionary.Add throws ArgumentException when the key is already present.
            properties.Add(property, TelemetryPropertyValue.Create(value));
        }

        public void Add(TelemetryProperty property, TelemetryPropertyValue value)
        {
            properties.Add(property, value);
        }

        public void AddRange(Dictionary<TelemetryProperty, string> propertiesToAdd)
        {
            foreach (var pair in propertiesToAdd)
            {
                // Null or empty values are skipped. The rest become TelemetryPropertyValue through
                // the implicit string conversion, and a key that is already present throws.
                if (!string.IsNullOrEmpty(pair.Value))
                    properties.Add(pair.Key, pair.Value);
            }
        }

        public TelemetryProperties Append(TelemetryProperties telemetryProperties)
        {
            // A null argument is ignored. Otherwise every entry is added to this instance, which
            // is changed and returned for chaining, and a key present in both sets throws.
            if (telemetryProperties != null)
            {
                foreach (var property in telemetryProperties)
                {
                    Add(property.Key, property.Value);
                }
            }

            return this;
        }

        public bool Contains(TelemetryProperty property)
        {
            return properties.ContainsKey(property);
        }

        public IEnumerator<KeyValuePair<TelemetryProperty, TelemetryPropertyValue>> GetEnumerator()
        {
            return properties.GetEnumerator();
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool Equals(TelemetryProperties other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Different counts rule out equality early. With equal counts, finding every key of
            // this set in the other with the same string Value shows that both hold the same
            // pairs.
            if (properties.Count != other.properties.Count)
                return false;

            return properties.All(property => other.properties.TryGetValue(property.Key, out var otherValue) && property.Value.Value == otherValue.Value);
        }

        public override int GetHashCode()
        {
            // Order-independent over keys and values, matching Equals.
            return properties?.Aggregate(0, (hash, p) => hash ^ HashCode.Combine(p.Key, p.Value?.Value)) ?? 0;
        }
    }
}
