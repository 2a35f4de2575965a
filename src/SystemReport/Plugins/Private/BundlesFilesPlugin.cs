/*
 * Lists each subdirectory of the bundles folder and copies that bundle's state files and manifest
 * into its own report folder. A missing or unreadable bundles folder logs a warning and adds
 * nothing rather than failing the report. All copies for all bundles run concurrently, and the
 * returned task completes when every copy has finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.SystemReport;
using Telvonex.SystemReport.Utilities;
using CA.Core.DeploymentAgent;
using CA.Core.SystemReport.Attributes;

namespace CA.Core.SystemReport.Plugins.Private
{
    /// <summary>
    /// Adds each deployment-agent bundle's state files and manifest to the report, under
    /// TelvonexConnect\&lt;bundle directory name&gt;.
    /// </summary>
    [ServerInformation]
    internal class BundlesFilesPlugin : ISystemReportPlugin
    {
        private const string AgentDestinationDir = "TelvonexConnect";
        private readonly IFileSystemOperations fileSystemOperations;

        public BundlesFilesPlugin(IFileSystemOperations fileSystemOperations)
        {
            this.fileSystemOperations = fileSystemOperations;
        }

        public Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
        {
            // A missing or unlistable bundles folder ends here with a completed task; an existing
            // but empty folder yields no copy tasks, and Task.WhenAll completes at once.
            if (!TryGetBundleDirectories(out var dirs))
            {
                Log.Warn("Failed to add TELVONEX Connect bundle files: failed to get source directories");
                return Task.CompletedTask;
            }

            return Task.WhenAll(
                dirs
                    .Select(p => new DirectoryInfo(p))
                    .Select(dir => AddBundleFileAsync(reportParameters.DestinationFolder, dir, ct)));
        }

        private Task AddBundleFileAsync(string destinationFolder, DirectoryInfo bundleDirectoryInfo, CancellationToken ct)
        {
            // For example, the bundle folder ...\bundles\b1 maps to TelvonexConnect\b1 in the
            // report, and its state files land directly there, not in a state subfolder.
            var pathWithinSystemReport = Path.Combine(AgentDestinationDir, bundleDirectoryInfo.Name);
            var sourceDirectory = bundleDirectoryInfo.FullName;
            // Array elements are evaluated in order, so AddFilesInFolderAsync calls
            // CreateDirectoryIfNotExists before the manifest copy is started.
            var tasksList = new[]
            {
                AddFilesInFolderAsync(Path.Combine(sourceDirectory, DeploymentAgentConstants.BundleStateDirectoryName), destinationFolder, pathWithinSystemReport, ct),
                fileSystemOperations.CopyFileAsync(Path.Combine(sourceDirectory, DeploymentAgentConstants.BundleManifestFileName),
                    Path.Combine(destinationFolder, Path.Combine(pathWithinSystemReport, DeploymentAgentConstants.BundleManifestFileName)),
                    fileExistsOk: true, ct)
            };

            return Task.WhenAll(tasksList);
        }

        private Task AddFilesInFolderAsync(string sourceDirectory, string systemReportPath, string pathWithinSystemReport, CancellationToken ct)
        {
            var destinationFolder = Path.Combine(systemReportPath, pathWithinSystemReport);
            fileSystemOperations.CreateDirectoryIfNotExists(destinationFolder);
            return fileSystemOperations.CopyFilesAsync(sourceDirectory, destinationFolder, SystemReportConstants.LogOrJsonFileRegex, ct);
        }

        private static bool TryGetBundleDirectories(out string[] results)
        {
            results = null;
            // Checking first lets the common missing-folder case return false without throwing.
            if (!Directory.Exists(Locations.BundlesSourceDirectory))
            {
                return false;
            }

            try
            {
                // GetDirectories returns full paths; the caller wraps each one in a DirectoryInfo
                // to get the bundle's name.
                results = Directory.GetDirectories(Locations.BundlesSourceDirectory);
                return true;
            }
            catch (IOException e)
            {
                // IOException also covers the folder vanishing after the Exists check, since
                // DirectoryNotFoundException derives from it.
                Log.Warn($"Could not get bundle directories: {e}");
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn($"Could not get bundle directories, user lacks permissions: {e}");
                return false;
            }
        }
    }
}
