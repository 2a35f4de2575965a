/*
 * Reports the installed .NET Framework 4.x version as text for diagnostics. It reads the Release
 * integer under the v4 Full setup key through a registry accessor created for SOFTWARE. It maps
 * that number to a version label using thresholds checked in descending order, and adds the
 * release and the running CLR version. When the value is missing, unreadable, or below every
 * threshold, the running runtime version string is returned instead.
 */
namespace CA.Core.OS
{
    using System;
    using System.Globalization;
    using Telvonex.Core.Logging;
    using CA.Core.RegistryAccess;
    using CA.Core.SystemReport;

    public class DotNetVersion : IDotNetVersion
    {
        private readonly IRegistryAccessorFactory registryAccessorFactory;

        /// <summary>
        /// Stores the factory; a fresh accessor is created on each GetInstalledVersion call.
        /// </summary>
        public DotNetVersion(IRegistryAccessorFactory registryAccessorFactory)
        {
            this.registryAccessorFactory = registryAccessorFactory;
        }

        public string GetInstalledVersion()
        {
            try
            {
                var reader = this.registryAccessorFactory.CreateLocal("SOFTWARE");

                const string keyName = @"Microsoft\NET Framework Setup\NDP\v4\Full\Release";
                // A null result skips the mapping, logs a warning and falls through to the runtime
                // version below.
                int? releaseKey = reader.GetInteger(keyName);
                if (releaseKey != null)
                {
                    return GetDotNetVersion(releaseKey.Value);
                }

                Log.Warn("Could not extract .NET version from registry.");
            }
            catch (RegistryKeyException ex)
            {
                Log.Warn("Could not extract .NET version from registry. {0}", ex);
            }
            catch (InvalidRegistryValueException ex)
            {
                Log.Warn("Could not extract .NET version from registry. {0}", ex);
            }
            catch (RegistryAccessException ex)
            {
                Log.Warn("Could not extract .NET version from registry. {0}", ex);
            }

            // Environment.Version is the running CLR version, not the framework release, so this
            // fallback is less specific.
            return Environment.Version.ToString();
        }

        private static string GetDotNetVersion(int releaseKey)
        {
            // Thresholds are checked highest first, so each value lands in the newest band it
            // reaches. For example, 528049 fails 533320 but passes 528040 and yields "4.8 (release
            // 528049, CLR ...)". Reordering the checks would report newer installs as older ones.
            if (releaseKey >= 533320)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.8.1 or later (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 528040)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.8 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 461808)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.7.2 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 461308)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.7.1 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 460798)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.7 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 394802)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.6.2 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 394254)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.6.1 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 393295)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.6 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 379893)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.5.2 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 378675)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.5.1 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            if (releaseKey >= 378389)
            {
                return string.Format(CultureInfo.InvariantCulture, "4.5 (release {0}, CLR {1})", releaseKey, Environment.Version);
            }

            // Values below 378389 match no band and return only the CLR version, without the
            // release number.
            return Environment.Version.ToString();
        }
    }
}
