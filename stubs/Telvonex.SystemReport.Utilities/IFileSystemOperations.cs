// Stand-in for the outside Telvonex.SystemReport.Utilities.IFileSystemOperations: the file work the
// system report plugins call (FileSystemOperations does it for real).
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.SystemReport.Utilities
{
    public interface IFileSystemOperations
    {
        /// <summary>Copies one file; false when the source is missing, or the destination exists and
        /// <paramref name="fileExistsOk"/> is false (then it is left as it is).</summary>
        Task<bool> CopyFileAsync(string sourceFile, string destinationFile, bool fileExistsOk, CancellationToken ct);

        /// <summary>Copies the files directly in <paramref name="sourceDirectory"/> whose names match
        /// <paramref name="fileNameFilter"/>; a missing source directory copies nothing.</summary>
        Task CopyFilesAsync(string sourceDirectory, string destinationDirectory, Regex fileNameFilter, CancellationToken ct);

        /// <summary>As CopyFilesAsync, at any depth, keeping the subfolders.</summary>
        Task CopyFilesIncludingSubfoldersAsync(string sourceDirectory, string destinationDirectory, Regex fileNameFilter, CancellationToken ct);

        void CreateDirectoryIfNotExists(string path);

        bool TryCreateTextFile(string path, string text);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        bool DeleteFile(string path);

        /// <summary>Files in <paramref name="directory"/> matching <paramref name="searchPattern"/> (null: all);
        /// none when the directory is missing.</summary>
        IEnumerable<string> EnumerateFiles(string directory, string searchPattern);

        IEnumerable<string> EnumerateFiles(string directory, string searchPattern, SearchOption searchOption);

        /// <summary>Reads at most <paramref name="maxBytes"/> bytes of a text file.</summary>
        Task<string> ReadFileAsync(string path, long maxBytes);
    }
}
