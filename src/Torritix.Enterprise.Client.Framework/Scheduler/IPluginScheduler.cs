using System;
using Torritix.Obviria.Scheduler;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// Represents plugin scheduler interface for C# code.
    /// </summary>
    public interface IPluginScheduler : IDisposable
    {
        #region Public events

        /// <summary>
        /// Occurs when an event has expired.
        /// </summary>
        event PluginSchedulerEventHandler EventExpired;

        /// <summary>
        /// Occurs when plugin data has been modified.
        /// </summary>
        event PluginDataChangedEventHandler EventDataChanged;
        #endregion

        #region Register event methods

        /// <summary>
        /// Registers monthly event.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <param name="day">The day of the month. The value ranges from 1 to 31.</param>
        /// <param name="time">The time of the day when the event is expected to occur.</param>
        IPluginScheduledEvent RegisterMonthlyEvent(int eventID, int day, TimeSpan time);
        
        /// <summary>
        /// Registers weekly event.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <param name="dayOfWeek">The day of the week.</param>
        /// <param name="time">The time of the day when the event is expected to occur.</param>
        IPluginScheduledEvent RegisterWeeklyEvent(int eventID, DayOfWeek dayOfWeek, TimeSpan time);

        /// <summary>
        /// Registers event, which occurs every N number of days.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <param name="dayInterval">The number of days.</param>
        /// <param name="time">The time of day when the event should occur.</param>        
        IPluginScheduledEvent RegisterEveryNumberOfDaysEvent(int eventID, int dayInterval, TimeSpan time);

        /// <summary>
        /// Registers event, which occurs only once at a given time.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <param name="time">The time when the event is expected to occur.</param>
        IPluginScheduledEvent RegisterOneTimeEvent(int eventID, DateTime time);

        #endregion

        /// <summary>
        /// Unregisters event.
        /// </summary>
        /// <param name="eventID">The event ID.</param>
        /// <returns>Returns true if the event is successfully unregistered, otherwise false.</returns>
        bool UnregisterEvent(int eventID);

        /// <summary>
        /// Get a list of all registered events.
        /// </summary>
        /// <returns>Returns a list of all registered events.</returns>
        IReadOnlyList<IPluginScheduledEvent> GetEvents();
    }
}
