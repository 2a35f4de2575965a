/*
 * Marker attribute with no members; AttributeUsage limits it to classes.
 */
using System;

namespace CA.Core.FeatureToggling
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AcmOnlyAttribute : Attribute
    {
    }
}
