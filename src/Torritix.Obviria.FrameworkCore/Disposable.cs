using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Builds an IDisposable from an action, which runs once on the first Dispose.
    /// </summary>
    public sealed class Disposable : IDisposable
    {
        private Action _OnDispose;

        private Disposable(Action onDispose)
        {
            _OnDispose = onDispose;
        }

        public static IDisposable Create(Action onDispose)
        {
            if (onDispose == null)
            {
                throw new ArgumentNullException(nameof(onDispose));
            }
            return new Disposable(onDispose);
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _OnDispose, null)?.Invoke();
        }
    }
}
