/*
 * Copies the most recent PostgreSQL ".log" files from the top of the log folder into a
 * "PostgreSQL" subfolder. Files are taken newest first, and copying stops before the running total
 * would exceed MaxLogBytes.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.SystemReport;
using CA.Core.ApplicationSettings;
using CA.Core.SystemReport.Attributes;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins;

/// <summary>
/// Adds a PostgreSQL subfolder. The plugin aims to get the last PostgreSQL server logs to the size, using a size limitation
/// </summary>
[ServerInformation]
public class PostgreSqlLogsPlugin : ISystemReportPlugin
{
     private const string PostgreSqlDestinationDirectory = "PostgreSQL";
    /// <summary>
    /// 524,288,000 bytes is 500 × 1024 × 1024, or 500 MiB.
    /// </summary>
    private const long MaxLogBytes = 524_288_000L;

    private readonly IFileSystemOperations fileSystemOperations;
    private readonly ILocations locations;

    public PostgreSqlLogsPlugin(IFileSystemOperations fileSystemOperations, ILocations locations)
    {
        this.fileSystemOperations = fileSystemOperations;
        this.locations = locations;
    }

    public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
    {
        string destinationDirectory = Path.Combine(reportParameters.DestinationFolder, PostgreSqlDestinationDirectory);

        fileSystemOperations.CreateDirectoryIfNotExists(destinationDirectory);

        // Files are ordered by last write time, newest first, so the size cap keeps the latest
        // logs.
        var logFiles = fileSystemOperations.EnumerateFiles(locations.PostgreSqlLogPath, "*.log", SearchOption.TopDirectoryOnly)
            .Select(logFile => new FileInfo(logFile))
            .OrderByDescending(logFile => logFile.LastWriteTimeUtc);

        long copiedBytes = 0;
        int copiedCount = 0;

        foreach (var logFile in logFiles)
        {
            // The first file is always copied, even if it alone is larger than the cap. Copying
            // stops at the first file that does not fit, without trying smaller older ones. For
            // example, with files of 300, 150 and 100 MiB, the totals are 300 and then 450; adding
            // 100 would give 550, so the loop stops.
            if (copiedCount > 0 && copiedBytes + logFile.Length > MaxLogBytes)
            {
                break;
            }

            // The total is counted before the copy, whatever the copy's outcome.
            copiedBytes += logFile.Length;
            copiedCount++;

            // The final true argument differs from the false used by CertificateFilesPlugin.
            await fileSystemOperations.CopyFileAsync(
                logFile.FullName,
                Path.Combine(destinationDirectory, logFile.Name),
                true,
                ct);
        }
    }
}
