/*
 * Reads file version information through FileVersionInfo and wraps it as IFileVersionInfo, either
 * for the running process's executable or for a given path. Lookup failures are logged and turned
 * into null. The executable's result is computed at most once per instance and then cached, null
 * included.
 */
using System.Diagnostics;
using Telvonex.Core.Logging;
using CA.Core.FileSystem.Private;

namespace CA.Core.FileSystem;

public class FileVersionUtilities : IFileVersionUtilities
{
    private readonly Lazy<IFileVersionInfo?> entryAssemblyFileVersionInfoOrNull = new Lazy<IFileVersionInfo?>(TryGetFileVersionInfoForEntryAssembly);

    public IFileVersionInfo GetInfoForEntryAssembly()
    {
        // A failed lookup is cached as null, so every later call on this instance also throws
        // InvalidOperationException.
        return this.entryAssemblyFileVersionInfoOrNull.Value
            ?? throw new InvalidOperationException("Could not get the file version of the entry assembly");
    }

    public bool TryGetInfoForFile(string path, out IFileVersionInfo fileVersionInfo)
    {
        // On failure the out parameter is null despite its non-nullable type, and the method
        // returns false.
        return (fileVersionInfo = TryGetFileVersionInfoForPath(path)!) != null;
    }

    private static IFileVersionInfo? TryGetFileVersionInfoForEntryAssembly()
    {
        var location = Environment.ProcessPath;
        if (string.IsNullOrEmpty(location))
        {
            Log.Error("Failed to retrieve the location of the entry assembly.");
            return null;
        }

        return TryGetFileVersionInfoForPath(location);
    }

    private static IFileVersionInfo? TryGetFileVersionInfoForPath(string pathToFile)
    {
        try
        {
            // Only FileNotFoundException is turned into null; other exceptions from GetVersionInfo
            // propagate.
            return new FileVersionInfoWrapper(FileVersionInfo.GetVersionInfo(pathToFile));
        }
        catch (FileNotFoundException ex)
        {
            Log.Error($"Failed retrieving file version info for '{pathToFile}'. {ex}");
            return null;
        }
    }
}
