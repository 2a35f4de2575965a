using System;
using System.Linq;
using System.Reflection;
using Telvonex.Core.Logging;
using CA.Core.FeatureToggling.Private;
using CA.Core.RegistryAccess;

namespace CA.Core.FeatureToggling;

public static class DevelopmentFeaturesConfiguration
{
    /// <summary>
    /// Each name gets "=?" appended, for example "SingleInstance=?".
    /// </summary>
    public static string[] GetAcceptableCommandLineArgs(TelvonexProductType telvonexProductType) =>
        DevelopmentFeaturesHelper.GetAvailable(telvonexProductType)
                                 .Select(name => name + "=?")
                                 .ToArray();

    /// <summary>
    /// Parses command line arguments and switches registry arguments to switch on or off development features.
    /// Command line argument format: "--ParameterName=Value"
    /// Registry: Under SOFTWARE\MICROSOFT\.NETFramework\AppContext are registry values named "Switch.Telvonex.DevelopmentFeatures.XXX" to either enable or disable a development feature. The switch is set to true if the value is the string "true".
    /// </summary>
    /// <remarks>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/ms724911.aspx has more information on setting registry values.
    /// http://referencesource.microsoft.com/#mscorlib/system/appcontext/appcontext.cs,17 has more information on accessing registry values.
    /// </remarks>
    public static void Apply(string[] commandLineParameters, TelvonexProductType telvonexProductType)
    {
        // Registry switches are applied first so that the command line loop below can override
        // them.
        var registryAccessorFactory = new RegistryAccessorFactory();
        var registryAccessor = registryAccessorFactory.CreateLocal("SOFTWARE\\MICROSOFT\\.NETFramework\\AppContext");

        foreach (var registryValue in registryAccessor.GetAllSubValues())
        {
            // The prefix match ignores case. The switch is set under the registry value's own
            // name.
            if (registryValue.Key.StartsWith(DevelopmentFeaturesHelper.SwitchNamePrefix, StringComparison.OrdinalIgnoreCase))
            {
                // Anything other than "true", compared without case, sets the switch off.
                var isOn = String.Equals(registryAccessor.GetString(registryValue.Key), "true", StringComparison.OrdinalIgnoreCase);
                AppContext.SetSwitch(registryValue.Key, isOn);
            }
        }

        var availableDevelopmentFeatures = DevelopmentFeaturesHelper.GetAvailable(telvonexProductType);

        // Runs after the registry loop, so a command line value wins for the same feature.
        foreach (var commandLineParameter in commandLineParameters)
        {
            // "--Name=Value", "-Name" and "Name" all give the same name. Example: "--A=b=c" splits
            // into three parts, so its value is ignored and A is set to true.
            var splitParameterAndValue = commandLineParameter.TrimStart('-').Split('=');

            var parameter = splitParameterAndValue.FirstOrDefault();

            // The name must match a feature property exactly, including case.
            if (string.IsNullOrWhiteSpace(parameter) == false &&
                availableDevelopmentFeatures.Contains(parameter))
            {
                // A bare name with no '=' turns the feature on.
                var parameterValue = true;
                if (splitParameterAndValue.Length == 2)
                {
                    if (bool.TryParse(splitParameterAndValue[1], out parameterValue) == false)
                    {
                        // If the value cannot be parsed then the feature is turned off.
                        parameterValue = false;
                    }
                }

                try
                {
                    AppContext.SetSwitch(DevelopmentFeaturesHelper.GetSwitchName(parameter), parameterValue);
                }
                catch (Exception e) when (e.IsNotFatal())
                {
                    Log.Warn("DevelopmentFeatures - Failed to set {0}: {1}", commandLineParameter, e.Message);
                }
            }
        }
    }

    /// <summary>
    /// Lists only this product's features, with names padded to 41 columns so the descriptions line
    /// up.
    /// </summary>
    public static void Usage(TelvonexProductType telvonexProductType)
    {
        Console.WriteLine();
        Console.WriteLine("  Development Features");

        var propertyInfos = DevelopmentFeaturesHelper.GetAvailableProperties(telvonexProductType);
        foreach (var propertyInfo in propertyInfos)
        {
            var propertyName = ("    --" + propertyInfo.Name).PadRight(41);

            var developmentFeatureAttribute = propertyInfo.GetCustomAttribute<DevelopmentFeatureAttribute>();
            if (developmentFeatureAttribute != null)
            {
                Console.Write(propertyName);
                Console.Write(developmentFeatureAttribute.Description);
                Console.WriteLine();
            }
        }
    }
}
