using System;
using Torritix.Obviria.Scheduler;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// Represents a scheduled plugin event.
    /// </summary>
    public interface IPluginScheduledEvent
    {
        /// <summary>
        /// Returns the event ID.
        /// </summary>
        EventID EventID { get; }

        /// <summary>
        /// Returns the recurrence type.
        /// </summary>
        PluginRecurrenceType RecurrenceType { get; }

        /// <summary>
        /// Returns the time of the day when the event occurs.
        /// </summary>
        TimeSpan TimeOfDay { get; }

        /// <summary>
        /// Returns the exact time of a one time event.
        /// </summary>
        DateTime? ExactTime { get; }

        /// <summary>
        /// Returns the number of days between occurrences.
        /// </summary>
        int? DayInterval { get; }

        /// <summary>
        /// Returns the day of the month.
        /// </summary>
        int? Day { get; }

        /// <summary>
        /// Returns the day of the week.
        /// </summary>
        System.DayOfWeek? DayOfWeek { get; }

        /// <summary>
        /// Returns the time when the event was created.
        /// </summary>
        DateTime CreatedTime { get; }

        /// <summary>
        /// Returns the time when the event was last triggered.
        /// </summary>
        DateTime? LastTriggeredTime { get; }
    }
}
