/*
 * Fixed names for the agent's installation folder, installer, uninstaller and Windows service,
 * plus the per-bundle state folder and manifest file that BundlesFilesPlugin copies into a system
 * report.
 */
namespace CA.Core.DeploymentAgent
{
    public static class DeploymentAgentConstants
    {
        public static string NameOfInstallationFolder { get; } = "TELVONEX Connect Deployment Agent/";

        public static string NameOfInstaller { get; } = "TelvonexConnectDeploymentAgentWindowsSetup.exe";

        public static string NameOfUninstaller { get; } = "unins000.exe";

        public static string NameOfWindowsService { get; } = "TELVONEX Connect Deployment Agent";

        public static string BundleStateDirectoryName { get; } = "state";

        public static string BundleManifestFileName { get; } = "telvonex-bundle-manifest.json";
    }
}
