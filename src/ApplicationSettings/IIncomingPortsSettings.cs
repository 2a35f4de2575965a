using System.Collections.Generic;

namespace CA.Core.ApplicationSettings;

public interface IIncomingPortsSettings
{
    /// <summary>
    /// Each offset is added to the port number base to get the matching port.
    /// </summary>
    int MainTcpPortOffset { get; }

    int AcsApiWebServerPortOffset { get; }

    int WebProxyEndPointPortOffset { get; }

    /// <summary>
    /// Together with the start offset this bounds a range of internal component ports, measured
    /// from the base.
    /// </summary>
    int ComponentInternalPortsOffsetEnd { get; }

    int ComponentInternalPortsOffsetStart { get; }

    int PostgreSqlPortOffset { get; }

    // Main HTTP port, fixed relative to the base port
    int MainHttpPort { get; }

    // Main .NET Remoting port, fixed relative to the base port
    int MainTcpPort { get; }

    int AcsApiWebServerPort { get; }

    // Local HTTP proxy port, fixed relative to the base port
    int LocalProxyHttpPort { get; }

    // External HTTP proxy port, fixed relative to the base port
    int WebProxyEndPointPort { get; }

    // External HTTPS proxy port, fixed relative to the base port
    int ReverseProxyPort { get; }

    /// <summary>
    /// The internal reverse proxy port and its offset follow the same base-plus-offset rule.
    /// </summary>
    int ReverseProxyPortInternal { get; }
    int ReverseProxyPortInternalOffset { get; }

    /// <summary>
    /// Collects the ports listed above, for example when firewall rules are set up.
    /// </summary>
    IReadOnlyList<int> GetPorts();
}
