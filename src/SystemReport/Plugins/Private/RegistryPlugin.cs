/*
 * Writes the server's registry values to a registry.txt file in the report, passing a pattern that
 * names the ExternalApiKey string value as a key to exclude. The work runs on a background task.
 * The save service writes a temporary file, which is read into memory and then deleted. A failed
 * delete only logs a warning. The content, minus its first two characters, is written to the
 * report. If the save fails, an error text file is written instead.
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

   using CA.Core.Diagnostics;
   using CA.Core.SystemReport.Attributes;

   /// <summary>
   /// Used to create a text file of our registry on Server.
   /// </summary>
   [ServerInformation]
   internal class RegistryPlugin : ISystemReportPlugin
   {
      private const String FileName = "registry.txt";
      private const String ErrorFileName = "registry_error.txt";
      private const String ErrorFileContents = "Failed to find registry values";
      private readonly IFileSystemOperations fileSystemOperations;
      private readonly ISaveRegistryService saveRegistryService;

      /// <summary>
      /// Each entry is a regular expression, and \b plus \s+ match the key name followed by
      /// whitespace and the REG_SZ type text.
      /// </summary>
      private readonly String[] excludedRegistryKeysFilter = {
                                                                @"\bExternalApiKey\s+REG_SZ\b"
                                                             };

      public RegistryPlugin(IFileSystemOperations fileSystemOperations, ISaveRegistryService saveRegistryService)
      {
         this.fileSystemOperations = fileSystemOperations;
         this.saveRegistryService = saveRegistryService;
      }

      public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         await this.AddRegistryValuesAsync(reportParameters.DestinationFolder, ct);
      }

      private async Task AddRegistryValuesAsync(String destinationFolder, CancellationToken ct)
      {
         // The token is passed to the task and also checked inside it just before the final write.
         await TaskEx.Run(() =>
                          {
                             String temporaryFilePath;
                             // On failure there is no temporary file to read or delete, so the
                             // method returns right after writing the error file.
                             if (!this.saveRegistryService.TrySaveTelvonexServerRegistry(this.excludedRegistryKeysFilter, out temporaryFilePath))
                             {
                                Log.Error("Failed to create Registry.txt");
                                this.CreateErrorFile(destinationFolder);
                                return;
                             }

                             // The file is read before the delete, so its content is already in
                             // memory when the temporary file goes away.
                             var fileContent = ReadFileToString(temporaryFilePath);

                             if (!this.fileSystemOperations.DeleteFile(temporaryFilePath))
                             {
                                Log.Warn($"Deleting temp file {temporaryFilePath} failed.");
                             }

                             // This drops the first two characters. A content string shorter than
                             // two characters would throw ArgumentOutOfRangeException here.
                             fileContent = fileContent.Substring(2);

                             // A cancellation raised here still leaves the temporary file deleted,
                             // because the delete has already run.
                             ct.ThrowIfCancellationRequested();
                             this.CreateFile(destinationFolder, fileContent);
                          },
                          ct);
      }

      private string ReadFileToString(string filePath)
      {
         // This blocks the worker thread until the read completes. A failed read surfaces as an
         // AggregateException from Result.
         return this.fileSystemOperations.ReadFileAsync(filePath, long.MaxValue).Result;
      }

      private void CreateErrorFile(String destinationFolder)
      {
         var file = Path.Combine(destinationFolder, ErrorFileName);
         this.fileSystemOperations.TryCreateTextFile(file, ErrorFileContents);
      }

      private void CreateFile(String destinationFolder, String contents)
      {
         var file = Path.Combine(destinationFolder, FileName);
         this.fileSystemOperations.TryCreateTextFile(file, contents);
      }
   }
}
