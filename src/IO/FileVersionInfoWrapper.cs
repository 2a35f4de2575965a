/*
 * Exposes a System.Diagnostics.FileVersionInfo through the IFileVersionInfo interface and reads
 * each property from the wrapped instance at the time of the call.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace CA.Core.IO
{
  internal class FileVersionInfoWrapper : IFileVersionInfo
  {
    private readonly FileVersionInfo fileVersionInfo;

    /// <summary>
    /// The instance is stored as given without a null check, so a null argument fails only on the
    /// first property read.
    /// </summary>
    public FileVersionInfoWrapper(FileVersionInfo fileVersionInfo)
    {
      this.fileVersionInfo = fileVersionInfo;
    }

    [CanBeNull] public string FileVersion => fileVersionInfo.FileVersion;
    public int FileMajorPart => fileVersionInfo.FileMajorPart;
    public int FileMinorPart => fileVersionInfo.FileMinorPart;
    public int FileBuildPart => fileVersionInfo.FileBuildPart;

    [CanBeNull] public string ProductVersion => fileVersionInfo.ProductVersion;
    public int ProductMajorPart => fileVersionInfo.ProductMajorPart;
    public int ProductMinorPart => fileVersionInfo.ProductMinorPart;

    [CanBeNull] public string FileName => fileVersionInfo.FileName;

    [CanBeNull] public string OriginalFilename => fileVersionInfo.OriginalFilename;

    [CanBeNull] public string FileDescription => fileVersionInfo.FileDescription;

    [CanBeNull] public string ProductName => fileVersionInfo.ProductName;

    [CanBeNull] public string LegalCopyright => fileVersionInfo.LegalCopyright;

    public Version ToFileVersion()
    {
      return new Version(FileMajorPart, FileMinorPart, FileBuildPart);
    }
  }


}
