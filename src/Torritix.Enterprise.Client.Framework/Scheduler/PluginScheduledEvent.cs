/*
 * Adapts a library scheduled event to the plugin interface as a read-through view: every property
 * reads the wrapped event when accessed instead of copying values at construction, so later
 * changes to the wrapped object show through.
 */
using System;
using Torritix.Obviria.Scheduler;

namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    internal sealed class PluginScheduledEvent : IPluginScheduledEvent
    {
        private readonly Obviria.Scheduler.IScheduledEvent _ScheduledEvent;


        public EventID EventID => _ScheduledEvent.EventID;


        /// <summary>
        /// The recurrence type is translated to the plugin enum on each read.
        /// </summary>
        public PluginRecurrenceType RecurrenceType => _ScheduledEvent.RecurrenceType.Translate();


        public TimeSpan TimeOfDay => _ScheduledEvent.TimeOfDay;


        public DateTime? ExactTime => _ScheduledEvent.ExactTime;


        public int? DayInterval => _ScheduledEvent.DayInterval;


        public int? Day => _ScheduledEvent.Day;


        public DayOfWeek? DayOfWeek => _ScheduledEvent.DayOfWeek;


        public DateTime CreatedTime => _ScheduledEvent.CreatedTime;


        public DateTime? LastTriggeredTime => _ScheduledEvent.LastTriggeredTime;


        public PluginScheduledEvent(Obviria.Scheduler.IScheduledEvent scheduledEvent)
        {
            _ScheduledEvent = scheduledEvent;
        }
    }
}
