/*
 * Exposes a System.IO.DriveInfo through IDriveInfo and reads each property from it on every
 * access.
 */
using System.IO;

namespace CA.Core.IO.Private
{
  internal class DriveInfoWrapper : IDriveInfo
  {
    private readonly DriveInfo driveInfo;

    public DriveInfoWrapper(string driveName)
    {
      driveInfo = new DriveInfo(driveName);
    }

    public DriveInfoWrapper(DriveInfo driveInfo)
    {
      this.driveInfo = driveInfo;
    }

    /// <summary>
    /// VolumeLabel, TotalSize and AvailableFreeSpace throw IOException on a drive that is not
    /// ready, so IsReady is the property to check first.
    /// </summary>
    public bool IsReady => driveInfo.IsReady;
    public DriveType DriveType => driveInfo.DriveType;
    public string Name => driveInfo.Name;
    public string VolumeLabel => driveInfo.VolumeLabel;
    public long TotalSize => driveInfo.TotalSize;
    public long AvailableFreeSpace => driveInfo.AvailableFreeSpace;
  }
}
