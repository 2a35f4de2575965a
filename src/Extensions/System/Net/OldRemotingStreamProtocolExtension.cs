using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using Telvonex.Core.Logging;

namespace CA.Core.Extensions.System.Net
{
    public static class OldRemotingStreamProtocolExtension
    {
        /// <summary>
        /// Packets of 1,048,576 bytes or more go out as fragments; smaller ones go as one
        /// length-prefixed block. The same number also caps each fragment.
        /// </summary>
        private const int FragmentMaxSize = 1024 * 1024;
        /// <summary>
        /// Shared by every stream in the process. Interlocked keeps ids distinct across threads,
        /// and the first id handed out is 1.
        /// </summary>
        private static int currentPacketId;

        /// <summary>
        /// Reads an incoming end-to-end message from the open connection.
        /// </summary>
        /// <param name="stream">A stream object corresponding to the open connection.</param>
        /// <returns>Returns a packet received from another endpoint.</returns>
        public static async Task<byte[]> ReadPacketAsync(this Stream stream, CancellationToken ct)
        {
            // The four-byte length uses BitConverter's machine byte order, so both ends must share
            // endianness.
            var totalBytes = await ReadIntAsync(stream: stream, ct);

            if (totalBytes < 0)
            {
                throw new InvalidDataException($"Invalid packet length {totalBytes}.");
            }

            var packetBytes = new byte[totalBytes];

            // For fragmented packets, the length just read is the first fragment header's
            // packet-size field, and parsing continues at the packet id.
            if (totalBytes >= FragmentMaxSize)
            {
                await ReadFragmentsAsync(stream, totalBytes, packetBytes, ct);
                return packetBytes;
            }

            // ReadExactlyAsync throws EndOfStreamException if the stream ends before the packet is
            // complete.
            await stream.ReadExactlyAsync(packetBytes, ct);
            return packetBytes;
        }

        /// <summary>
        /// Writes an outgoing client-to-service message to the open connection. A client opens the connection.
        /// </summary>
        /// <param name="stream">A stream object corresponding to the open connection.</param>
        /// <param name="bytes">Data in bytes sent to another endpoint</param>
        public static async Task WritePacketAsync(this Stream stream, byte[] bytes, CancellationToken ct)
        {
            var packetSize = bytes.Length;

            // An empty array writes nothing, not even a length.
            if (packetSize < 1)
            {
                Log.Info("Packet size is less than 1");
                return;
            }

            if (packetSize >= FragmentMaxSize)
            {
                // All fragments of one packet carry the same id.
                var packetId = GetNewPacketId();
                var offset = 0;

                // Example: 2,621,440 bytes go as fragments of 1,048,576, 1,048,576 and 524,288
                // bytes, each behind a 12-byte header.
                do
                {
                    var copied = await WriteFragmentAsync(packetSize, fragmentOffset: offset, packetId, bytes, stream, ct);
                    offset += copied;
                } while (offset < packetSize);

                return;
            }

            // The length goes first and the payload after it, in two writes.
            await stream.WriteAsync(BitConverter.GetBytes(bytes.Length), ct);
            await stream.WriteAsync(bytes, ct);
        }

        /// <summary>
        /// Sends the request and then waits for exactly one reply packet. An empty request sends
        /// nothing but still waits.
        /// </summary>
        public static async Task<byte[]> WriteAndReadPacketAsync(this Stream stream, byte[] bytes, CancellationToken ct)
        {
            await WritePacketAsync(stream, bytes, ct);
            return await ReadPacketAsync(stream, ct);
        }

        private static async Task<int> ReadIntAsync(Stream stream, CancellationToken ct)
        {
            var intBytes = new byte[4];
            await stream.ReadExactlyAsync(intBytes, ct);
            return BitConverter.ToInt32(intBytes, startIndex: 0);
        }

