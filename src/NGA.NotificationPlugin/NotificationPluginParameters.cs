/*
 * Builds and holds the services the notification plugin shares: its logger, the operation cache,
 * the per-SID operation queue, the response cache, the systray launcher and look-ups for other
 * plugins. The look-ups are lambdas over the agent's plugin manager and run on each call, so they
 * find only plugins started at that moment and yield null otherwise. The storage classes receive
 * the storage look-up rather than a storage instance, which keeps the storage search deferred
 * until they call it. Disposing the object disposes only the systray launcher.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Manager.Common;
using NGA.Manager.Interfaces;
using System;
using System.Linq;
using System.Runtime.Versioning;

namespace NGA.NotificationPlugin
{
    [SupportedOSPlatform("windows")]
    internal class NotificationPluginParameters : INotificationPluginParameters
    {
        public ILog Log { get; }
        public OperationQueueBySid OperationQueueBySid { get; }
        public IOperationCache OperationCache { get; }
        public Func<uint, string> GetSidForSessionIdFunc { get; }
        public IResponseCache ResponseCache { get; }
        /// <summary>
        /// Init-only and not set by the constructor, so it stays false unless an object initializer
        /// sets it.
        /// </summary>
        public bool IsRunning { get; init; }

        public Func<Guid, INotificationResponse> GetPluginFunc { get; }
        public Func<ISecureDataStorageAsync> GetStoragePluginFunc { get; }

        public Func<IPreference> GetPreferencePluginFunc { get; }

        public ISystrayLauncher SystrayLauncher { get; }

        /// <summary>
        /// Makes Dispose idempotent: a second call returns before touching the launcher again.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Builds the plugin's log, its caches and queues over their secure storages, and the
        /// look-ups of the plugins it calls (started ones only).
        /// </summary>
        public NotificationPluginParameters(IAgent agent, string logId)
        {
            Log = agent.CreateLogger(logId, typeof(NotificationPlugin));
            // A direct cast, so an agent that does not implement IPluginManagerExposer throws
            // InvalidCastException here and no parameters object is created.
            var pluginManager = ((IPluginManagerExposer)agent).PluginManager;
            GetStoragePluginFunc = () => pluginManager.FindPluginByType(typeof(ISecureDataStorageAsync), PluginResolution.Started) as ISecureDataStorageAsync;
            GetPreferencePluginFunc = () => pluginManager.FindPluginByType(typeof(IPreference), PluginResolution.Started) as IPreference;
            // Takes the first started notification-response plugin whose plugin info Id equals the
            // requested Guid; with no match, or with null plugin info, the result is null.
            GetPluginFunc = pluginId => pluginManager.FindPluginsByType(typeof(INotificationResponse), PluginResolution.Started)
                .FirstOrDefault(plugin => pluginManager.GetPluginInfo(plugin)?.Id == pluginId) as INotificationResponse;
            // Turns any lookup failure into a logged error and a null SID, so callers must handle
            // null instead of catching exceptions.
            GetSidForSessionIdFunc = sessionId =>
            {
                try
                {
                    return SessionUtilities.GetSidForSessionId(sessionId);
                }
                catch (Exception e)
                {
                    Log.Error(e, $"No SID found for session {sessionId}");
                    return null;
                }
            };

            // One instance is handed to both the operation cache and the SID queue below, so both
            // read and update the same latest-response record per notification and SID.
            var latestResponseTypes = new LatestResponseTypeByNotificationIdBySid(Log, new LatestResponseTypeStorage(GetStoragePluginFunc, Log));
            OperationCache = new OperationCache(latestResponseTypes,
                new OperationHistoryByNotificationId(Log, new OperationHistoryStorage(GetStoragePluginFunc, Log)),
                new NotificationDetailStorage(GetStoragePluginFunc, Log),
                Log);
            OperationQueueBySid = new OperationQueueBySid(Log, latestResponseTypes);
            ResponseCache = new ResponseCache(Log, GetPluginFunc, new OperationResultStorage(GetStoragePluginFunc, Log), new UserActionStorage(GetStoragePluginFunc, Log));
            // Receives the operation cache so it can subscribe to its restored-notifications
            // event; it is created last because that cache must already exist.
            SystrayLauncher = new SystrayLauncher(agent, Log, OperationCache);
        }

        #region IDisposable

        /// <summary>
        /// Performs resource cleanup.
        /// </summary>

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // The other members are not disposed here, so their lifetime is not tied to this
                // object.
                SystrayLauncher.Dispose();
            }

            _disposed = true;
        }

        #endregion IDisposable
    }
}
