/*
 * Parses component metadata from text or a directory; the IfExists form suits directories that may
 * lack the file, and every result may be null.
 */
using System.IO;
using JetBrains.Annotations;

namespace CA.Core.Components
{
    public interface IComponentMetadataParser
    {
        [CanBeNull]
        ComponentMetadata ParseMetadata([NotNull] string metadataContent);

        [CanBeNull]
        ComponentMetadata ParseMetadata([NotNull] DirectoryInfo componentDirectory);

        [CanBeNull]
        ComponentMetadata ParseMetadataIfExists([NotNull] DirectoryInfo componentDirectory);
    }
}
