/*
 * Forwards the version fields of a System.Diagnostics.FileVersionInfo through IFileVersionInfo, so
 * callers read them via the interface; each property reads the wrapped instance when called, and
 * ToFileVersion combines three of its numeric parts.
 */
namespace CA.Core.FileSystem.Private;

#region
using System;
using JetBrains.Annotations;
using FullFileVersionInfo = System.Diagnostics.FileVersionInfo;
#endregion

/// <summary>
/// Used to break dependency to FileVersionInfo to enable mocking.
/// </summary>
internal sealed class FileVersionInfoWrapper : IFileVersionInfo
{
    private readonly FullFileVersionInfo fileVersionInfo;

    public FileVersionInfoWrapper(FullFileVersionInfo fileVersionInfo)
    {
        this.fileVersionInfo = fileVersionInfo;
    }

    /// <summary>
    /// Null when the file carries no version resource; the numeric parts are then 0.
    /// </summary>
    [CanBeNull]
    public string FileVersion => fileVersionInfo.FileVersion;

    public int FileMajorPart => fileVersionInfo.FileMajorPart;

    public int FileMinorPart => fileVersionInfo.FileMinorPart;

    public int FileBuildPart => fileVersionInfo.FileBuildPart;

    [CanBeNull]
    public string ProductVersion => fileVersionInfo.ProductVersion;

    public int ProductMajorPart => fileVersionInfo.ProductMajorPart;

    public int ProductMinorPart => fileVersionInfo.ProductMinorPart;
    
    [CanBeNull]
    public string FileName => fileVersionInfo.FileName;
    
    [CanBeNull]
    public string OriginalFilename => fileVersionInfo.OriginalFilename;
    
    [CanBeNull]
    public string FileDescription => fileVersionInfo.FileDescription;
    
    [CanBeNull]
    public string ProductName => fileVersionInfo.ProductName;
    
    [CanBeNull]
    public string LegalCopyright => fileVersionInfo.LegalCopyright;

    public Version ToFileVersion()
    {
        return new Version(FileMajorPart, FileMinorPart, FileBuildPart);
    }
}
