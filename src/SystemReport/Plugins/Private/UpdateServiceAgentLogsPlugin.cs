/*
 * Copies the update service agent's log and setup text files from a fixed folder under
 * CommonApplicationData, including subfolders. They go into an "Update Service Agent" subfolder of
 * the report, which is created first. Files are picked by UpdateServiceAgentLogRegex. That pattern
 * is unanchored, so any name containing "log.txt", such as "changelog.txt", also matches, as do
 * names containing "setup_" followed later by ".txt".
 */
namespace CA.Core.SystemReport.Plugins.Private
{
   using System;
   using System.IO;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.SystemReport;
   using Telvonex.SystemReport.Utilities;

   using CA.Core.SystemReport.Attributes;

   /// <summary>
   /// Used to create a system report on Servers. See <see cref="SystemReportConstants"/> for
   /// file types included in the report.
   /// </summary>
   [ServerInformation]
   internal class UpdateServiceAgentLogsPlugin : ISystemReportPlugin
   {
      private const String UpdateServiceAgentLogsPath = @"Telvonex Communications\TELVONEX Update Service Agent";
      private readonly IFileSystemOperations fileSystemOperations;

      public UpdateServiceAgentLogsPlugin(IFileSystemOperations fileSystemOperations)
      {
         this.fileSystemOperations = fileSystemOperations;
      }

      public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         await this.AddUpdateServiceAgentLogsAsync(reportParameters.DestinationFolder, ct);
      }

      private async Task AddUpdateServiceAgentLogsAsync(String destinationFolder, CancellationToken ct)
      {
         var commonApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
         var logDirectory = Path.Combine(commonApplicationData, UpdateServiceAgentLogsPath);

         var updateServiceAgentDestination = Path.Combine(destinationFolder, "Update Service Agent");
         this.fileSystemOperations.CreateDirectoryIfNotExists(updateServiceAgentDestination);

         // Unlike the other plugins, this copy walks subfolders of the source folder too.
         await this.fileSystemOperations.CopyFilesIncludingSubfoldersAsync(logDirectory, updateServiceAgentDestination, SystemReportConstants.UpdateServiceAgentLogRegex, ct);
      }
   }
}
