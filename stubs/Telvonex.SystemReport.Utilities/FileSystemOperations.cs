// Stand-in for the outside Telvonex.SystemReport.Utilities.FileSystemOperations: does the report plugins'
// file work for real with System.IO (copies, listings, text files).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;

namespace Telvonex.SystemReport.Utilities
{
    public class FileSystemOperations : IFileSystemOperations
    {
        public async Task<bool> CopyFileAsync(string sourceFile, string destinationFile, bool fileExistsOk, CancellationToken ct)
        {
            if (!File.Exists(sourceFile))
            {
                Log.Warn($"File '{sourceFile}' does not exist and is not copied.");
                return false;
            }

            if (!fileExistsOk && File.Exists(destinationFile))
            {
                return false;
            }

            CreateDirectoryIfNotExists(Path.GetDirectoryName(destinationFile));
            using (var source = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 81920, true))
            using (var destination = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true))
            {
                await source.CopyToAsync(destination, 81920, ct).ConfigureAwait(false);
            }

            return true;
        }

        public Task CopyFilesAsync(string sourceDirectory, string destinationDirectory, Regex fileNameFilter, CancellationToken ct) =>
            CopyMatchingFilesAsync(sourceDirectory, destinationDirectory, fileNameFilter, SearchOption.TopDirectoryOnly, ct);

        public Task CopyFilesIncludingSubfoldersAsync(string sourceDirectory, string destinationDirectory, Regex fileNameFilter, CancellationToken ct) =>
            CopyMatchingFilesAsync(sourceDirectory, destinationDirectory, fileNameFilter, SearchOption.AllDirectories, ct);

        public void CreateDirectoryIfNotExists(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public bool TryCreateTextFile(string path, string text)
        {
            try
            {
                CreateDirectoryIfNotExists(Path.GetDirectoryName(path));
                File.WriteAllText(path, text ?? string.Empty, Encoding.UTF8);
                return true;
            }
            catch (IOException e)
            {
                Log.Warn($"Could not write '{path}'", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn($"Could not write '{path}'", e);
            }

            return false;
        }

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public bool FileExists(string path) => File.Exists(path);

        public bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (IOException e)
            {
                Log.Warn($"Could not delete '{path}'", e);
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Warn($"Could not delete '{path}'", e);
            }

            return false;
        }

        public IEnumerable<string> EnumerateFiles(string directory, string searchPattern) =>
            EnumerateFiles(directory, searchPattern, SearchOption.TopDirectoryOnly);

        public IEnumerable<string> EnumerateFiles(string directory, string searchPattern, SearchOption searchOption) =>
            Directory.Exists(directory)
                ? Directory.EnumerateFiles(directory, searchPattern ?? "*", searchOption)
                : Enumerable.Empty<string>();

        public async Task<string> ReadFileAsync(string path, long maxBytes)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096, true))
            {
                var buffer = new byte[Math.Min(stream.Length, maxBytes)];
                var read = 0;
                while (read < buffer.Length)
                {
                    var n = await stream.ReadAsync(buffer, read, buffer.Length - read).ConfigureAwait(false);
                    if (n == 0)
                    {
                        break;
                    }

                    read += n;
                }

                using (var reader = new StreamReader(new MemoryStream(buffer, 0, read), Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private async Task CopyMatchingFilesAsync(string sourceDirectory, string destinationDirectory, Regex fileNameFilter, SearchOption searchOption, CancellationToken ct)
        {
            if (!Directory.Exists(sourceDirectory))
            {
                Log.Warn($"Folder '{sourceDirectory}' does not exist; no files copied from it.");
                return;
            }

            var root = Path.GetFullPath(sourceDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var file in Directory.EnumerateFiles(sourceDirectory, "*", searchOption))
            {
                ct.ThrowIfCancellationRequested();
                if (!fileNameFilter.IsMatch(Path.GetFileName(file)))
                {
                    continue;
                }

                var relativePath = Path.GetFullPath(file).Substring(root.Length);
                await CopyFileAsync(file, Path.Combine(destinationDirectory, relativePath), true, ct).ConfigureAwait(false);
            }
        }
    }
}
