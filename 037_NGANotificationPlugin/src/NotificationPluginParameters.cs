using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Manager.Interfaces;
using System;
using System.Runtime.Versioning;

namespace NGA.NotificationPlugin
{
    /// <summary>
    /// Windows-only because the agent depends on Windows sessions and the registry.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class NotificationPluginParameters : INotificationPluginParameters
    {
        public ILog Log { get; }
        public OperationQueueBySid OperationQueueBySid { get; }
        public IOperationCache OperationCache { get; }
        public Func<uint, string> GetSidForSessionIdFunc { get; }
        public IResponseCache ResponseCache { get; }
        /// <summary>
        /// Init-only, so the running state is fixed when the object is created.
        /// </summary>
        public bool IsRunning { get; init; }

        public Func<Guid, INotificationResponse> GetPluginFunc { get; }
        public Func<ISecureDataStorageAsync> GetStoragePluginFunc { get; }

        public Func<IPreference> GetPreferencePluginFunc { get; }

        public ISystrayLauncher SystrayLauncher { get; }

        private bool _disposed;

        #region IDisposable

        /// <summary>
        /// Performs resource cleanup.
        /// </summary>

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposing the parameters also disposes the shared SystrayLauncher, so whoever owns this
        /// object owns the launcher's lifetime.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                SystrayLauncher.Dispose();
            }

            _disposed = true;
        }

        #endregion IDisposable
    }
}
