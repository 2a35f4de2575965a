/*
 * Forwards existence checks, whole-file text reads and writes, and deletion to System.IO.File, so
 * callers can depend on IFileWrapper.
 */
using System.IO;

namespace CA.Core.IO.Private
{
  internal class FileWrapper : IFileWrapper
  {
    public bool Exists(string path)
    {
      return File.Exists(path);
    }

    public string ReadAllText(string path)
    {
      return File.ReadAllText(path);
    }

    public void WriteAllText(string path,
                             string contents)
    {
      File.WriteAllText(path, contents);
    }

    public void Delete(string path)
    {
      File.Delete(path);
    }
  }
}
