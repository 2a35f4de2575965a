using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Telvonex.Core.Logging;

namespace CA.Core.FileSystem.Private
{
    /// <summary>
    /// Only SafeDelete adds behaviour; the other members call System.IO.File directly and pass its
    /// exceptions to the caller unchanged.
    /// </summary>
    class FileWrapper : IFileWrapper
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public void WriteAllText(string path, string contents)
        {
            File.WriteAllText(path, contents);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// There is a deadlock when opening a file in <see cref="FileAccess.Read"/> and <see cref="FileShare.Read"/> mode directly after deleting it,
        /// the file is still locked. Since that file access is out of our control - it is inside a third-party library, we have had to add this method
        /// to encapsulate retry logic, and sleep for 200 milliseconds only and when the exception is thrown.
        /// </summary>
        public void SafeDelete(string path, int maxRetries = 5, int delayMs = 200)
        {
            // Up to maxRetries + 1 attempts are made. The first retry follows at once and later
            // ones wait delayMs each. With the defaults 5 and 200 that is 6 attempts and at most 4
            // × 200 = 800 ms of sleep. A delayMs of 0 is accepted and retries without waiting.
            if (delayMs < 0)
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "The value {0} can not be a negative number", delayMs));
            }

            // maxRetries must be at least 1. With 1 there are two attempts and no sleep at all.
            if (maxRetries <= 0)
            {
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "The value {0} can not be a negative or zero", maxRetries));
            }

            // The bound is inclusive: index maxRetries is the last attempt, and
            // ShouldRetryDeleteWithDelay returns false for it, so that attempt's exception is
            // rethrown.
            for (int i = 0; i <= maxRetries; i++)
            {
                try
                {
                    // File.Delete does not throw for a missing file, so a file that is gone by now
                    // counts as success. IOException and its subclasses, such as
                    // DirectoryNotFoundException, are retried; any other exception type leaves on
                    // the first attempt.
                    File.Delete(path);
                }
                catch (IOException)
                {
                    if (!ShouldRetryDeleteWithDelay(path, i, maxRetries, delayMs))
                    {
                        throw;
                    }

                    continue;
                }
                catch (UnauthorizedAccessException)
                {
                    // Handled exactly like IOException, so both failure kinds share one attempt
                    // count; keep the two catch blocks in step.
                    if (!ShouldRetryDeleteWithDelay(path, i, maxRetries, delayMs))
                    {
                        throw;
                    }

                    continue;
                }

                // Reached only when File.Delete returned without throwing.
                break;
            }
        }

        /// <summary>
        /// Runs after failed attempt retryCount, decides whether to try again and does the waiting.
        /// Attempt 0 retries without sleeping, attempt maxRetries stops, and anything in between
        /// sleeps delayMs first.
        /// </summary>
        private static bool ShouldRetryDeleteWithDelay(string path, int retryCount, int maxRetries, int delayMs)
        {
            if (retryCount == 0)
            {
                Log.Warn($"The first attempt to delete the file {path} failed, retrying...");
            }
            else if (retryCount == maxRetries)
            {
                Log.Warn($"Retry #{retryCount}: Failed to delete the file {path}, aborting...");
                return false;
            }
            else
            {
                Log.Warn($"Retry #{retryCount}: Failed to delete file {path}, retrying...");
                // Sleeps on the calling thread, so SafeDelete blocks its caller for the whole
                // retry period.
                Thread.Sleep(delayMs);
            }

            return true;
        }
    }
}
