/*
 * A bounded in-memory byte queue that passes data from one writer thread to one reader thread; the
 * queue itself is the monitor for all state. Read blocks until bytes arrive or the writer closes,
 * and Write blocks while the queue is full and the reader is open. Every state change pulses the
 * waiting threads. A reader must be open before any write, and closing the writer turns a Read on
 * an empty queue into a zero-byte end of stream.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CA.Core.IO
{
    internal class ThreadPipeStreamBuffer
    {
        private readonly Queue<byte> queue = new Queue<byte>();
        private readonly int        maxBufferSize;
        private bool                openedWriter;
        private bool                openedReader;


        /// <summary>
        /// With int.MaxValue as the limit the queue is effectively unbounded.
        /// </summary>
        public ThreadPipeStreamBuffer() : this(int.MaxValue)
        {
        }

        public ThreadPipeStreamBuffer(int maxBufferSize)
        {
            this.maxBufferSize = maxBufferSize;
        }

        public int Read(byte[] buffer, int offset, int count, int timeout)
        {
            lock (queue)
            {
                // With no writer open, an empty queue returns 0 at once; each wait gets the full
                // timeout in milliseconds, and Timeout.Infinite waits without limit.
                while (openedWriter && queue.Count == 0)
                {
                    if (!Monitor.Wait(queue, timeout))
                        throw new TimeoutException("Read operation timeout");
                }
                var read = 0;
                // Copies up to count bytes, fewer if fewer are queued: with 3 bytes queued and
                // count 10, Read returns 3.
                while (queue.Count > 0 && read < count)
                    buffer[offset + read++] = queue.Dequeue();

                // Wakes a writer that is blocked on a full queue.
                Monitor.PulseAll(queue);

                return read;
            }
        }

        public void Write(byte[] buffer, int offset, int count, int timeout)
        {
            lock (queue)
            {
                // A zero-byte write returns before the reader check, so it succeeds even with no
                // reader open.
                if (count == 0)
                    return;

                var begin = DateTime.Now;

                while (openedReader && queue.Count == maxBufferSize)
                {
                    if (!Monitor.Wait(queue, timeout))
                        throw new TimeoutException("Write operation timeout");
                }

                if (!openedReader)
                    throw new System.IO.IOException("No reader attached, stream closed.");

                // Enqueues only what fits: with maxBufferSize 4, 1 byte queued and count 6,
                // written is 3, and the remaining 3 bytes go to the recursive call below.
                var written = Math.Min(maxBufferSize - queue.Count, count);

                for (var i = 0; i < written; i++)
                    queue.Enqueue(buffer[offset + i]);
             
                Monitor.PulseAll(queue);
                
                if (count - written > 0)
                {
                    // The recursive call gets whatever time is left from the original timeout,
                    // never less than 0, so the whole write stays within one budget. An infinite
                    // timeout stays infinite.
                    var nextTimeout = timeout == Timeout.Infinite
                        ? Timeout.Infinite
                        : Math.Max(0, timeout - (int)(DateTime.Now - begin).TotalMilliseconds);
                    // The lock is held across the recursion; Monitor.Wait releases it fully, so
                    // the reader can drain the queue meanwhile.
                    Write(buffer, offset + written, count - written, nextTimeout);
                }
            }
        }

        public void OpenReader()
        {
            lock (queue)
            {
                if (openedReader)
                    throw new InvalidOperationException("Only one reader is allowed");

                openedReader = true;
            }
        }

        public void CloseReader()
        {
            lock (queue)
            {
                if (openedReader)
                {
                    openedReader = false;
                    // Wakes a blocked writer, which then throws IOException because no reader is
                    // attached.
                    Monitor.PulseAll(queue);
                }
            }
        }

        public void OpenWriter()
        {
            lock (queue)
            {
                if (openedWriter)
                    throw new InvalidOperationException("Only one writer is allowed");
                openedWriter = true;
            }
        }

        public void CloseWriter()
        {
            lock (queue)
            {
                if (openedWriter)
                {
                    openedWriter = false;
                    // Wakes a reader waiting on an empty queue, so it returns 0.
                    Monitor.PulseAll(queue);
                }
            }
        }
    }
}
