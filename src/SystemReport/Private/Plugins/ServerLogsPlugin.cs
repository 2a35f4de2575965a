/*
 * Adds server-side logs for the server information category, in four awaited steps. Database
 * maintainer logs go to a "DatabaseMaintainer" subfolder. Server logs and service control logs go
 * to the report root. Installation logs go to an "Installation" subfolder, or an error text file
 * is written there when the source folder is missing. The file also holds SystemReportConstants,
 * the filename regexes shared by the report plugins.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using CA.Core.ApplicationSettings;
using CA.Core.SystemReport.Attributes;
using System.Text.RegularExpressions;
using System.Globalization;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins
{
    [ServerInformation]
    internal class ServerLogsPlugin : ISystemReportPlugin
    {
        /// <summary>
        /// This path is relative and is combined with the all-users application data folder.
        /// </summary>
        private const string DbMaintainerLogsPath = @"Telvonex Communications\TELVONEX Database Maintainer";
        private const string InstallationDirectory = "Installation";
        private const string DbMaintainerDirectory = "DatabaseMaintainer";
        private const string ErrorFileName = "log_error.txt";
        /// <summary>
        /// The {0} placeholder receives the installation log folder path.
        /// </summary>
        private const string InstallationDirNotExist = "Failed to add some files from directory: {0}";
        private readonly IFileSystemOperations fileSystemOperations;
        private readonly ILocations locations;

        public ServerLogsPlugin(IFileSystemOperations fileSystemOperations, ILocations locations)
        {
            this.fileSystemOperations = fileSystemOperations;
            this.locations = locations;
        }

        public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
        {
            // No step is wrapped in a try, so an exception from any step skips the steps after it.
            await AddDbMaintainerLogsAsync(reportParameters.DestinationFolder, ct);
            await AddServerLogsAsync(reportParameters.DestinationFolder, ct);
            await AddAdminLogsAsync(reportParameters.DestinationFolder, ct);
            await AddInstallationLogsAsync(reportParameters.DestinationFolder, ct);
        }

        private async Task AddAdminLogsAsync(string destinationFolder, CancellationToken ct)
        {
            // Service control logs share the report root with the server logs.
            await fileSystemOperations.CopyFilesAsync(locations.ServiceControlLogsFolderPathCurrentVersion,
                                                      destinationFolder,
                                                      SystemReportConstants.LogFileRegex,
                                                      ct);
        }

        private async Task AddServerLogsAsync(string destinationFolder, CancellationToken ct)
        {
            await fileSystemOperations.CopyFilesAsync(locations.ServerLogsFolderPathCurrentVersion,
                                                      destinationFolder,
                                                      SystemReportConstants.LogFileRegex,
                                                      ct);
        }

        private async Task AddInstallationLogsAsync(string destinationFolder, CancellationToken ct)
        {
            string installationFilesSubDirectory = Path.Combine(destinationFolder, InstallationDirectory);
            // The subfolder is created before the existence check so that the error file written
            // below has a place to go.
            fileSystemOperations.CreateDirectoryIfNotExists(installationFilesSubDirectory);

            var installationLogPath = locations.InstallationLogFolderPathCurrentVersion;
            if (!fileSystemOperations.DirectoryExists(installationLogPath))
            {
                // For example, it writes "Failed to add some files from directory: " followed by
                // the missing path. The invariant culture keeps this formatting independent of
                // locale.
                fileSystemOperations.TryCreateTextFile(Path.Combine(installationFilesSubDirectory, ErrorFileName), string.Format(CultureInfo.InvariantCulture, InstallationDirNotExist, installationLogPath));
                return;
            }

            // InstallationLogRegex also accepts the installer ".msi.txt" files, unlike the
            // LogFileRegex used in the other steps.
            await fileSystemOperations.CopyFilesAsync(installationLogPath, installationFilesSubDirectory, SystemReportConstants.InstallationLogRegex, ct);
        }

        private async Task AddDbMaintainerLogsAsync(string destinationFolder, CancellationToken ct)
        {
            // The source folder sits under CommonApplicationData, not under any location from
            // ILocations.
            var allUsersTelvonexDbMaintainerLogsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), DbMaintainerLogsPath);
            string dbMaintainerSubFolderPath = Path.Combine(destinationFolder, DbMaintainerDirectory);

            fileSystemOperations.CreateDirectoryIfNotExists(dbMaintainerSubFolderPath);
            await fileSystemOperations.CopyFilesAsync(allUsersTelvonexDbMaintainerLogsPath, dbMaintainerSubFolderPath, SystemReportConstants.LogFileRegex, ct);
        }
    }
    
    /// <summary>
    /// Holds the filename filters that the plugins pass to the copy operations.
    /// </summary>
    internal static class SystemReportConstants
    {
        /// <summary>
        /// IgnoreCase lets "Server.LOG" match, and CultureInvariant keeps that case folding
        /// independent of the current culture.
        /// </summary>
        private const RegexOptions DefaultOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant;

        /// <summary>
        /// Anchored at the end. It matches "server.log" and "server.log.12", but not
        /// "server.log.old" or "server.log1", because a numeric suffix needs its own dot.
        /// </summary>
        private const string LogFilePattern = @".*\.log(\.[0-9]+)?$";
        /// <summary>
        /// Adds the installer text logs, names ending in ".msi.txt" after "TELVONEXCameraStationPro_".
        /// </summary>
        private const string InstallationLogPattern = @".*\.log(\.[0-9]+)?$" + 
                                                      "|.*TELVONEXCameraStationPro_.*\\.msi\\.txt$";
        
        /// <summary>
        /// Each read of these properties builds a new Regex from its pattern and DefaultOptions.
        /// </summary>
        public static Regex LogFileRegex => new(LogFilePattern, DefaultOptions);
        /// <summary>
        /// The first alternative of InstallationLogPattern is the same as LogFilePattern, so every
        /// name LogFileRegex accepts is accepted here too.
        /// </summary>
        public static Regex InstallationLogRegex => new Regex(InstallationLogPattern, DefaultOptions);
        /// <summary>
        /// None of the alternatives is anchored, so as a search "log.txt" also finds names such as
        /// "changelog.txt". "setup_.*\.txt" finds "setup_1.txt".
        /// </summary>
        public static Regex UpdateServiceAgentLogRegex => new Regex(@"log\.txt|TELVONEXUpdateServiceAgentSetup_.*\.txt|setup_.*\.txt", DefaultOptions);
    }
}
