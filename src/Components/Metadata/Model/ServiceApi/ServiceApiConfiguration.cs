using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CA.Core.Components.Metadata.Model.Attributes;
using JetBrains.Annotations;

namespace CA.Core.Components.Metadata.Model.ServiceApi;

/// <summary>
///     Represents the configuration of a component's use of the ServiceAPI.
/// </summary>
public record ServiceApiConfiguration
(
    /// <summary>
    ///     The permissions required by the component to use the ServiceAPI.
    /// </summary>
    [property: CanBeNull]
    RequiredPermissions? RequiredPermissions,

    /// <summary>
    ///     The channel configurations.
    /// </summary>
    [property: CanBeNull]
    [property: MinLength(1), NoNullDictionaryEntries]
    IReadOnlyDictionary<string, ChannelConfiguration>? ChannelConfigurations
);
