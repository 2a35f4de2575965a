/*
 * Resolves development feature toggles. Each toggle is a property of DevelopmentFeatures marked
 * with DevelopmentFeatureAttribute. Its state comes from an AppContext switch named by a fixed
 * prefix plus the property name, falling back to the attribute's default. Get picks up the calling
 * member's name through CallerMemberName, so a toggle property can call it with no arguments.
 * Reflection is also used to report which toggles currently differ from their defaults.
 */
namespace CA.Core.FeatureToggling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Telvonex.Core.Logging;
    using Private;

    public static class DevelopmentFeaturesHelper
    {
        private const string SwitchNamePrefix = @"Switch.Telvonex.DevelopmentFeatures.";

        public static bool Get([System.Runtime.CompilerServices.CallerMemberName]string memberName = "")
        {
            // An empty or whitespace name yields off without touching reflection or switches.
            if (string.IsNullOrWhiteSpace(memberName))
            {
                return false;
            }

            // The return value is ignored: an unknown member or a missing attribute leaves the
            // default at false.
            TryGetDefaultValueOfDevelopmentFeatureAttribute(memberName, out bool defaultValue);
            return IsFeatureToggleOn(memberName, defaultValue);
        }

        public static bool IsFeatureToggleOn(string memberName, bool defaultValue)
        {
            try
            {
                // A switch set to either value wins over the default; only an absent switch falls
                // back to defaultValue.
                return AppContext.TryGetSwitch(GetSwitchName(memberName), out bool isOn)
                    ? isOn
                    : defaultValue;
            }
            catch (Exception ex) when (ex.IsNotFatal())
            {
                Log.Warn("DevelopmentFeatures - Failed to get {0}: {1}", memberName, ex);
                return defaultValue;
            }
        }

        /// <summary>
        /// For example "Foo" becomes "Switch.Telvonex.DevelopmentFeatures.Foo".
        /// </summary>
        public static string GetSwitchName(string name)
        {
            return SwitchNamePrefix + name;
        }

        public static IEnumerable<PropertyInfo> GetToggledFeatureToggles()
        {
            // Reads each toggle's current value through GetValue(null), which needs the properties
            // to be static and bool-typed. It keeps those differing from their attribute default;
            // for example, a toggle defaulting to false whose switch is set true is returned.
            return GetDevelopmentFeatureToggleProperties().Where(propertyInfo => TryGetDefaultValueOfDevelopmentFeatureAttribute(propertyInfo.Name, out var defaultValue)
                ? (bool)propertyInfo.GetValue(null) != defaultValue
                : false);
        }

        private static IEnumerable<PropertyInfo> GetDevelopmentFeatureToggleProperties()
        {
            // Reflection runs again on every call, including once per Get.
            return typeof(DevelopmentFeatures).GetProperties().Where(propertyInfo => propertyInfo.CustomAttributes.Any(attribute => IsDevelopmentFeatureAttribute(attribute.AttributeType))).ToList();
        }

        private static bool TryGetDefaultValueOfDevelopmentFeatureAttribute(string memberName, out bool defaultValue)
        {
            defaultValue = false;
           
            // The name match is case-sensitive, so "foo" does not find property Foo.
            PropertyInfo member = GetDevelopmentFeatureToggleProperties().FirstOrDefault(p => p.Name.Equals(memberName, StringComparison.InvariantCulture));
            if (member == null)
            {
                return false;
            }

            // If several attributes are present, the first one supplies the default.
            var attribute = member.GetCustomAttributes<DevelopmentFeatureAttribute>().FirstOrDefault();
            if (attribute == null)
            {
                return false;
            }

            defaultValue = attribute.DefaultValue;

            return true;
        }

        private static bool IsDevelopmentFeatureAttribute(Type type)
        {
            return type == typeof(DevelopmentFeatureAttribute);
        }
    }
}
