/*
 * Lifecycle modes a component may declare; StartStop is the metadata default.
 */
namespace CA.Core.Components
{
    public enum ComponentMetadataLifecycle
    {
        StartStop,
        StartOnly,
        StopOnly,
        None
    }
}
