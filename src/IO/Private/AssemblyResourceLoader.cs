/*
 * Reads resources embedded in the executing assembly, matching them by the end of their manifest
 * name. It can also copy one of them into a file on a long-running task.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Telvonex.Core.Logging;
using CA.Core.FileSystem;
using Telvonex.Core.Threading;

namespace CA.Core.IO.Private
{
    internal class AssemblyResourceLoader : IAssemblyResourceLoader
    {
        public Stream GetResourceStreamFromName(string resourceName)
        {
            // Takes the first manifest name that ends with resourceName, ignoring case, so a short
            // name can match any resource whose full name ends that way. First throws
            // InvalidOperationException when nothing matches.
            string manifestResourceName = Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .First(resource => resource.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(manifestResourceName);
        }

        public Task ExtractResourceToFileFromNameAsync(string resourceName, string outputFilePath, CancellationToken ct)
        {
            Log.Debug("Writing file to {0}", outputFilePath);

            return LongRunningTask.Run(
                async () =>
                {
                    using (Stream resourceStream = GetResourceStreamFromName(resourceName))
                    using (var fileStream = File.Create(outputFilePath))
                    {
                        resourceStream.Seek(0, SeekOrigin.Begin);
                        // The copy moves 4096-byte chunks. Cancelling ct stops the copy after
                        // File.Create has already made the output file.
                        await resourceStream.CopyToAsync(fileStream, 4096, ct);
                    }
                },
                ct);
        }
    }
}
