namespace CA.Core.FileSystem;

using System.Collections.Generic;
using System.IO;

/// <summary>
/// Wrapper over System.IO.Directory (IO.Private.DirectoryWrapper).
/// </summary>
public interface IDirectoryWrapper
{
    IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption);

    bool Exists(string path);

    DirectoryInfo GetParent(string path);

    string[] GetDirectories(string path);

    void Delete(string path, bool recursive);

    IEnumerable<string> EnumerateFileSystemEntries(string path);
}
