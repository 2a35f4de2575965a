using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CA.Core.OldClientSwitch;

/// <summary>
/// An open connection to an old server over the legacy remoting protocol.
/// </summary>
public interface IClientSwitchConnection : IDisposable
{
    /// <summary>
    /// Null when the answer cannot be parsed.
    /// </summary>
    Task<Version> GetProductVersionAsync(CancellationToken ct);

    /// <summary>
    /// Null when the answer cannot be parsed.
    /// </summary>
    Task<Version> GetProtocolVersionAsync(CancellationToken ct);

    /// <summary>
    /// Writes the server's client installer, chunk by chunk, into writeStream.
    /// </summary>
    Task DownloadClientInstallerAsync(Stream writeStream, CancellationToken ct);
}
