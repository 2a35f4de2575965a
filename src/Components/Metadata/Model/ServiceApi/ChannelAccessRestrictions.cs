using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CA.Core.Components.Metadata.Model.Attributes;
using JetBrains.Annotations;

namespace CA.Core.Components.Metadata.Model.ServiceApi;

/// <summary>
///     Represents the restrictions applied to a channel access.
/// </summary>
/// <param name="AllowedComponentIds">
///     The allowed component IDs. If this is not set, the access is allowed for all component IDs.
/// </param>
/// <param name="MatchComponentId">
///     Whether to only allow access to the channel from components whose ID matches the
///     consuming component's name ("*_engine" can publish to "*_engine" but not "*_monitor").
/// </param>
public record ChannelAccessRestrictions
(
    [property: CanBeNull]
    [property: MinLength(1), NoNullItems, UniqueItems, RegularExpressionEach("^[a-z]{3,8}_[a-z]{3,16}$")]
    IReadOnlyList<string>? AllowedComponentIds,
    bool MatchComponentId
);
