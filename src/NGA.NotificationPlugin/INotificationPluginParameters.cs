/*
 * Bundles shared dependencies: log, per-sid operation queues, operation and response caches, a
 * systray launcher, and delegates that map a session id to a sid, map a Guid to an
 * INotificationResponse, and yield the storage and preference plugins; it is disposable.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Manager.Interfaces;
using System;

namespace NGA.NotificationPlugin
{
    internal interface INotificationPluginParameters : IDisposable
    {
        ILog Log { get; }
        OperationQueueBySid OperationQueueBySid { get; }
        IOperationCache OperationCache { get; }
        Func<uint, string> GetSidForSessionIdFunc { get; }
        IResponseCache ResponseCache { get; }
        bool IsRunning { get; }
        Func<Guid, INotificationResponse> GetPluginFunc { get; }
        Func<ISecureDataStorageAsync> GetStoragePluginFunc { get; }
        Func<IPreference> GetPreferencePluginFunc { get; }
        ISystrayLauncher SystrayLauncher { get; }
    }
}
