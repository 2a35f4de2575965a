namespace System.Net
{
    /// <summary>
    /// Dns members of newer .NET that .NET Framework 4.8 lacks.
    /// </summary>
    public static class DnsExtension
    {
        extension(Dns)
        {
            /// <summary>
            /// Resolves a host name or address; a cancellation ends the wait with
            /// OperationCanceledException (net48 lookups take no token, so the lookup itself runs on).
            /// </summary>
            public static async Task<IPHostEntry> GetHostEntryAsync(string hostNameOrAddress, CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var lookup = Dns.GetHostEntryAsync(hostNameOrAddress);
                if (await Task.WhenAny(lookup, Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(false) != lookup)
                {
                    throw new OperationCanceledException(cancellationToken);
                }

                return await lookup.ConfigureAwait(false);
            }
        }
    }
}
