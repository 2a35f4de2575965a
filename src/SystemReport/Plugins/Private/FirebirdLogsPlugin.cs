/*
 * Copies Firebird log files from a fixed subfolder of the server installation path into a Firebird
 * subfolder of the report. The presence check and the copy filter differ. The check uses the
 * "firebird.log*" wildcard, while the copy uses LogFileRegex, which takes any name ending in
 * ".log" or ".log." followed by digits. A file such as "firebird.log.old" therefore passes the
 * check but is not copied. A file such as "other.log" is copied without passing the check.
 */
namespace CA.Core.SystemReport.Plugins.Private
{
   using System.IO;
   using System.Linq;
   using System.Threading;
   using System.Threading.Tasks;

   using Telvonex.SystemReport;
   using Telvonex.SystemReport.Utilities;

   using CA.Core.ApplicationSettings;
   using CA.Core.SystemReport.Attributes;

   /// <summary>
   /// Used to create a firebird log on Server.
   /// </summary>
   [ServerInformation]
   public class FirebirdLogsPlugin : ISystemReportPlugin
   {
      private const string FirebirdSourceDirectorySubPath = "Firebird3_x64";
      private const string FirebirdDestinationDirectory = "Firebird";
      private const string FirebirdLogSearchPattern = "firebird.log*";

      private readonly IFileSystemOperations fileSystemOperations;
      private readonly ILocations locations;

      public FirebirdLogsPlugin(IFileSystemOperations fileSystemOperations, ILocations locations)
      {
         this.fileSystemOperations = fileSystemOperations;
         this.locations = locations;
      }

      public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
      {
         await this.AddFirebirdLogsToReportAsync(reportParameters.DestinationFolder, ct);
      }

      private async Task AddFirebirdLogsToReportAsync(string destinationDirectory, CancellationToken ct)
      {
         var sourceDirectory = Path.Combine(this.locations.ServerInstallationPath, FirebirdSourceDirectorySubPath);
         // The enumeration decides only whether to go on. The files it finds are not the ones
         // handed to the copy.
         var logFiles = this.fileSystemOperations.EnumerateFiles(sourceDirectory, FirebirdLogSearchPattern);

         //There are no .log files to be added to report.
         if(!logFiles.Any())
         {
            return;
         }

         // The parameter is reassigned so that the copy below targets the Firebird subfolder
         // rather than the report root.
         destinationDirectory = Path.Combine(destinationDirectory, FirebirdDestinationDirectory);
         this.fileSystemOperations.CreateDirectoryIfNotExists(destinationDirectory);
          //There are .log files which needs to be added to report.
         await this.fileSystemOperations.CopyFilesAsync(sourceDirectory,
                                                        destinationDirectory, 
                                                        SystemReportConstants.LogFileRegex, 
                                                        ct);
      }
   }
}
