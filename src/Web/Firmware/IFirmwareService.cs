/*
 * Contract for downloading firmware from a URI into a caller-supplied stream, with progress
 * reporting and cancellation.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Web.Firmware
{
   public interface IFirmwareService
   {
      Task DownloadFirmwareAsync(Uri uri, Stream destination, IProgress<double> progress, CancellationToken ct);
   }
}
