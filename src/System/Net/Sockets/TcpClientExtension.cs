namespace System.Net.Sockets
{
    /// <summary>
    /// TcpClient members of newer .NET that .NET Framework 4.8 lacks.
    /// </summary>
    public static class TcpClientExtension
    {
        /// <summary>
        /// Connects to host:port; a cancellation closes the client and ends the connect with
        /// OperationCanceledException.
        /// </summary>
        public static async Task ConnectAsync(this TcpClient client, string host, int port, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (cancellationToken.Register(client.Close))
            {
                try
                {
                    await client.ConnectAsync(host, port).ConfigureAwait(false);
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException(cancellationToken);
                }
            }
        }
    }
}
