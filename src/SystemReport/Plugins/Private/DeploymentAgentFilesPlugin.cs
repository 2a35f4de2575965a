/*
 * Copies matching files from two machine-wide folders into the report. One is the agent's data
 * folder; the other is an uninstall log folder whose path depends on the product name and file
 * version. The two folders are handled one after the other, and a missing source folder is skipped
 * without a warning.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using Telvonex.SystemReport.Utilities;
using CA.Core.ApplicationSettings;
using CA.Core.DeploymentAgent;
using CA.Core.SystemReport.Attributes;

namespace CA.Core.SystemReport.Plugins.Private
{
    [ServerInformation]
    internal class DeploymentAgentFilesPlugin : ISystemReportPlugin
    {
        private const string DeploymentAgentTargetSubDirectory = "TelvonexConnect\\DeploymentAgent";
        private const string DeploymentAgentUninstallTargetSubDirectory = "TelvonexConnect\\DeploymentAgent_Uninstall";
        private readonly IProductInformation productInformation;
        private readonly IFileSystemOperations fileSystemOperations;

        public DeploymentAgentFilesPlugin(IProductInformation productInformation, IFileSystemOperations fileSystemOperations)
        {
            this.productInformation = productInformation;
            this.fileSystemOperations = fileSystemOperations;
        }

        private static string DeploymentAgentSourceDirectory => Locations.DeploymentAgentSourceDirectory;

        private string DeploymentAgentUninstallSourceDirectory =>
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                string.Format(CultureInfo.InvariantCulture, @"Telvonex Communications\{0}\{1}\DebugLogs\Server\Deployment Agent_Uninstall", productInformation.ProductName, productInformation.FileVersion));

        public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
        {
            await AddToReportAsync(reportParameters.DestinationFolder, DeploymentAgentSourceDirectory, DeploymentAgentTargetSubDirectory, ct);
            // Runs only after the first copy completes, and an exception from the first copy skips
            // it.
            await AddToReportAsync(reportParameters.DestinationFolder, DeploymentAgentUninstallSourceDirectory, DeploymentAgentUninstallTargetSubDirectory, ct);
        }

        private async Task AddToReportAsync(string rootDirectory, string sourceDirectory, string targetSubDirectory, CancellationToken ct)
        {
            // A missing source skips the folder without creating the target directory.
            if (Directory.Exists(sourceDirectory))
            {
                var targetDirectory = Path.Combine(rootDirectory, targetSubDirectory);
                fileSystemOperations.CreateDirectoryIfNotExists(targetDirectory);
                await fileSystemOperations.CopyFilesAsync(sourceDirectory, targetDirectory, SystemReportConstants.LogOrJsonFileRegex, ct);
            }
        }
    }
}
