using JetBrains.Annotations;

namespace CA.Core.Components.Metadata.Model.ServiceApi;

/// <summary>
///     Represents the configuration of a channel.
/// </summary>
public record ChannelConfiguration
(
    /// <summary>
    ///     The restrictions which apply to access to publish to the channel.
    /// </summary>
    [property: CanBeNull] ChannelAccessRestrictions? PublishRestrictions,
    
    /// <summary>
    ///     The restrictions which apply to access to subscribe to the channel.
    /// </summary>
    [property: CanBeNull] ChannelAccessRestrictions? SubscribeRestrictions
);
