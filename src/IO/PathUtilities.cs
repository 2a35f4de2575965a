using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;
using CA.Core.IO.Private;

namespace CA.Core.IO
{
    public static class PathUtilities
    {
        private static readonly char ReplacementChar = '-';

        /// <summary>
        /// Most of the old UNC path validation assumed that a valid UNC path must explicitly have a particular format with regard to its first character(s).
        /// There are, however, other conventions that can be used for UNC paths, specifically DOS device paths, and as such our assumptions lead to us rejecting valid paths.
        /// </summary>
        private static readonly string ForbiddenNetworkShareCharacters = "\"<>:/|?*";


        /// <summary>
        /// Returns the path to the 'My Pictures' folder in the current Windows users profile.
        /// </summary>
        /// <returns>A <see cref="System.String" /> containing the path of the 'My Pictures' folder in the current Windows users profile</returns>
        public static string GetMyPicturesPath()
        {
            string myPicturesPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            // Windows will return an empty string when the user does not have a profile.
            // The ExtractStart application is commonly run when no user is logged on so we need to find
            // an alternative location in addition to the 'My Documents' folder.

            return IsPathValid(myPicturesPath)
                ? myPicturesPath
                : GetMyDocumentsPath();
        }

        /// <summary>
        /// Returns the path to the 'My Music' folder in the current Windows users profile.
        /// </summary>
        /// <returns>A <see cref="System.String" /> containing the path of the 'My Music' folder in the current Windows users profile.</returns>
        public static string GetMyMusicPath()
        {
            string myMusicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);

            // Windows will return an empty string when the user does not have a profile.
            // The ExtractStart application is commonly run when no user is logged on so we need to find
            // an alternative location in addition to the 'My Documents' folder.

            return IsPathValid(myMusicPath)
                ? myMusicPath
                : GetMyDocumentsPath();
        }

        /// <summary>
        /// Returns the path to the 'My Documents' folder in the current Windows users profile.
        /// </summary>
        /// <returns>A <see cref="System.String" /> containing the path of the 'My Documents' folder in the current Windows users profile.</returns>
        public static string GetMyDocumentsPath()
        {
            string myDocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // Windows will return an empty string when the user does not have a profile.
            // The ExtractStart application is commonly run when no user is logged on so we need to find
            // an alternative location in addition to the 'My Documents' folder.

            return IsPathValid(myDocumentsPath)
                ? myDocumentsPath
                : Environment.GetEnvironmentVariable("SystemDrive") + "\\";
        }

        /// <summary>
        /// Falls back to the system drive root, e.g. "C:\", when there is no profile folder.
        /// </summary>
        public static string GetCurrentUserApplicationDataLocalSettings()
        {
            string localDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // Windows will return an empty string when the user does not have a profile.
            // The ExtractStart application is commonly run when no user is logged on so we need to find
            // an alternative location in addition to the 'LocalApplicationData' folder.

            return IsPathValid(localDataPath)
                ? localDataPath
                : Environment.GetEnvironmentVariable("SystemDrive") + "\\";
        }

        /// <summary>
        /// Creates missing ancestors first by recursing to the root. A null Parent past a missing
        /// root would fail.
        /// </summary>
        public static void CreateDirectoryIfMissing(DirectoryInfo verifyDir)
        {
            if (verifyDir.Exists)
            {
                return;
            }

            // recursively make sure the parent folders exist as well
            CreateDirectoryIfMissing(verifyDir.Parent);

            verifyDir.Create();
        }

