/*
 * Gathers server-side logs into the report. Database maintainer logs are copied first, into their
 * own subfolder, whatever the product version. If the file version is blank, an error text file is
 * written and the remaining steps are skipped. Otherwise it copies server logs and then service
 * control logs, both into the report root. Installation logs go into an Installation subfolder, or
 * an error file is written there if the source folder is missing. Every copy uses LogFileRegex and
 * the same cancellation token.
 */
namespace CA.Core.SystemReport.Plugins.Private
{
   using System;
   using System.Globalization;
   using System.IO;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.SystemReport;
   using Telvonex.SystemReport.Utilities;

   using CA.Core.ApplicationSettings;
   using CA.Core.SystemReport.Attributes;

   /// <summary>
   /// Used to create a system report on Servers. See <see cref="SystemReportConstants"/> for
   /// file types included in the report.
   /// </summary>
   [ServerInformation]
   internal class ServerLogsPlugin : ISystemReportPlugin
   {
      private const String DbMaintainerLogsPath = @"Telvonex Communications\TELVONEX Database Maintainer";
      private const String InstallationDirectory = "Installation";
      private const String DbMaintainerDirectory = "DatabaseMaintainer";
      private const String ErrorFileName = "log_error.txt";
      private const String FailedToParseVersion = "Could not parse installed program version";
      /// <summary>
      /// The {0} placeholder takes the installation log folder path.
      /// </summary>
      private const String InstallationDirNotExist = "Failed to add some files from directory: {0}";
      private readonly IProductInformation productInformation;
      private readonly IFileSystemOperations fileSystemOperations;
      private readonly ILocations locations;

      public ServerLogsPlugin(IProductInformation productInformation, IFileSystemOperations fileSystemOperations, ILocations locations)
      {
         this.productInformation = productInformation;
         this.fileSystemOperations = fileSystemOperations;
         this.locations = locations;
      }

      public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         // This runs before the version check, so maintainer logs are collected even when the
         // version cannot be read.
         await this.AddDbMaintainerLogsAsync(reportParameters.DestinationFolder, ct);

         if (String.IsNullOrWhiteSpace(this.productInformation.FileVersion))
         {
            this.fileSystemOperations.TryCreateTextFile(Path.Combine(reportParameters.DestinationFolder, ErrorFileName), FailedToParseVersion);
            return;
         }

         await this.AddServerLogsAsync(reportParameters.DestinationFolder, ct);
         await this.AddAdminLogsAsync(reportParameters.DestinationFolder, ct);
         await this.AddInstallationLogsAsync(reportParameters.DestinationFolder, ct);
      }

      private async Task AddAdminLogsAsync(String destinationFolder, CancellationToken ct)
      {
         // These service control logs go to the report root, the same folder as the server logs
         // copied just before.
         await this.fileSystemOperations.CopyFilesAsync(this.locations.ServiceControlLogsFolderPathCurrentVersion,
                                                        destinationFolder,
                                                        SystemReportConstants.LogFileRegex,
                                                        ct);
      }

      private async Task AddServerLogsAsync(String destinationFolder, CancellationToken ct)
      {
         await this.fileSystemOperations.CopyFilesAsync(this.locations.ServerLogsFolderPathCurrentVersion, destinationFolder, SystemReportConstants.LogFileRegex, ct);
      }

      private async Task AddInstallationLogsAsync(String destinationFolder, CancellationToken ct)
      {
         var destination = Path.Combine(destinationFolder, InstallationDirectory);
         // The folder is created before the existence check so that the error file below has a
         // place to go.
         this.fileSystemOperations.CreateDirectoryIfNotExists(destination);

         var installationLogDir = this.locations.InstallationLogFolderPathCurrentVersion;
         // Only this step checks its source folder. The other copy steps pass their source paths
         // straight to CopyFilesAsync.
         if (!this.fileSystemOperations.DirectoryExists(installationLogDir))
         {
            // For a missing folder C:\Logs, the file reads "Failed to add some files from
            // directory: C:\Logs", formatted with the invariant culture.
            this.fileSystemOperations.TryCreateTextFile(Path.Combine(destination, ErrorFileName), String.Format(CultureInfo.InvariantCulture, InstallationDirNotExist, installationLogDir));
            return;
         }

         await this.fileSystemOperations.CopyFilesAsync(installationLogDir, destination, SystemReportConstants.LogFileRegex, ct);
      }

      private async Task AddDbMaintainerLogsAsync(String destinationFolder, CancellationToken ct)
      {
         var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         var logDirectory = Path.Combine(commonApplicationData, DbMaintainerLogsPath);

         var destinationDbMaintainer = Path.Combine(destinationFolder, DbMaintainerDirectory);
         // The DatabaseMaintainer subfolder is created even if the source folder holds no logs.
         this.fileSystemOperations.CreateDirectoryIfNotExists(destinationDbMaintainer);

         await this.fileSystemOperations.CopyFilesAsync(logDirectory, destinationDbMaintainer, SystemReportConstants.LogFileRegex, ct);
      }
   }
}
