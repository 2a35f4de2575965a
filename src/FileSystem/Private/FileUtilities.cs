/*
 * Thin wrapper over the static File methods for existence checks, opening and deletion, where
 * deletion retries on I/O errors.
 */
namespace CA.Core.FileSystem.Private;

using System.IO;
using System.Threading;
using Telvonex.Core.Logging;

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

    public void Delete(string path, int maxRetryAttempts)
    {
        int numRetry = 0;
        if (!File.Exists(path))
        {
            Log.Debug($"File {path} does not exist.");
            return;
        }
        do
        {
            try
            {
                File.Delete(path);
                Log.Info($"Deleted file: {path}");
                break;
            }
            catch (IOException)
            {
                // Each IOException waits half a second and retries until maxRetryAttempts retries
                // are used, then rethrows; with 2, three attempts are made in total, and zero or
                // less means one attempt. Other exceptions propagate at once.
                if (numRetry < maxRetryAttempts)
                {
                    Thread.Sleep(500);
                    numRetry++;
                }
                else
                {
                    throw;
                }
            }
        } while (numRetry <= maxRetryAttempts);
    }
}
