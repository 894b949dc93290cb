/*
 * Gathers everything the discovery notification plugin needs from the agent and exposes it through
 * one interface. Plugin look-ups are kept as delegates rather than resolved once, so each call
 * asks the plugin manager again and sees only plugins started at that moment, or null. The log is
 * created first because the storage, WMI service and OOBE detection all receive it.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Common;
using NGA.Common.Helpers;
using NGA.Common.Wmi;
using NGA.Manager.Interfaces;
using System;
using System.Linq;
using System.Runtime.Versioning;

namespace NGA.DiscoveryNotificationPlugin
{
    [SupportedOSPlatform("windows")]
    internal class DiscoveryNotificationPluginParameters : IDiscoveryNotificationPluginParameters
    {
        public ILog Log { get; }

        public IDiscoveryNotificationUserDetailStorage DiscoveryNotificationDetailsStorage { get; }

        public Func<Guid, INotificationRequest> GetActionCenterNotificationRequestFunc { get; }

        public Func<INotificationProtocolURI> GetNotificationProtocolPluginFunc { get; }

        public IWmiSystemInfoService SystemInfoService { get; }

        public Func<uint, string> GetSidForSessionIdFunc { get; }

        public IOobeDetection OobeDetection { get; }

        /// <summary>
        /// Builds the plugin's log, its user detail storage, the OOBE quiet period, the WMI system
        /// information and the look-ups of the plugins it calls (started ones only).
        /// </summary>
        public DiscoveryNotificationPluginParameters(IAgent agent, string logId)
        {
            Log = agent.CreateLogger(logId, typeof(DiscoveryNotificationPlugin));
            var pluginManager = agent.PluginManager;
            // The secure storage plugin is passed as a delegate, so storage can be created before
            // that plugin has started.
            DiscoveryNotificationDetailsStorage = new DiscoveryNotificationUserDetailStorage(
                () => pluginManager.FindPluginByType(typeof(ISecureDataStorageAsync), PluginResolution.Started) as ISecureDataStorageAsync, Log);
            // Takes a plugin Id and scans the started notification-request plugins for the one
            // whose info Id matches. If no plugin matches, or GetPluginInfo gives null for every
            // plugin, the result is null.
            GetActionCenterNotificationRequestFunc = pluginId => pluginManager.FindPluginsByType(typeof(INotificationRequest), PluginResolution.Started)
                .FirstOrDefault(plugin => pluginManager.GetPluginInfo(plugin)?.Id == pluginId) as INotificationRequest;
            GetNotificationProtocolPluginFunc = () => pluginManager.FindPluginByType(typeof(INotificationProtocolURI), PluginResolution.Started) as INotificationProtocolURI;
            SystemInfoService = new WmiSystemInfoService(Log);
            // Maps a session id to that user's SID, which is the key used by the detail storage.
            GetSidForSessionIdFunc = SessionHelper.GetSidForSessionId;
            OobeDetection = new OobeDetection(Log);
        }
    }
}
