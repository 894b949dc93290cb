/*
 * Lists the plugin's dependencies: its log, per-user detail storage, WMI information and OOBE
 * detection. It also has delegates that find other plugins, or map a session id to a SID, each
 * time they are called.
 */
using Torritix.Client.Framework.Common;
using System;
using NGA.Manager.Interfaces;
using NGA.Common.Wmi;

namespace NGA.DiscoveryNotificationPlugin
{
    internal interface IDiscoveryNotificationPluginParameters
    {
        ILog Log { get; }

        IDiscoveryNotificationUserDetailStorage DiscoveryNotificationDetailsStorage { get; }

        /// <summary>
        /// Takes a plugin Id and yields null when no started plugin has it.
        /// </summary>
        Func<Guid, INotificationRequest> GetActionCenterNotificationRequestFunc { get; }

        Func<INotificationProtocolURI> GetNotificationProtocolPluginFunc { get; }

        IWmiSystemInfoService SystemInfoService { get; }

        Func<uint, string> GetSidForSessionIdFunc { get; }
        IOobeDetection OobeDetection { get; }
    }
}
