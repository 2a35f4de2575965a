using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Telvonex.Core.Logging;

namespace CA.Core.IO
{
    /// <summary>
    /// Creates the possibility to clean temporary files without thinking about it in a case of error.
    /// Files/directories added needs to be manually removed if not to be removed on dispose.
    /// </summary>
    public sealed class TempFileCleaner : IDisposable
    {
        /// <summary>
        /// Append file to file list.
        /// </summary>
        /// <param name="path">Path to file/dir to add.</param>
        public void Add([PathReference] string path)
        {
            // Only paths that exist can be registered; anything else throws ArgumentException.
            if (!File.Exists(path) && !Directory.Exists(path))
                throw new ArgumentException("Cannot find the specified file or directory.", nameof(path));

            // Duplicates are not filtered. A path added twice is deleted once, and the second
            // attempt finds nothing and skips it.
            itemsToRemove.Add(path);
        }

        /// <summary>
        /// Append files to file list.
        /// </summary>
        /// <param name="paths">Path containing file/dir to add.</param>
        public void Add([PathReference] ICollection<string> paths)
        {
            // Stops at the first missing path, leaving the paths before it registered.
            foreach (var path in paths)
                Add(path);
        }

        /// <summary>
        /// Removes a file from the list of files to remove.
        /// </summary>
        public void Remove([PathReference] string path)
        {
            // Removes only the first occurrence of the path. Calling this is the way to keep a
            // file past Dispose.
            itemsToRemove.Remove(path);
        }

        /// <summary>
        /// Remove all files associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // Each item is deleted on its own, so one failure only logs a warning and the
            // remaining items are still removed.
            foreach (var item in itemsToRemove)
            {
                if (File.Exists(item))
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch (Exception e) when (e.IsNotFatal())
                    {
                        Log.Warn("Could not remove temporary file " + item + ". Will leave garbage in the file system.", e);
                    }
                }
                else if (Directory.Exists(item))
                {
                    try
                    {
                        Directory.Delete(item, recursive: true);
                    }
                    catch (Exception e) when (e.IsNotFatal())
                    {
                        Log.Warn("Could not remove temporary directory " + item + ". Will leave garbage in the file system.", e);
                    }
                }
            }
        }

        private readonly List<string> itemsToRemove = new List<string>();
    }
}
