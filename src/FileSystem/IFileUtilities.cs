namespace CA.Core.FileSystem;

using System.IO;

/// <summary>
/// File checks, opening and deleting with retries (FileSystem.Private.FileUtilities).
/// </summary>
public interface IFileUtilities
{
    bool Exists(string path);

    Stream Open(string path, FileMode mode, FileAccess access);

    void Delete(string path, int maxRetryAttempts);
}
