using System.ComponentModel;

namespace CA.Core;

/// <summary>
/// TelvonexProductType is marked public so it can be accessed by Setup
/// Don't use elsewhere, instead use IProductInformation
/// </summary>
public enum TelvonexProductType
{
    // Don't change the order of these:
    Unknown = 0,
    /// <summary>
    /// Numeric values are fixed so that stored or serialized values keep their meaning.
    /// </summary>
    Server = 1,
    Client = 2,
    /// <summary>
    /// Description attributes supply display text; members without one fall back to their own name.
    /// </summary>
    [Description("Installer")]
    Setup = 3,
    [Description("Service Control")]
    ServiceControl = 4,
    ServiceControlConsole = 5,
}
