using System.Runtime.InteropServices;

namespace System.IO
{
    /// <summary>
    /// Stream members of newer .NET that .NET Framework 4.8 lacks.
    /// </summary>
    public static class StreamExtension
    {
        /// <summary>
        /// Writes the whole buffer to the stream.
        /// </summary>
        public static Task WriteAsync(this Stream stream, ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var segment = MemoryMarshal.TryGetArray(buffer, out var array) ? array : new ArraySegment<byte>(buffer.ToArray());
            return stream.WriteAsync(segment.Array, segment.Offset, segment.Count, cancellationToken);
        }

        /// <summary>
        /// Reads until the buffer is full; throws EndOfStreamException when the stream ends first.
        /// </summary>
        public static async Task ReadExactlyAsync(this Stream stream, Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            var isArray = MemoryMarshal.TryGetArray((ReadOnlyMemory<byte>)buffer, out var segment);
            if (!isArray)
            {
                segment = new ArraySegment<byte>(new byte[buffer.Length]);
            }

            for (var total = 0; total < segment.Count;)
            {
                var read = await stream.ReadAsync(segment.Array, segment.Offset + total, segment.Count - total, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                total += read;
            }

            if (!isArray)
            {
                segment.AsMemory().CopyTo(buffer);
            }
        }
    }
}
