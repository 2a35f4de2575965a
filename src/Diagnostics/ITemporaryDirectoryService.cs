namespace CA.Core.Diagnostics
{
    /// <summary>
    /// Creates and removes temporary folders.
    /// </summary>
    public interface ITemporaryDirectoryService
    {
        string CreateTemporaryDirectory();

        void DeleteDirectory(string path);

        bool IsDirectoryExisting(string path);
    }
}
