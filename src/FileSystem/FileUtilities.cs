/*
 * Static helpers for files and paths on disk. They check that a path has an absolute drive or UNC
 * form, test whether a file can be opened, delete files while logging access or I/O failures, pick
 * a file name not yet used in a directory, walk a directory tree lazily and copy a file inside a
 * background-processing scope. The path pattern is built once from its pieces and is shared by
 * IsValidFilePath and CanOpenFile. The private TryGet helpers turn unreadable or non-directory
 * paths into empty arrays, so the walk keeps going.
 */
using CA.Core.FileSystem.Private.BackgroundProcessing;
using Telvonex.Core.Logging;
using System.Security;
using System.Text.RegularExpressions;

namespace CA.Core.FileSystem;

public static class FileUtilities
{
    /// <summary>
    /// One path segment is any run of characters outside the forbidden set whose last character is
    /// also not a dot, so "file." and ".." fail while ".git" passes.
    /// </summary>
    private static readonly string FileFolderName = @"[^<>:""/\\|?*\t]*[^<>:""/\\|?*\t.]";
    /// <summary>
    /// The root is either a drive letter with a colon, such as "C:", or a UNC server prefix such as
    /// "\\server" whose name has no spaces.
    /// </summary>
    private static readonly string Root = @"(?:[a-zA-Z]:|\\\\[^<>:""/\\|?*\t ]+)";
    /// <summary>
    /// The pattern is anchored at both ends and needs a root followed by one or more
    /// backslash-separated segments. "C:\dir\a.txt" matches, while "C:\", "C:\dir\" (empty last
    /// segment), relative paths and paths with forward slashes do not.
    /// </summary>
    private static readonly Regex FilePathRegex = new($@"^{Root}(\\{FileFolderName})+$");
    private const string NotAllowedChars = @"<>:""/\\|?*\t";

    public static void TryDelete(string path)
    {
        try
        {
            // A missing file is a silent no-op; an I/O or access failure during the delete is
            // logged at info level and swallowed.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException ex)
        {
            Log.Info("Failed to delete '{0}' : {1}", path, ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.Info("Failed to delete '{0}' : {1}", path, ex);
        }
    }

    public static bool CanOpenFile(string path)
    {
        // A path without the absolute form that FilePathRegex requires is rejected without
        // touching the disk.
        if (!IsValidFilePath(path))
        {
            return false;
        }

        try
        {
            // Opening read-only with FileShare.ReadWrite lets a file that another process holds
            // open for writing still count as openable. The stream is disposed at once, so only
            // the open itself is tested.
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return true;
            }
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
        }
        catch (SecurityException)
        {
        }

        return false;
    }

    public static bool IsValidFilePath(string path)
    {
        return path == null ? false : FilePathRegex.IsMatch(path);
    }

    public static bool IsPathTooLong(string filePath)
    {
        // Counts the characters of the whole string; a null argument throws instead of returning
        // false.
        return filePath.Length > 260;
    }

    public static void TryDelete(params string[] paths)
    {
        foreach (var path in paths)
        {
            // Each path is handled on its own, so one failing delete does not stop the rest.
            TryDelete(path);
        }
    }

    public static string GetUniqueFileName(string filePathWithExtension)
    {
        var directoryPath = Path.GetDirectoryName(filePathWithExtension);
        // The names handed to GetUniqueName have their extensions stripped, so both "report.pdf"
        // and "report.txt" in the folder appear as "report".
        var existingFileNames = Directory.GetFiles(directoryPath).Select(name => Path.GetFileNameWithoutExtension(name));
        var extension = Path.GetExtension(filePathWithExtension);
        var fileName = Path.GetFileNameWithoutExtension(filePathWithExtension);
        fileName = existingFileNames.GetUniqueName(fileName);
        // The original extension is put back on whatever base name GetUniqueName returns, in the
        // directory of the input path.
        return Path.Combine(directoryPath, fileName + extension);
    }

    public static string? TryGetUniqueFileName(string filePath)
    {
        try
        {
            // Access denial and I/O errors from listing the directory, including a directory that
            // does not exist, become null.
            return GetUniqueFileName(filePath);
        }
        catch (UnauthorizedAccessException)
        {
        }
        catch (IOException)
        {
            // The directory is Read-only or the disk is full.
        }

        return null;
    }

    /// <summary>
    /// Lazy recursive walk; unreadable directories and paths that are files yield nothing instead
    /// of throwing. The regexes match the listed path, not just the name.
    /// </summary>
    public static IEnumerable<string> RecursiveFileWalk(
        string rootDirectory,
        Regex? fileRegex,
        Regex? directoryRegex)
    {
        foreach (var file in TryGetFiles(rootDirectory))
        {
            // A null regex means no filtering. A given regex is tested against the path as
            // Directory.GetFiles returns it, which includes the root directory prefix.
            if (fileRegex == null || fileRegex.IsMatch(file))
            {
                yield return Path.GetFullPath(file);
            }
        }

        // Subdirectories are visited only after every file of the current directory has been
        // yielded. A directory rejected by directoryRegex is pruned together with everything below
        // it.
        foreach (var directory in TryGetDirectories(rootDirectory))
        {
            if (directoryRegex == null || directoryRegex.IsMatch(directory))
            {
                foreach (var file in RecursiveFileWalk(directory, fileRegex, directoryRegex))
                {
                    // Results of the recursive call are already full paths, so applying
                    // GetFullPath again leaves them unchanged.
                    yield return Path.GetFullPath(file);
                }
            }
        }
    }

    public static void CopyFileInBackground(string sourceFileName, string destinationFileName)
    {
        // The mode is left when the using scope disposes, even when File.Copy throws, for example
        // because the destination already exists.
        using (ThreadUtility.EnterBackgroundProcessingMode())
        {
            File.Copy(sourceFileName, destinationFileName);
        }
    }

    private static string[] TryGetFiles(string directory)
    {
        try
        {
            // IOException also covers a directory that no longer exists, so a folder removed
            // during a walk is skipped.
            return Directory.GetFiles(directory);
        }
        catch (UnauthorizedAccessException)
        {
            return new string[0];
        }
        catch (IOException)
        {
            // The path is a file.
            return new string[0];
        }
    }

    private static string[] TryGetDirectories(string directory)
    {
        try
        {
            return Directory.GetDirectories(directory);
        }
        catch (UnauthorizedAccessException)
        {
            return new string[0];
        }
        catch (IOException)
        {
            // The path is a file.
            return new string[0];
        }
    }
}
