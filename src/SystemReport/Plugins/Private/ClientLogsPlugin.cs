/*
 * Copies the current version's client log files into a system report folder. If the product file
 * version is blank or whitespace, it writes a one-line error text file to the report folder
 * instead and copies nothing. Otherwise it awaits two copies in sequence, both filtered by
 * LogFileRegex and both given the same cancellation token. Client logs land directly in the report
 * folder, and installation logs go into an Installation subfolder.
 */
namespace CA.Core.SystemReport.Plugins.Private
{
   using System;
   using System.IO;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.SystemReport;
   using Telvonex.SystemReport.Utilities;

   using CA.Core.ApplicationSettings;
   using CA.Core.SystemReport.Attributes;

   /// <summary>
   /// Can be used to locate log files for each version from client systems.
   /// </summary>
   [ClientInformation]
   internal class ClientLogsPlugin : ISystemReportPlugin
   {
      private const string InstallationDirectory = "Installation";
      private const string ErrorFileName = "log_error.txt";
      private const string FailedToParseVersion = "Could not parse installed program version";
      private readonly IProductInformation productInformation;
      private readonly IFileSystemOperations fileSystemOperations;
      private readonly ILocations locations;

      public ClientLogsPlugin(IProductInformation productInformation, IFileSystemOperations fileSystemOperations, ILocations locations)
      {
         this.productInformation = productInformation;
         this.fileSystemOperations = fileSystemOperations;
         this.locations = locations;
      }

      public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         // A blank version stops the plugin before any copying, so no logs are added at all in
         // that case.
         if (String.IsNullOrWhiteSpace(this.productInformation.FileVersion))
         {
            // The error file sits at the report root under the same name that ServerLogsPlugin
            // uses for its own version failure.
            var errorFile = Path.Combine(reportParameters.DestinationFolder, ErrorFileName);
            this.fileSystemOperations.TryCreateTextFile(errorFile, FailedToParseVersion);
            return;
         }

         await this.AddClientLogsAsync(reportParameters.DestinationFolder, ct);
         await this.AddInstallationLogsAsync(reportParameters.DestinationFolder, ct);
      }

      private async Task AddInstallationLogsAsync(String destinationDirectory, CancellationToken ct)
      {
         var destinationInstallationDir = Path.Combine(destinationDirectory, InstallationDirectory);
         // The subfolder is created before the copy so the copy has an existing target folder.
         this.fileSystemOperations.CreateDirectoryIfNotExists(destinationInstallationDir);

         var installationDirectory = this.locations.InstallationLogFolderPathCurrentVersion;
         await this.fileSystemOperations.CopyFilesAsync(installationDirectory, destinationInstallationDir, SystemReportConstants.LogFileRegex, ct);
      }

      private async Task AddClientLogsAsync(String destinationDirectory, CancellationToken ct)
      {
         var currentVersionClientFolder = this.locations.ClientLogsFolderPathCurrentVersion;
         // No subfolder is used here, so client log files sit beside every other file written to
         // the report root.
         await this.fileSystemOperations.CopyFilesAsync(currentVersionClientFolder, destinationDirectory, SystemReportConstants.LogFileRegex, ct);
      }
   }
}
