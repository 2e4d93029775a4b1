using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lantedor.Concurrency.Tasks
{
    /// <summary>
    ///     A lock that an async method can await: one holder at a time, released when the holder disposes it.
    /// </summary>
    public class AsyncLock
    {
        private readonly SemaphoreSlim m_semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        ///     Waits for the lock and gives the object whose disposal releases it.
        /// </summary>
        public async Task<IDisposable> LockAsync()
        {
            await m_semaphore.WaitAsync().ConfigureAwait(false);
            return new Releaser(m_semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim m_semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                m_semaphore = semaphore;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref m_semaphore, null)?.Release();
            }
        }
    }
}
