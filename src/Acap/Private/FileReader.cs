/*
 * Opens a file read-only as a FileStream after rejecting a null, empty or whitespace path.
 */
namespace CA.Core.Acap.Private;

using System.IO;
using Telvonex.Core.Contracts;

internal class FileReader : IFileReader
{
    /// <inheritdoc />
    public FileStream ReadFile(string filePath)
    {
        Parameter.RequiresNotNullOrWhiteSpace(filePath);
        return File.OpenRead(filePath);
    }
}
