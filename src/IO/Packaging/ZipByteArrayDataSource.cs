using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace CA.Core.IO.Packaging
{
  /// <summary>
  /// Adapts a byte array as a SharpZipLib entry source; null data is rejected at construction.
  /// </summary>
  public class ZipByteArrayDataSource : IStaticDataSource
  {
    private readonly byte[] data;

    public ZipByteArrayDataSource(byte[] data)
    {
      if (data == null)
      {
        throw new ArgumentNullException(nameof(data));
      }
      this.data = data;
    }
    ///<summary>
    /// Get a data source stream that supplies the byte array
    ///</summary> 
    ///<returns>A new stream representing the data source.</returns> 
    public Stream GetSource()
    {
      // A fresh stream per call, so the archive can read the data more than once.
      return new MemoryStream(data);
    }

  }

}