        /// <summary>
        /// Tries to open a folder in the Windows file explorer.
        /// </summary>
        /// <param name="path">The path to open.</param>
        /// <returns><c>True</c> if the specified folder could be opened, otherwise <c>False</c>.</returns>
        public static bool TryOpenDestinationFolder(string path)
        {
            Parameter.RequiresNotNull(path);

            try
            {
                // The shell resolves the path, so a folder opens in Explorer. The path is not
                // checked to be a folder.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path));
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Warn($"Failed to open destination folder '{path}': {e}.");
                return false;
            }

            Log.Info($"Opened destination folder: '{path}'.");
            return true;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:Do not catch general exception types",
            Justification = "Okay to swallow exceptions in this case")]
        public static bool TryGetDirectoryRoot(string path, out string result)
        {
            result = null;
            try
            {
                result = Directory.GetDirectoryRoot(path);
            }
            catch (Exception e) when (e.IsNotFatal())
            {
                Log.Warn($"Failed to get root information for '{path}': {e}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the specified directory and, optionally, any subdirectories and files in the directory.
        /// If the directory does not exist, nothing is performed.
        /// If an unauthorized access exception occurs when deleting any subdirectories or files,
        /// these will remain.
        /// </summary>
        /// <param name="path">The path of the directory to remove.</param>
        /// <param name="isRecursive">
        /// <see langword="true"/> to remove directories, subdirectories, and files
        /// in path; otherwise, <see langword="false"/>.
        /// </param>
        public static void TryDeleteDirectory(string path, bool isRecursive)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, isRecursive);
                }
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
        /// Determines whether a given path is a local, existing path. <para> This means that the path: </para> <para> -
        /// Contains no invalid path characters and starts with a letter </para>
        /// <para> - Doesn't contain the '\.' string, which is used with win_32 device paths </para> <para> - Is not
        /// a UNC path </para> <para>
        /// - Is a valid path to an existing directory </para> <para> - Points to a local hard drive </para>
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>True if the path is a valid local directory to an existing hard drive, false otherwise.</returns>
        public static bool IsLocalExistingPath(string path)
        {
            // Cheap string checks run before Directory.Exists and DriveInfo, which touch the disk.
            // The "\." check rejects device-style paths.
            return !string.IsNullOrWhiteSpace(path)
                   && !new Regex(@"\\\.").IsMatch(path)
                   && path.IndexOfAny(Path.GetInvalidPathChars()) == -1
                   && Directory.Exists(path)
                   && new Regex("^[A-Za-z]").IsMatch(path)
                   && !IsUncPath(path)
                   && new DriveInfo(path).DriveType == DriveType.Fixed;
        }

        /// <summary>
        /// Takes the path of a file and handles the case of if it already has the right extension or not. <para> If
        /// path is null then path is returned. </para> <para> If path or extension is an empty string then path is
        /// returned. </para> <para>
        /// If Path is "ABC" and extension is ".123" the return value is "ABC.123" </para> <para>
        /// If Path is "ABC.123" and extension is ".123" the return value is "ABC.123" </para> <para>
        /// If Path is "ABC.456" and extension is ".123" the return value is "ABC.123" </para> <para>
        /// Iff path is "ABC." and extension is ".123" the return value is "ABC.123" </para>
        /// </summary>
        public static string EnforceExtension(string path, string extension)
        {
            if (string.IsNullOrWhiteSpace(path))
                return path;

            // Case-insensitive, so "ABC.TXT" with ".txt" is kept unchanged.
            if (!path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
            {
                return Path.ChangeExtension(path, extension);
            }

            return path;
        }

        /// <summary>
        /// Retrieves a safe path for performing file-system operations.  
        /// If the path is already valid, the path itself is returned.  <para> If the path is
        /// an invalid file but an
        /// existing directory, the directory is returned.</para>  If the folder is invalid,
        /// the Users 'My Documents' folder is returned, or failing that, the
        /// drive the system is installed on.
        /// </summary>
        /// <param name="path">The original path.<para>Can be null.</para></param>
        /// <returns>A valid path for file-system operations.  This value is never <see langword="null" />, nor returns
        /// an empty, invalid, or non-existent folder.</returns>
        public static string GetSafePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return GetMyDocumentsPath();

            // An existing file or folder is returned as-is, not normalised.
            if (IsPathValid(path))
                return path;

            // Falls back to the parent folder, e.g. "C:\data\missing.txt" gives "C:\data" if that
            // folder exists.
            var dirInfo = Directory.GetParent(path);

            if (dirInfo != null && dirInfo.Exists)
                return dirInfo.FullName;

            return GetMyDocumentsPath();
        }

        private static string GetSafeTimeString(ref DateTime dateTime)
        {
            // Underscores instead of colons keep the result usable in file names. Example:
            // 14:05:09.123 gives "14_05_09_123".
            return dateTime.ToString("HH_mm_ss_fff", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// An not 100% accurate check for valid path.
        /// Targeting paths that are either validated or are dependent
        /// on some user input that we're not going to pass in.
        /// </summary>
        /// <param name="path">the path to check</param>
        /// <returns>if the path is valid </returns>
        private static bool IsPathValid(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                if (Directory.Exists(path))
                    return true;

                if (File.Exists(path))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the specified path is a network share path.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns><c>true</c> if the specified path is (likely) a network share path; otherwise, <c>false</c>.</returns>
        public static bool IsUncPath(string path)
        {
            // Relies on Uri parsing, so "\\server\share" counts as UNC but a drive path does not.
            Uri pathUri;

            return Uri.TryCreate(path, UriKind.Absolute, out pathUri) && pathUri.IsUnc;
        }

        /// <summary>
        /// Checks if the specified path is a network share path: "\\server\share", also in the DOS device
        /// forms "\\?\UNC\server\share" and "\\.\UNC\server\share", with none of
        /// <see cref="ForbiddenNetworkShareCharacters"/> after the prefix.
        /// </summary>
        public static bool IsNetworkSharePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            int prefixLength = path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase)
                               || path.StartsWith(@"\\.\UNC\", StringComparison.OrdinalIgnoreCase) ? 8 : 2;
            if (!path.StartsWith(@"\\", StringComparison.Ordinal))
                return false;

            string rest = path.Substring(prefixLength);
            return rest.Length > 0 && rest.IndexOfAny(ForbiddenNetworkShareCharacters.ToCharArray()) < 0;
        }


        #region Safe File Naming Methods

        /// <summary>
        /// Gets a time-stamped file name in the format 
        /// fileName_Year-Month-Day_Hour-Minute-Second.defaultExtension
        /// </summary>
        /// <param name="fileName">The actual file name to be derived from.  If this is not null, 
        /// an underscore character is appended to it before the datestamp. </param>
        /// <param name="extension">The default extension for this file type.</param>
        /// <param name="withMilliseconds">Determines if the milliseconds should be included.</param>
        /// <returns>A safe (unique) file-name distinguish by the date and time.</returns>
        public static string GetTimestampedFileName(string fileName, string extension, bool withMilliseconds)
        {
            var builder = new StringBuilder();

            if (fileName != null)
            {
                builder.Append(fileName);
                builder.Append("_");
            }

            DateTime dt = DateTime.Now;
            // Example: 2024-03-07 at 09:05:01 with name "log" and ".txt" gives
            // "log_2024-03-07_09-05-01.txt". Uniqueness depends only on the clock.
            builder.Append(string.Format(
                CultureInfo.CurrentCulture,
                "{0}-{1:00}-{2:00}_",
                dt.Year,
                dt.Month,
                dt.Day)
            );

            builder.Append(string.Format(
                CultureInfo.InvariantCulture,
                "{0:00}-{1:00}-{2:00}",
                dt.Hour,
                dt.Minute,
                dt.Second)
            );

            if (withMilliseconds)
            {
                builder.Append(string.Format(
                    CultureInfo.InvariantCulture, // Milliseconds will always have the format "ss.fff"
                    ".{0:000}",  // independent of culture.
                    dt.Millisecond)
                );
            }

            // The extension is appended verbatim, so callers must include the leading dot.
            if (extension != null)
            {
                builder.Append(extension);
            }

            return builder.ToString();
        }

        public static string GetSafeDateString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        public static string GetSafeDateTimeString(DateTime dateTime)
        {
            string date = GetSafeDateString(dateTime);
            string time = GetSafeTimeString(ref dateTime);

            return date + "_" + time;
        }

        /// <summary>
        /// Every invalid character becomes '-', e.g. "a:b?.txt" gives "a-b-.txt". A null name
        /// throws.
        /// </summary>
        public static string GetSafeFileName(string fileName)
        {
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();

            foreach (char invalidChar in invalidFileNameChars)
            {
                fileName = fileName.Replace(invalidChar, ReplacementChar);
            }

            return fileName;
        }

        #endregion

    }
}
