using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CA.Core.Components.Metadata.Model.Attributes;
using JetBrains.Annotations;

namespace CA.Core.Components.Metadata.Model.ServiceApi;

/// <summary>
///     Represents the required permissions to use a ServiceAPI service.
/// </summary>
public record RequiredPermissions
(
    /// <summary>
    ///     The required publish permissions.
    /// </summary>
    [property: CanBeNull]
    [property: MinLength(1), NoNullItems, UniqueItems]
    IReadOnlyList<string>? Publish,
    /// <summary>
    ///     The required subscribe permissions.
    /// </summary>
    [property: CanBeNull]
    [property: MinLength(1), NoNullItems, UniqueItems]
    IReadOnlyList<string>? Subscribe
);
