using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Scheduler;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// The scheduler calls by the scheduler's own event ids, as some plugins write them.
    /// </summary>
    public static class PluginSchedulerEx
    {
        public static IPluginScheduledEvent RegisterOneTimeEvent(this IPluginScheduler scheduler, EventID eventID, DateTime time) => scheduler.RegisterOneTimeEvent((int)eventID, time);

        public static IPluginScheduledEvent RegisterEveryNumberOfDaysEvent(this IPluginScheduler scheduler, EventID eventID, int dayInterval, TimeSpan time) => scheduler.RegisterEveryNumberOfDaysEvent((int)eventID, dayInterval, time);

        public static bool UnregisterEvent(this IPluginScheduler scheduler, EventID eventID) => scheduler.UnregisterEvent((int)eventID);

        /// <summary>
        /// Whether the ids hold the one given by its number.
        /// </summary>
        public static bool Contains(this IEnumerable<EventID> eventIDs, int eventID) => eventIDs.Contains((EventID)eventID);
    }
}
