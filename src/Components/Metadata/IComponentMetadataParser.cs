using System.IO;
using CA.Core.Components.Metadata.Model;

namespace CA.Core.Components.Metadata;

public interface IComponentMetadataParser
{
    /// <summary>
    /// One overload parses text and the other reads metadata.json from a folder.
    /// </summary>
    ComponentMetadata ParseMetadata(string metadataContent);

    /// <summary>
    /// Unlike ParseMetadataIfExists, this overload gives no null-on-missing guarantee.
    /// </summary>
    ComponentMetadata ParseMetadata(DirectoryInfo componentDirectory);

    /// <summary>
    /// Returns the parsed metadata, or <see langword="null"/> if the metadata file does not exist.
    /// </summary>
    ComponentMetadata ParseMetadataIfExists(DirectoryInfo componentDirectory);
}
