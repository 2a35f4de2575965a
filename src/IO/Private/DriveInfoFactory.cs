/*
 * Creates IDriveInfo wrappers, either for one drive path or for every drive that
 * DriveInfo.GetDrives reports.
 */
using System.IO;
using System.Linq;

namespace CA.Core.IO.Private
{
  internal class DriveInfoFactory : IDriveInfoFactory
  {
    public IDriveInfo GetDriveInfo(string drivePath)
    {
      return new DriveInfoWrapper(drivePath);
    }

    public IDriveInfo[] GetDrives()
    {
      return DriveInfo.GetDrives()
          .Select(driveInfo => new DriveInfoWrapper(driveInfo))
          .ToArray();
    }
  }
}
