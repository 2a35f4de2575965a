/*
 * Copies one stream into another in 4000-byte chunks and reports the running byte total after each
 * write.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Contracts;

namespace CA.Core.Web.Firmware
{
   public static class StreamExtensions
   {
      public static async Task CopyToWithProgressReportAsync(this Stream source, Stream destination, IProgress<long> progress, CancellationToken ct)
      {
         // The source must be non-null and readable, and the destination non-null and writable;
         // these checks run before any I/O.
         Parameter.RequiresNotNull(source);
         Parameter.Requires(source.CanRead);
         Parameter.RequiresNotNull(destination);
         Parameter.Requires(destination.CanWrite);

         var buffer = new Byte[4000];

         long total = 0;
         int bytes;
         // A read of 0 ends the loop. For example, a 9,000-byte source whose reads fill the buffer
         // reports 4000, 8000 and then 9000. Because of ConfigureAwait(false), those reports may
         // arrive on a thread-pool thread.
         while (0 != (bytes = await source.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)))
         {
            await destination.WriteAsync(buffer, 0, bytes, ct).ConfigureAwait(false);
            total += bytes;

            progress?.Report(total);
         }
      }
   }
}
