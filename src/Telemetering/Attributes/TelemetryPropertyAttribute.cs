/*
 * Attribute allowed only on properties; it carries a name that is fixed at construction and
 * exposed read-only through Name.
 */
using System;

namespace CA.Core.Telemetering.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class TelemetryPropertyAttribute : Attribute
    {
        public TelemetryPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
