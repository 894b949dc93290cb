/*
 * Holds two data types. One tracks a session's SID, ask time and timer. The other is the per-user
 * detail that the plugin stores by SID.
 */
using System;

namespace NGA.DiscoveryNotificationPlugin
{
    internal class DiscoveryNotificationSessionDetail
    {
        public string Sid { get; set; }
        public DateTime NotificationAskTime { get; set; }
        /// <summary>
        /// A System.Threading.Timer.
        /// </summary>
        public System.Threading.Timer NotificationTimer { get; set; }
    }

    public class DiscoveryNotificationUserDetail
    {
        public bool OpenedThickClient { get; set; }

        public Guid NotificationId { get; set; }

        public DateTime NextNotificationAskTime { get; set; }

        public int NotificationAskCount { get; set; }
    }
}
