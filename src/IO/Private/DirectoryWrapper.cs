/*
 * Forwards each call to the matching static System.IO.Directory method, adding no checks or error
 * handling, so callers can depend on IDirectoryWrapper instead.
 */
using System.Collections.Generic;
using System.IO;
using CA.Core.FileSystem;

namespace CA.Core.IO.Private
{
  internal class DirectoryWrapper : IDirectoryWrapper
  {
    /// <summary>
    /// The sequence is evaluated lazily, so errors from the file system can surface while iterating
    /// rather than at this call.
    /// </summary>
    public IEnumerable<string> EnumerateDirectories(string path,
                                                    string searchPattern,
                                                    SearchOption searchOption)
    {
      return Directory.EnumerateDirectories(path, searchPattern, searchOption);
    }

    public bool Exists(string path)
    {
      return Directory.Exists(path);
    }

    public DirectoryInfo GetParent(string path)
    {
      return Directory.GetParent(path);
    }

    public string[] GetDirectories(string path)
    {
      return Directory.GetDirectories(path);
    }

    public void Delete(string path, bool recursive)
    {
      Directory.Delete(path, recursive);
    }

    public IEnumerable<string> EnumerateFileSystemEntries(string path)
    {
      return Directory.EnumerateFileSystemEntries(path);
    }
  }
}
