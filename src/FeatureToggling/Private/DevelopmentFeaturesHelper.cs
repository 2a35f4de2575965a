/*
 * Finds development feature flags, which are public static properties of DevelopmentFeatures
 * marked with DevelopmentFeatureAttribute, and resolves their values from AppContext switches
 * named with a fixed prefix. Get takes a property name (its caller's name by default), looks up
 * that property's attribute default, and returns the switch value if one is set or the default
 * otherwise. The listing methods filter the same property set by product type, and GetChanged
 * keeps those whose current value differs from the attribute default. Reflection runs again on
 * each call; nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Telvonex.Core.Logging;

namespace CA.Core.FeatureToggling.Private;

internal static class DevelopmentFeaturesHelper
{
    /// <summary>
    /// Joined with a property name, so a property Foo maps to the switch
    /// Switch.Telvonex.DevelopmentFeatures.Foo.
    /// </summary>
    internal static readonly string SwitchNamePrefix = "Switch.Telvonex.DevelopmentFeatures.";

    /// <summary>
    /// Parameter is automatically set to the member name of the caller due to the [CallerMemberName] attribute.
    /// </summary>
    /// <remarks>This method is put in the helper and not the properties themselves as it shows up as a test coverage hit then.</remarks>
    public static bool Get([CallerMemberName] string memberName = "")
    {
        // A blank name, for example one passed explicitly, counts as off without any lookup.
        if (string.IsNullOrWhiteSpace(memberName))
        {
            return false;
        }

        // The return value is ignored on purpose: for a name with no matching property the default
        // stays false, so its switch is still read with false as the fallback.
        TryGetDefaultValueFromAttribute(memberName, out var attributeDefaultValue);
        return IsFeatureToggleOn(memberName, attributeDefaultValue);
    }

    public static string GetSwitchName(string name) => SwitchNamePrefix + name;

    /// <summary>
    /// Reads each property's current value through its static getter and keeps those that differ
    /// from the attribute default; properties without a readable default are dropped. The cast
    /// requires every feature property to return bool.
    /// </summary>
    public static IEnumerable<PropertyInfo> GetChanged(TelvonexProductType telvonexProductType) => GetAvailableProperties(telvonexProductType)
                                                                                            .Where(propertyInfo => TryGetDefaultValueFromAttribute(propertyInfo.Name, out var attributeDefaultValue)
                                                                                                                       ? (bool)propertyInfo.GetValue(null)! != attributeDefaultValue
                                                                                                                       : false);

    public static IReadOnlyCollection<string> GetAvailable(TelvonexProductType telvonexProductType) => GetAvailableProperties(telvonexProductType)
                                                                                               .Select(p => p.Name)
                                                                                               .ToList();

    /// <summary>
    /// The attribute is asserted non-null because GetAllProperties only returns properties that
    /// carry it.
    /// </summary>
    public static IReadOnlyCollection<PropertyInfo> GetAvailableProperties(TelvonexProductType telvonexProductType) => GetAllProperties()
                                                                                                                .Where(p => p.GetCustomAttribute<DevelopmentFeatureAttribute>()!
                                                                                                                             .TelvonexProductTypes.Contains(telvonexProductType))
                                                                                                                .ToList();

    public static IReadOnlyCollection<PropertyInfo> GetAllProperties()
    {
        var developmentFeaturesType = typeof(DevelopmentFeatures);
        // GetProperties without binding flags returns only public properties; the getter checks
        // then keep the static ones.
        return developmentFeaturesType.GetProperties()
                                      .Where(p => p.GetGetMethod()!.IsPublic)
                                      .Where(p => p.GetGetMethod()!.IsStatic)
                                      .Where(propertyInfo => propertyInfo.CustomAttributes
                                                                         .Any(attribute => IsDevelopmentFeatureAttribute(attribute.AttributeType)))
                                      .ToList();
    }

    /// <param name="memberName">Name of the feature whose switch is determined.</param>
    /// <param name="defaultValue">Value returned when the switch is not set or cannot be read.</param>
    /// <returns>The value of the switch if it is set, otherwise <paramref name="defaultValue"/>.</returns>
    private static bool IsFeatureToggleOn(string memberName, bool defaultValue)
    {
        try
        {
            // TryGetSwitch returns false for a switch that was never set, which falls back to the
            // attribute default. A switch explicitly set to false stays false even when the
            // default is true.
            return AppContext.TryGetSwitch(GetSwitchName(memberName), out var isEnabled) ? isEnabled : defaultValue;
        }
        catch (Exception e) when (e.IsNotFatal())
        {
            // Non-fatal failures are logged and then treated as if the switch were unset.
            Log.Warn("DevelopmentFeatures - Failed to get {0}: {1}", memberName, e);
            return defaultValue;
        }
    }

    private static bool TryGetDefaultValueFromAttribute(string memberName, out bool defaultValue)
    {
        defaultValue = false;
        // Names are compared case-sensitively.
        var definition = GetAllProperties()
                         .SingleOrDefault(p => p.Name.Equals(memberName, StringComparison.InvariantCulture));

        if (definition == null)
        {
            return false;
        }

        var attribute = definition.GetCustomAttributes<DevelopmentFeatureAttribute>().FirstOrDefault();

        if (attribute == null)
        {
            return false;
        }

        defaultValue = attribute.DefaultValue;
        return true;
    }

    private static bool IsDevelopmentFeatureAttribute(Type type) => type == typeof(DevelopmentFeatureAttribute);
}
