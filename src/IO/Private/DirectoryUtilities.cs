/*
 * Handles directories behind IDirectoryUtilities: picking a name that does not clash with sibling
 * directories, finding a parent, recursive removal and creation.
 */
using System;
using System.IO;
using System.Linq;
using Telvonex.Core.Contracts;
using Telvonex.Core.Logging;

namespace CA.Core.IO.Private
{
    internal class DirectoryUtilities : IDirectoryUtilities
    {
        /// <summary>
        /// Returns path unchanged when no directory exists there. Otherwise the GetUniqueName
        /// extension picks a name that is not among the sibling directory names, and the result is
        /// combined with the parent path.
        /// </summary>
        public string GetUniqueDirectoryName(string path)
        {
            if (!Directory.Exists(path))
                return path;

            var dir = new DirectoryInfo(path);
            string parentDirectory = GetParentFullName(path);

            var directoryNames = Directory.GetDirectories(parentDirectory).Select(Path.GetFileName);
            string newName = directoryNames.GetUniqueName(dir.Name);

            return Path.Combine(parentDirectory, newName);
        }

        public string GetParentFullName(string path)
        {
            return Directory.GetParent(path)?.FullName;
        }

        /// <summary>
        /// Deletes the directory with all of its contents. Any non-fatal exception is logged and
        /// reported as false.
        /// </summary>
        public bool TryRemoveDirectory(string path)
        {
            Parameter.RequiresNotNullOrWhiteSpace(path);

            try
            {
                // Deletes the folder path itself, recursively.
                if (!string.IsNullOrEmpty(path))
                    Directory.Delete(path, true);
            }
            catch (Exception exp) when (exp.IsNotFatal())
            {
                Log.Warn("Failed to remove folder: {0}", exp);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parents and does nothing when the
        /// directory already exists.
        /// </summary>
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
