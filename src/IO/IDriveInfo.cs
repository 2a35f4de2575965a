using System.IO;

namespace CA.Core.IO
{
  /// <summary>
  /// Wrapper over System.IO.DriveInfo (IO.Private.DriveInfoWrapper).
  /// </summary>
  public interface IDriveInfo
  {
    bool IsReady { get; }
    DriveType DriveType { get; }
    string Name { get; }
    string VolumeLabel { get; }
    long TotalSize { get; }
    long AvailableFreeSpace { get; }
  }
}
