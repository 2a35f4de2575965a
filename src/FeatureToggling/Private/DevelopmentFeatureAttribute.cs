/*
 * Marks a property as a development feature, holding its help description, the product types it is
 * offered for, and the value it has when no switch is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CA.Core.FeatureToggling.Private;

[AttributeUsage(AttributeTargets.Property)]
internal sealed class DevelopmentFeatureAttribute : Attribute
{
    /// <summary>
    /// Shorthand for a feature that defaults to off.
    /// </summary>
    public DevelopmentFeatureAttribute(string description, params TelvonexProductType[] telvonexProductTypes)
        : this(description, false, telvonexProductTypes)
    {
    }

    public DevelopmentFeatureAttribute(string description, bool defaultValue, params TelvonexProductType[] telvonexProductTypes)
    {
        Description = description;
        // ToList copies the params array, so later changes to that array do not alter the exposed
        // collection.
        TelvonexProductTypes = telvonexProductTypes.ToList();
        DefaultValue = defaultValue;
    }

    public string Description { get; }
    public IReadOnlyCollection<TelvonexProductType> TelvonexProductTypes { get; }
    public bool DefaultValue { get; }
}
