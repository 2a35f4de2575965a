// Stand-in for the outside Telvonex.Core.Threading.AsyncLock: a non-reentrant lock that is awaited
// instead of blocking; disposing what LockAsync gives releases it.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core.Threading
{
    public sealed class AsyncLock
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync(CancellationToken ct)
        {
            await semaphore.WaitAsync(ct).ConfigureAwait(false);
            return new Releaser(semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                this.semaphore = semaphore;
            }

            public void Dispose() => Interlocked.Exchange(ref semaphore, null)?.Release();
        }
    }
}
