using System;
using System.Threading;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Runs an action when disposed, once. With a logger, a failing action is logged instead of thrown.
    /// </summary>
    public sealed class Disposable : IDisposable
    {
        private readonly IDtpLog _log;
        private Action _dispose;

        public Disposable(Action dispose, IDtpLog log = null)
        {
            _dispose = dispose;
            _log = log;
        }

        public void Dispose()
        {
            Action dispose = Interlocked.Exchange(ref _dispose, null);
            try
            {
                dispose?.Invoke();
            }
            catch (Exception e) when (_log != null)
            {
                _log.Error(e, "A dispose action failed");
            }
        }
    }
}
