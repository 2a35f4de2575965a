namespace CA.Core.WebProxy.TcpConnection
{
    /// <summary>
    /// A connection to the remote device; it adds nothing to ITcpConnection.
    /// </summary>
    public interface IRemoteHostConnection : ITcpConnection
    {
    }
}
