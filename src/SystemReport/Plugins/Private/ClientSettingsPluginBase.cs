/*
 * Copies the current version's client settings XML files into a ClientSettings subfolder of the
 * report. If the copy fails with a non-fatal exception, it writes an error text file to the report
 * root, logs the path at debug level and rethrows. Derived classes reach this through the virtual
 * AddToReportAsync.
 */
namespace CA.Core.SystemReport.Plugins.Private
{
   using System;
   using System.IO;
   using System.Text.RegularExpressions;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.Core.Logging;
   using Telvonex.SystemReport;
   using Telvonex.SystemReport.Utilities;

   using CA.Core.ApplicationSettings;

   public abstract class ClientSettingsPluginBase : ISystemReportPlugin
   {
      private const string ClientSettingsName = "ClientSettings";
      private const string ClientSettingsErrorFileName = "client_settings_error.txt";
      private const string FailureMessage = "Could not create report of client settings";
      private readonly string clientSettingsPath;
      private readonly IFileSystemOperations fileSystemOperations;
      /// <summary>
      /// The pattern is unanchored and needs at least one character before ".xml", so "a.xml" and
      /// "a.xml.bak" both match but ".xml" alone does not.
      /// </summary>
      private static readonly Regex XmlFilter = new Regex(@".+\.xml");

      protected ClientSettingsPluginBase(ILocations locations, IFileSystemOperations fileSystemOperations)
      {
         // The settings path is read once, at construction, and that stored value is used for
         // every report.
         this.clientSettingsPath = locations.ClientSettingsFolderPathCurrentVersion;
         this.fileSystemOperations = fileSystemOperations;
      }

      /// <summary>
      /// Virtual so that a derived plugin can add its own steps around the settings copy.
      /// </summary>
      public virtual async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         await this.AddClientSettingsToReportAsync(reportParameters.DestinationFolder, ct);
      }

      private async Task AddClientSettingsToReportAsync(String destinationFolder, CancellationToken ct)
      {
         var clientSettingsDestinationPath = Path.Combine(destinationFolder, ClientSettingsName);
         this.fileSystemOperations.CreateDirectoryIfNotExists(clientSettingsDestinationPath);
         try
         {
            await this.fileSystemOperations.CopyFilesAsync(this.clientSettingsPath, clientSettingsDestinationPath, XmlFilter, ct);
         }
         catch (Exception exception) when (exception.IsNotFatal())
         {
            // The error file goes to the report root, not into the ClientSettings subfolder.
            var clientSettingsErrorFile = Path.Combine(destinationFolder, ClientSettingsErrorFileName);
            Log.Debug($"Error writing client settings to system report, creating file {clientSettingsErrorFile}");
            this.fileSystemOperations.TryCreateTextFile(clientSettingsErrorFile, FailureMessage);
            // Rethrowing keeps the original stack trace, and the caller still sees the failure
            // after the error file is written.
            throw;
         }


      }
   }
}
