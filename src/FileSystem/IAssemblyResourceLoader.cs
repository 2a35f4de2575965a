namespace CA.Core.FileSystem;

using System.IO;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Reads resources embedded in CA.Core by the end of their name (IO.Private.AssemblyResourceLoader).
/// </summary>
public interface IAssemblyResourceLoader
{
    Stream GetResourceStreamFromName(string resourceName);

    Task ExtractResourceToFileFromNameAsync(string resourceName, string outputFilePath, CancellationToken ct);
}
