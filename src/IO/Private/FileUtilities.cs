/*
 * Wraps File existence checks, opening and deletion, where deletion retries on IOException with a
 * half-second pause.
 */
using System.IO;
using System.Threading;
using Telvonex.Core.Logging;

namespace CA.Core.IO.Private
{
    public class FileUtilities : IFileUtilities
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public Stream Open(string path, FileMode mode, FileAccess access)
        {
            return File.Open(path, mode, access);
        }

        /// <summary>
        /// With maxRetryAttempts of 2, up to three deletes are tried: failures on attempts 0 and 1
        /// each sleep 500 ms, and an IOException on attempt 2 is rethrown. Other exception types
        /// are not caught. A missing file is only logged.
        /// </summary>
        public void Delete(string path, int maxRetryAttempts)
        {
            int retryAttempts = 0;
            if (!File.Exists(path))
            {
                Log.Debug($"File {path} does not exist.");
                return;
            }
            while(retryAttempts <= maxRetryAttempts)
            {
                try
                {
                    File.Delete(path);
                    Log.Info($"Deleted file: {path}");
                    break;
                }
                catch (IOException)
                {
                    if (retryAttempts >= maxRetryAttempts)
                        throw;
                    Thread.Sleep(500);
                    retryAttempts++;
                }
            }
        }
    }
}
