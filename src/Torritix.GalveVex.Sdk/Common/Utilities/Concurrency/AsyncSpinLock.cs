using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Concurrency
{
    /// <summary>
    /// A lock for synchronous and asynchronous code alike; held until the result of
    /// <see cref="Spin"/> or <see cref="SpinAsync"/> is disposed. A wait longer than the timeout
    /// throws TimeoutException.
    /// </summary>
    public sealed class AsyncSpinLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private readonly IDtpLog _log;

        public AsyncSpinLock(IDtpLog log)
        {
            _log = log;
        }

        public IDisposable Spin(TimeSpan timeout, CancellationToken ct) => Held(_semaphore.Wait(timeout, ct), timeout);

        public async Task<IDisposable> SpinAsync(TimeSpan timeout, CancellationToken ct) => Held(await _semaphore.WaitAsync(timeout, ct), timeout);

        private IDisposable Held(bool entered, TimeSpan timeout)
        {
            if (!entered)
            {
                _log?.Error($"Lock not obtained within {timeout}");
                throw new TimeoutException($"Lock not obtained within {timeout}");
            }

            return new MarshalableDisposable(() => _semaphore.Release());
        }
    }
}
