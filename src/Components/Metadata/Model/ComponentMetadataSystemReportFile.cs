using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace CA.Core.Components.Metadata.Model;

/// <summary>
///     Represents a directory in a component to be included in the system report.
/// </summary>
/// <param name="Directory">
///     The directory path with respect to the component's root directory, or the base directory of the component's type,
///     if it is specified in a collection belonging to <see cref="ComponentTypeMetadata.SystemReportIncludes"/>.
/// </param>
/// <param name="Regex">
///     The regular expression to match file names.
/// </param>
/// <param name="OutputDirectory">
///     The root output directory in the archive to include all the matching files in.
///     Defaults to the component's root directory.
/// </param>
public record ComponentMetadataSystemReportFile
(
    [property: JsonRequired]
    string Directory,
    [property: JsonRequired]
    Regex Regex,
    [property: CanBeNull]
    string? OutputDirectory
);
