/*
 * Holds an old and a new string value for serialization with Json.NET; IsDifferent compares the
 * two ordinally and is left out of the JSON.
 */
using Newtonsoft.Json;

namespace CA.Core.Telemetering
{
    public class PropertyDiff
    {
        // Need it for serialization
        public PropertyDiff(string oldValue, string newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string OldValue { get; }
        public string NewValue { get; }

        [JsonIgnore]
        public bool IsDifferent => OldValue != NewValue;
    }
}
