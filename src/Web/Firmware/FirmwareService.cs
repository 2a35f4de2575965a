/*
 * Downloads firmware by calling the DownloadAsync extension on the HttpClient held by the injected
 * manager. The URI, destination stream, progress sink and cancellation token are passed through
 * unchanged.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using HttpClientManagement;

namespace CA.Core.Web.Firmware
{
   public class FirmwareService : IFirmwareService
   {
      private readonly IHttpClientManager httpClientManager;

      public FirmwareService(IHttpClientManager httpClientManager)
      {
         this.httpClientManager = httpClientManager;
      }

      public async Task DownloadFirmwareAsync(Uri uri, Stream destination, IProgress<double> progress, CancellationToken ct)
      {
         // When progress is given, it ends with a report of 1 whether the download succeeds or
         // throws.
         await httpClientManager.HttpClient.DownloadAsync(uri, destination, progress, ct);
      }
   }
}
