namespace CA.Core.FileSystem;

/// <summary>
/// Result of <see cref="IFileSystemService.CheckDirectoryAccess"/>.
/// </summary>
public enum DirectoryAccess
{
    Exists,
    InvalidPath,
    Unauthorized
}
