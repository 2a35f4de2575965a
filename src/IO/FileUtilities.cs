using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Telvonex.Core.Logging;
using CA.Core.IO.Private;

namespace CA.Core.IO
{
    public static class FileUtilities
    {
        /// <summary>
        /// Best-effort delete: a missing file is a no-op, and IO or access failures are logged
        /// rather than thrown. Other exceptions, such as a malformed path, still propagate.
        /// </summary>
        public static void TryDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (IOException exp)
            {
                Log.Info("Failed to delete '{0}' : {1}", path, exp);
            }
            catch (UnauthorizedAccessException exp)
            {
                Log.Info("Failed to delete '{0}' : {1}", path, exp);
            }
        }

        /// <summary>
        /// Each path is attempted independently, so one failure does not stop the remaining
        /// deletes.
        /// </summary>
        public static void TryDelete(params string[] paths)
        {
            foreach (string path in paths)
            {
                TryDelete(path);
            }
        }

        /// <summary>
        /// Gets a unique file name based on the given file path and the target directory content.
        /// </summary>
        public static string GetUniqueFileName(string filePathWithExtension)
        {
            string folder = Path.GetDirectoryName(filePathWithExtension);
            // Names are compared without extensions, so "a.txt" is renamed when "a.log" already
            // exists in the folder.
            var names = Directory.GetFiles(folder).Select(name => Path.GetFileNameWithoutExtension(name));
            string extension = Path.GetExtension(filePathWithExtension);
            string fileName = Path.GetFileNameWithoutExtension(filePathWithExtension);

            // GetUniqueName decides the new name from the existing names; only the base name
            // changes and the extension is re-attached afterwards.
            fileName = names.GetUniqueName(fileName);
            return Path.Combine(folder, fileName + extension);
        }

        /// <summary>
        /// Returns null instead of throwing when the folder cannot be listed or accessed.
        /// </summary>
        public static string TryGetUniqueFileName(string filePath)
        {
            try
            {
                return GetUniqueFileName(filePath);
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (IOException)
            {
            }

            return null;
        }

        /// <summary>
        /// Recursively enumerates the files of a folder and all of its sub-folders.
        /// Folders that cannot be accessed are skipped.
        /// </summary>
        /// <param name="rootDirectory">The root of the search.</param>
        /// <param name="fileRegex">A filter that is applied on the file names.</param>
        /// <param name="directoryRegex">A filter that is applied on the directory names.</param>
        /// <returns>The matching files in this particular folder and all sub-folders.</returns>
        public static IEnumerable<string> RecursiveFileWalk(string rootDirectory, Regex fileRegex, Regex directoryRegex)
        {
            // Files at this level are yielded before descending, so results come out parent-first,
            // depth-first.
            var files = TryGetFiles(rootDirectory);

            foreach (var file in files)
            {
                // The regex is matched against the listed path, not the bare file name, so
                // patterns must allow for the directory part.
                if (fileRegex == null || fileRegex.Match(file).Success)
                    yield return Path.GetFullPath(file);
            }

            // An unreadable directory yields nothing instead of aborting the whole walk.
            var dirs = TryGetDirectories(rootDirectory);
            foreach (var dir in dirs)
            {
                // A directory that fails the filter is pruned with its whole subtree, even if
                // deeper folders would match.
                if (directoryRegex == null || directoryRegex.Match(dir).Success)
                {
                    foreach (var nextDir in RecursiveFileWalk(dir, fileRegex, directoryRegex))
                        yield return Path.GetFullPath(nextDir);
                }
            }
        }

        /// <summary>
        /// Copies an existing file to a new file. Overwriting a file of the same name is not allowed. The copy operation is done in thread background mode.
        /// </summary>
        /// <param name="sourceFileName">
        /// The file to copy.
        /// </param>
        /// <param name="destinationFileName">
        /// The name of the destination file. This cannot be a directory or an existing file.
        /// </param>
        public static void CopyFileInBackground(string sourceFileName, string destinationFileName)
        {
            // The scope is disposed right after the copy, which restores normal IO priority even
            // if File.Copy throws.
            using (ThreadUtility.EnterBackgroundProcessingMode())
                File.Copy(sourceFileName, destinationFileName);
        }

        /// <summary>
        /// One path segment: it may not contain reserved characters or tabs, and it may not end
        /// with a dot.
        /// </summary>
        private const string FileFolderName = @"[^<>:""/\\|?*\t]*[^<>:""/\\|?*\t.]";
        private const string NotAllowedChars = @"<>:""/\\|?*\t";
        /// <summary>
        /// The root is either a drive letter such as "C:" or a UNC server prefix such as
        /// "\\server".
        /// </summary>
        private const string Root = @"(?:[a-zA-Z]:|\\\\[^" + NotAllowedChars + @" ]+)";
        /// <summary>
        /// The whole path is root plus one or more backslash-separated segments, so "C:\" alone or
        /// a relative path fails.
        /// </summary>
        private static readonly Regex FilePathRegex = new Regex("^" + Root + @"(\\" + FileFolderName + ")+$");

        /// <summary>
        /// Checks if a file can be opened with read access.
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>Returns whether the file specified is existing and readable.</returns>
        public static bool CanOpenFile(string path)
        {
            // The syntax check runs first, so relative paths return false even if they would open.
            if (!IsValidFilePath(path))
                return false;
            try
            {
                // ReadWrite sharing lets the probe succeed while another process holds the file
                // open for writing.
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
            catch (System.Security.SecurityException)
            {
            }

            return false;
        }

        /// <summary>
        /// Checks if a file path has a valid syntax.
        /// <para>This method does not check if the file exists.</para>
        /// </summary>
        /// <param name="path">The path to the file.</param>
        /// <returns>Returns whether the file path is valid.</returns>
        public static bool IsValidFilePath(string path)
        {
            // This is syntax only; null is rejected here instead of throwing inside Match.
            return path != null && FilePathRegex.Match(path).Success;
        }

        private static string[] TryGetFiles(string directory)
        {
            try
            {
                return Directory.GetFiles(directory);
            }
            catch (UnauthorizedAccessException)
            {
                return new string[0];
            }
            catch (IOException)
            {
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
                return new string[0];
            }
        }


    }
}
