/*
 * Streams an HTTP GET response body into a destination stream. Progress is reported as a fraction
 * of Content-Length whenever both a progress sink and a length are available.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.Web.Firmware
{
   public static class HttpClientExtensions
   {
      public static async Task DownloadAsync(this HttpClient client, Uri uri, Stream destination, IProgress<double> progress, CancellationToken ct)
      {
         try
         {
            // ResponseHeadersRead completes once the headers arrive, so the body is streamed
            // rather than buffered first. A non-success status throws.
            using var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();

            var length = response.Content.Headers.ContentLength;

            using var source = await response.Content.ReadAsStreamAsync();

            if (progress is null || !length.HasValue)
            {
               // With no sink or no known length, no fractions are reported. The finally block
               // still sends 1 to a sink if there is one.
               await source.CopyToAsync(destination);
               return;
            }

            var relativeProgress = new SynchronousProgress<long>(
               totalBytes => progress.Report((double)totalBytes / length.Value));

            await source.CopyToWithProgressReportAsync(destination, relativeProgress, ct);
         }
         finally
         {
            // Runs on success, failure and cancellation, so a non-null sink always receives 1 as
            // its last value.
            progress?.Report(1);
         }
      }

      /// <summary>
      /// Reports on the copying thread (Progress&lt;T&gt; posts later), so no fraction comes after the final 1.
      /// </summary>
      private sealed class SynchronousProgress<T>(Action<T> handler) : IProgress<T>
      {
         public void Report(T value) => handler(value);
      }
   }
}
