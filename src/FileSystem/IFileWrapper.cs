namespace CA.Core.FileSystem;

/// <summary>
/// Wrapper over System.IO.File (FileSystem.Private.FileWrapper).
/// </summary>
public interface IFileWrapper
{
    bool Exists(string path);

    string ReadAllText(string path);

    void WriteAllText(string path, string contents);

    void Delete(string path);

    void SafeDelete(string path, int maxRetries = 5, int delayMs = 200);
}
