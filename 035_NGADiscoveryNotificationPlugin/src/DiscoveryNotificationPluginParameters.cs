using Torritix.Client.Framework.Common;
using NGA.Common.Wmi;
using NGA.Manager.Interfaces;
using System;
using System.Runtime.Versioning;

namespace NGA.DiscoveryNotificationPlugin
{
    /// <summary>
    /// Windows-only because the parameters expose WMI system-info and session-to-SID lookups;
    /// callers on other platforms get analyzer warnings.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class DiscoveryNotificationPluginParameters : IDiscoveryNotificationPluginParameters
    {
        public ILog Log { get; }

        public IDiscoveryNotificationUserDetailStorage DiscoveryNotificationDetailsStorage { get; }

        public Func<Guid, INotificationRequest> GetActionCenterNotificationRequestFunc { get; }

        public Func<INotificationProtocolURI> GetNotificationProtocolPluginFunc { get; }

        public IWmiSystemInfoService SystemInfoService { get; }

        /// <summary>
        /// Maps a session id to the user's SID, which is the key used for per-user storage.
        /// </summary>
        public Func<uint, string> GetSidForSessionIdFunc { get; }

        public IOobeDetection OobeDetection { get; }
    }
}
