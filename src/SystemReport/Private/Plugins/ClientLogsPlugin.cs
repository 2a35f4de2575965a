/*
 * Adds client-side logs for the client information category. Client log files go straight into the
 * report folder. Installation logs then go into an "Installation" subfolder. Both steps filter
 * names with the shared LogFileRegex.
 */
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using CA.Core.ApplicationSettings;
using CA.Core.SystemReport.Attributes;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;
using System.IO;

namespace CA.Core.SystemReport.Private.Plugins
{
    [ClientInformation]
    internal class ClientLogsPlugin : ISystemReportPlugin
    {
        private readonly IFileSystemOperations fileSystemOperations;
        private readonly ILocations locations;
        private const string InstallationDirectory = "Installation";
        
        public ClientLogsPlugin(IFileSystemOperations fileSystemOperations, ILocations locations)
        {
            this.fileSystemOperations = fileSystemOperations;
            this.locations = locations;
        }
        public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
        {
            // The two steps are awaited in order, so an exception from the client log copy skips
            // the installation logs.
            await AddClientLogsAsync(reportParameters.DestinationFolder, ct);
            await AddInstallationLogsAsync(reportParameters.DestinationFolder, ct);
        }
        
        private async Task AddInstallationLogsAsync(string destinationDirectory, CancellationToken ct)
        {
            // The subfolder is created before copying so the copy has a target.
            string installationFilesSubDirectory = Path.Combine(destinationDirectory, InstallationDirectory);
            fileSystemOperations.CreateDirectoryIfNotExists(installationFilesSubDirectory);
            
            var installationLogPath = locations.InstallationLogFolderPathCurrentVersion;
            // The filter is LogFileRegex, not the InstallationLogRegex used by ServerLogsPlugin.
            // Installer ".msi.txt" files are therefore not matched here; only names like
            // "setup.log" or "setup.log.2" are.
            await fileSystemOperations.CopyFilesAsync(installationLogPath, installationFilesSubDirectory, SystemReportConstants.LogFileRegex, ct);
        }

        private async Task AddClientLogsAsync(string destinationDirectory, CancellationToken ct)
        {
            var clientLogsFolderPath = locations.ClientLogsFolderPathCurrentVersion;
            // The files land in the report root rather than in a subfolder.
            await fileSystemOperations.CopyFilesAsync(clientLogsFolderPath, destinationDirectory, SystemReportConstants.LogFileRegex, ct);
        }
    }
}
