/*
 * Collects the Site Controller's log files and its settings file from a same-named folder under
 * CommonApplicationData. They are copied into a subfolder of the report with the same name. If the
 * source folder is missing, the plugin logs at debug level and returns without creating the
 * destination subfolder. Otherwise it copies the logs first and then the settings file,
 * overwriting existing files, with the same cancellation token passed to each copy.
 */
namespace CA.Core.SystemReport.Plugins.Private
{
   using System;
   using System.IO;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.Core.Logging;
   using Telvonex.SystemReport;
   using Telvonex.SystemReport.Utilities;

   using CA.Core.SystemReport.Attributes;

   /// <summary>
   /// Used to create a system report on Edge Host. This report includes
   /// all logs made by Logcollect application in local appdata folder.
   /// </summary>
   [ServerInformation]
   internal class EdgeHostSystemReportPlugin : ISystemReportPlugin
   {
      private const String EdgeHostDirectory = "Telvonex Site Controller";
      /// <summary>
      /// The wildcard matches names such as "a.log", "a.log.1" and "a.logx".
      /// </summary>
      private const String LogSearchPattern = "*.log*";
      private const String SettingsFileName = "sitecontrol.yml";
      private readonly IFileSystemOperations fileSystemOperations;

      public EdgeHostSystemReportPlugin(IFileSystemOperations fileSystemOperations)
      {
         this.fileSystemOperations = fileSystemOperations;
      }

      public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         var destination = Path.Combine(reportParameters.DestinationFolder, EdgeHostDirectory);
         var edgeHostDataFolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EdgeHostDirectory);

         if (!Directory.Exists(edgeHostDataFolderPath))
         {
            Log.Debug($"Edge host data folder does not exists. Path: {edgeHostDataFolderPath}");
            return;
         }

         // The destination is created only after the source folder is known to exist, so a host
         // without the Site Controller adds no empty folder.
         this.fileSystemOperations.CreateDirectoryIfNotExists(destination);

         await this.AddEdgeHostLogsAsync(edgeHostDataFolderPath, destination, ct);
         await this.AddEdgeHostConfigurationAsync(edgeHostDataFolderPath, destination, ct);
      }

      private async Task AddEdgeHostLogsAsync(string sourceFolder, string destinationFolder, CancellationToken ct)
      {
         // Only the top level of the source folder is searched, and files in subfolders are not
         // included.
         var logFiles = Directory.GetFiles(sourceFolder, LogSearchPattern);

         foreach (var file in logFiles)
         {
            // Each file keeps its own name in the destination, and true is passed as the overwrite
            // argument.
            await this.fileSystemOperations.CopyFileAsync(file,
                                                          Path.Combine(destinationFolder, Path.GetFileName(file)),
                                                          true,
                                                          ct);
         }
      }

      private async Task AddEdgeHostConfigurationAsync(string sourceFolder, string destinationFolder, CancellationToken ct)
      {
         // The settings file is copied without any check that it exists, so the outcome for a
         // missing file depends on CopyFileAsync.
         await this.fileSystemOperations.CopyFileAsync(Path.Combine(sourceFolder, SettingsFileName),
                                                       Path.Combine(destinationFolder, SettingsFileName),
                                                       true,
                                                       ct);
      }
   }
}
