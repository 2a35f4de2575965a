// Stand-in for the outside WindowsClientApi.Common.Versions.IProtocolVersion: the client-server protocol
// version that the host program hands in (the system information section prints it).
using System;

namespace WindowsClientApi.Common.Versions
{
    public interface IProtocolVersion
    {
        Version Version { get; }
    }
}
