namespace CA.Core.IO
{
  public interface IFileVersionUtilities
  {
    IFileVersionInfo GetInfoForEntryAssembly();

    IFileVersionInfo GetInfoForCurrentProcessMainModule();

    bool TryGetInfoForFile(string path, out IFileVersionInfo fileVersionInfo);
  }
}
