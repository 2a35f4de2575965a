/*
 * Opens a file by path and hands back its FileStream.
 */
using System.IO;

namespace CA.Core.Acap.Private
{
    internal interface IFileReader
    {
        FileStream ReadFile(string filePath);
    }
}
