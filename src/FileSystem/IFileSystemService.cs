namespace CA.Core.FileSystem;

using System.IO;
using System.Threading.Tasks;

/// <summary>
/// Directories, files and tracked file streams (FileSystem.Private.FileSystemService).
/// </summary>
public interface IFileSystemService
{
    bool DirectoryExists(string path);

    void CreateDirectory(string path);

    void CreateOrUpdateDirectoryWithAdminSecurity(string path, bool includeSystemUser = false);

    bool HasBaseAdminSecurity(string path);

    void DeleteDirectory(string path);

    bool IsDirectoryEmpty(string path);

    DirectoryAccess CheckDirectoryAccess(string path, string userName, string password);

    Task DisconnectFromNetworkShareAsync(string path);

    bool FileExists(string path);

    long GetFileSize(string path);

    string[] GetFiles(string path, SearchOption searchOption = SearchOption.TopDirectoryOnly);

    string[] GetDirectories(string path, SearchOption searchOption = SearchOption.TopDirectoryOnly);

    void DeleteFile(string path);

    bool TryDeleteFile(string path);

    void CopyFile(string sourcePath, string destinationPath);

    byte[] ReadAllFileBytes(string path);

    Stream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize,
                            long preallocationSize = 0L);
}
