using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Keeps events of several applications, each known by its application id and event id, and
    /// raises EventExpired when one is due. Registering an id again replaces the earlier event.
    /// </summary>
    public interface IScheduler : IDisposable
    {
        event EventHandler<SchedulerEventArgs> EventExpired;

        event EventHandler<DataChangedEventArgs> EventDataChanged;

        /// <param name="day">The day of the month, 1 to 31; in shorter months the last day.</param>
        IScheduledEvent RegisterMonthlyEvent(string appId, EventID eventID, int day, TimeSpan time);

        IScheduledEvent RegisterWeeklyEvent(string appId, EventID eventID, DayOfWeek dayOfWeek, TimeSpan time);

        /// <summary>
        /// First due at the next time of day after now, then every dayInterval days.
        /// </summary>
        IScheduledEvent RegisterEveryNumberOfDaysEvent(string appId, EventID eventID, int dayInterval, TimeSpan time);

        /// <summary>
        /// Due once; the event is removed when it fires.
        /// </summary>
        IScheduledEvent RegisterOneTimeEvent(string appId, EventID eventID, DateTime time);

        /// <returns>False when no such event was registered.</returns>
        bool UnregisterEvent(string appId, EventID eventID);

        IReadOnlyList<IScheduledEvent> GetEvents(string appId);
    }
}
