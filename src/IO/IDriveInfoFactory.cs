namespace CA.Core.IO
{
  public interface IDriveInfoFactory
  {
    IDriveInfo GetDriveInfo(string drivePath);

    IDriveInfo[] GetDrives();
  }
}
