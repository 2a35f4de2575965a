namespace CA.Core.Components.Metadata.Model;

/// <summary>
/// The four values cover every combination of "start on Service Control start" and "stop on Service
/// Control stop".
/// </summary>
public enum ComponentMetadataLifecycle
{
    /// <summary>
    /// Start on Service Control start and Stop on Service
    /// Control stop.
    /// </summary>
    StartStop,

    /// <summary>
    /// Start on Service Control start and do not Stop on
    /// Service Control stop.
    /// </summary>
    StartOnly,

    /// <summary>
    /// Do not Start on Service Control start and Stop on Service
    /// Control stop.
    /// </summary>
    StopOnly,

    /// <summary>
    /// Do not Start on Service Control start and do not Stop on
    /// Service Control stop.
    /// </summary>
    None
}
