/*
 * Creates uniquely named temporary directories, prefixed "CA_", under the user's temp path, and
 * deletes directories recursively. The existence check makes deleting a missing path a no-op.
 */
using System;
using System.IO;

namespace CA.Core.Diagnostics
{
    public class TemporaryDirectoryService : ITemporaryDirectoryService
    {        
        public string CreateTemporaryDirectory()
        {
            // The GUID suffix makes each name unique in practice, so the existence check before
            // creating normally passes.
            string fullTemporaryDirectoryPath = Path.Combine(Path.GetTempPath(), "CA_" + Guid.NewGuid().ToString());
            if (!IsDirectoryExisting(fullTemporaryDirectoryPath))
            {
                Directory.CreateDirectory(fullTemporaryDirectoryPath);
            }
            return fullTemporaryDirectoryPath;
        }

        public void DeleteDirectory(string path)
        {
            if(IsDirectoryExisting(path))
            {
                Directory.Delete(path, true);
            }
        }

        public bool IsDirectoryExisting(string path)
        {
            return Directory.Exists(path);
        }      
    }
}
