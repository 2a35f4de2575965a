namespace System.Net.Http
{
    /// <summary>
    /// HttpContent members of newer .NET that .NET Framework 4.8 lacks.
    /// </summary>
    public static class HttpContentExtension
    {
        /// <summary>
        /// Reads the content as bytes; a cancellation ends the wait (net48 reads take no token).
        /// </summary>
        public static Task<byte[]> ReadAsByteArrayAsync(this HttpContent content, CancellationToken cancellationToken)
        {
            return content.ReadAsByteArrayAsync().WithCancellation(cancellationToken);
        }
    }
}
