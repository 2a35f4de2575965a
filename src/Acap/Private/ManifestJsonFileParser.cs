/*
 * Reads appName, friendlyName, appId and version from the setup object under acapPackageConf in
 * manifest JSON text, and returns them as a PackageConfFileInfo. The vendor and the last
 * constructor argument are always null.
 */
using WindowsClientApi.UtilityClasses.Json;

namespace CA.Core.Acap.Private
{
    internal class ManifestJsonFileParser : IManifestJsonFileParser
    {
        public PackageConfFileInfo Parse(string fileContent)
        {
            string version = null;
            string friendlyName = null;
            string appName = null;
            string vendor = null;
            string appId = null;

            JsonBase json = JsonBase.Parse(fileContent);

            // When JsonBase.Parse returns null, the ?. chain also skips ValueAsString, so all four
            // fields stay null.
            appName = json?["acapPackageConf"]?["setup"]?["appName"].ValueAsString;
            friendlyName = json?["acapPackageConf"]?["setup"]?["friendlyName"].ValueAsString;
            appId = json?["acapPackageConf"]?["setup"]?["appId"].ValueAsString;
            version = json?["acapPackageConf"]?["setup"]?["version"].ValueAsString;

            return new PackageConfFileInfo(appName, vendor, friendlyName, appId, version, null);
        }
    }
}