        /// <summary>
        /// Expects the stream to be positioned just past the first fragment's packet-size field.
        /// Each later fragment repeats the packet size, id and fragment size.
        /// </summary>
        private static async Task ReadFragmentsAsync(Stream stream, int packetLength, byte[] packetBytes, CancellationToken ct)
        {
            var fragmentOffset = 0;

            //NOTE: Currently not used on Service side - only on AC Client
            await ReadIntAsync(stream, ct); //packetId
            var fragmentSize = await ReadIntAsync(stream, ct);
            // Sizes that are zero, above the limit or past the end of the packet are rejected, so
            // the copy below stays inside packetBytes.
            ValidateFragmentSize(fragmentSize, fragmentOffset, packetLength);

            var fragmentBytes = new byte[fragmentSize];

            await stream.ReadExactlyAsync(fragmentBytes, ct);
            fragmentBytes.CopyTo(packetBytes, fragmentOffset);

            fragmentOffset += fragmentSize;

            // Loops until the fragment sizes add up exactly to packetLength; validation keeps the
            // sum from overshooting.
            while (fragmentOffset < packetLength)
            {
                //read in the normal manner
                var fragmentedPacketLength = 0;

                // Always read the full length because if we don't the stream will break for the next message.
                // When fragmented packages are used the sender always writes the entire packet and only the first
                // packet contains the full size it is always only the first part of the packet we don't read the first time.
                while (fragmentedPacketLength != packetLength)
                {
                    fragmentedPacketLength = await ReadIntAsync(stream, ct);

                    if (fragmentedPacketLength < 0)
                    {
                        throw new InvalidDataException($"Invalid packet length {fragmentedPacketLength}.");
                    }

                    // Any length other than this packet's is taken as a whole unfragmented packet,
                    // and its payload is read and discarded.
                    if (fragmentedPacketLength != packetLength)
                    {
                        var bytes = new byte[fragmentedPacketLength];
                        await stream.ReadExactlyAsync(bytes, ct);
                    }
                }

                await ReadIntAsync(stream, ct); //packetId
                fragmentSize = await ReadIntAsync(stream, ct);
                ValidateFragmentSize(fragmentSize, fragmentOffset, packetLength);

                fragmentBytes = new byte[fragmentSize];

                await stream.ReadExactlyAsync(fragmentBytes, ct);
                fragmentBytes.CopyTo(packetBytes, fragmentOffset);

                fragmentOffset += fragmentSize;
            }
        }

        /// <summary>
        /// Builds one buffer holding the packet size, packet id and fragment size, followed by the
        /// data. Returns the data byte count so the caller can advance its offset.
        /// </summary>
        private static async Task<int> WriteFragmentAsync(int packetSize, int fragmentOffset, int packetId, byte[] bytes, Stream stream, CancellationToken ct)
        {
            var remainingBytes = packetSize - fragmentOffset;
            var currentFragmentSize = Math.Min(remainingBytes, FragmentMaxSize);
            var packetSizeBytes = BitConverter.GetBytes(packetSize);
            var packetIdBytes = BitConverter.GetBytes(packetId);
            var fragmentSizeBytes = BitConverter.GetBytes(currentFragmentSize);
            var headerLength = packetSizeBytes.Length + packetIdBytes.Length + fragmentSizeBytes.Length;

            // Header and data share one buffer so that each fragment goes out in a single write.
            var data = new byte[headerLength + currentFragmentSize];
            packetSizeBytes.CopyTo(data, 0);
            packetIdBytes.CopyTo(data, packetSizeBytes.Length);
            fragmentSizeBytes.CopyTo(data, packetSizeBytes.Length + packetIdBytes.Length);
            Array.Copy(bytes, fragmentOffset, data, headerLength, currentFragmentSize);

            await stream.WriteAsync(data, ct);

            return currentFragmentSize;
        }

        private static void ValidateFragmentSize(int fragmentSize, int fragmentOffset, int packetLength)
        {
            // The subtraction comes first, so the bound check cannot overflow int even near
            // int.MaxValue.
            if (fragmentSize <= 0 || fragmentSize > FragmentMaxSize || fragmentSize > packetLength - fragmentOffset)
            {
                throw new InvalidDataException($"Invalid fragment size {fragmentSize} at offset {fragmentOffset} of packet length {packetLength}.");
            }
        }

        /// <summary>
        /// After int.MaxValue the id wraps to int.MinValue.
        /// </summary>
        private static int GetNewPacketId()
        {
            return Interlocked.Increment(ref currentPacketId);
        }
    }
}
