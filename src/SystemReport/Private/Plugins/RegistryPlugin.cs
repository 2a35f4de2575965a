/*
 * Writes a text dump of the product's registry values into the report as registry.txt. The read
 * runs on a thread-pool task. Configured subkeys and value names are passed as exclusion lists. If
 * the read fails, the plugin logs an error and writes registry_error.txt instead.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using Telvonex.SystemReport;
using CA.Core.Diagnostics;
using CA.Core.RegistryAccess.Configuration;
using CA.Core.SystemReport.Attributes;
using IFileSystemOperations = Telvonex.SystemReport.Utilities.IFileSystemOperations;

namespace CA.Core.SystemReport.Private.Plugins;

[ServerInformation]
internal class RegistryPlugin(IFileSystemOperations fileSystemOperations,
    IRegistryReadService registryReadService)
    : ISystemReportPlugin
{
    private const string FileName = "registry.txt";
    private const string ErrorFileName = "registry_error.txt";
    private const string ErrorFileContents = "Failed to find registry values";
    /// <summary>
    /// These filters are handed to TryReadTelvonexCameraStationRegistry as its exclusion lists, one
    /// for subkeys and one for value names.
    /// </summary>
    private readonly string[] excludedRegistryKeyFilters = [AcsServerRegistryKeys.ProtectedSubKey];
    private readonly string[] excludedRegistryValueNameFilters = [AcsServerRegistryKeys.ExternalApiKeyValueName,
        AcsServerRegistryKeys.DataEncryptionKeyValueName,
        AcsServerRegistryKeys.DevelopmentDataEncryptionKeyValueName];

    public async Task AddToReportAsync(ReportParameters reportParameters, CancellationToken ct)
    {
        await AddRegistryValuesAsync(reportParameters.DestinationFolder, ct);
    }

    private async Task AddRegistryValuesAsync(string destinationFolder, CancellationToken ct)
    {
        // The synchronous registry read runs inside Task.Run. Passing ct means the task never
        // starts if cancellation was already requested.
        await Task.Run(() =>
        {
            if (!registryReadService.TryReadTelvonexCameraStationRegistry(excludedRegistryKeyFilters, 
                    excludedRegistryValueNameFilters, 
                    out var contents))
            {
                Log.Error("Failed to create Registry.txt");
                // The failure path does not check cancellation, so the error file is still
                // written.
                CreateErrorFile(destinationFolder);
                return;
            }
            
            // Cancellation is checked after the read and before writing, so a cancel during the
            // read leaves no registry.txt.
            ct.ThrowIfCancellationRequested();
            CreateFile(destinationFolder, contents);
        }, ct);
    }

    private void CreateErrorFile(string destinationFolder)
    {
        var errorFilePath = Path.Combine(destinationFolder, ErrorFileName);
        fileSystemOperations.TryCreateTextFile(errorFilePath, ErrorFileContents);
    }

    private void CreateFile(string destinationFolder, string contents)
    {
        var filePath = Path.Combine(destinationFolder, FileName);
        fileSystemOperations.TryCreateTextFile(filePath, contents);
    }
}
