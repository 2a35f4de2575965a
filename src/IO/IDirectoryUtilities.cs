namespace CA.Core.IO
{
  /// <summary>
  /// Directory helpers (IO.Private.DirectoryUtilities).
  /// </summary>
  public interface IDirectoryUtilities
  {
    string GetUniqueDirectoryName(string path);

    string GetParentFullName(string path);

    bool TryRemoveDirectory(string path);

    void CreateDirectory(string path);
  }
}
