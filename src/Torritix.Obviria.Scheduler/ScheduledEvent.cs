using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Scheduler
{
    [DataContract(Namespace = "")]
    internal sealed class ScheduledEvent : IScheduledEvent
    {
        [DataMember]
        public string AppID { get; set; }

        /// <summary>
        /// Kept as an int: most ids have no member in <see cref="Scheduler.EventID"/>.
        /// </summary>
        [DataMember]
        public int ID { get; set; }

        public EventID EventID
        {
            get { return (EventID)ID; }
        }

        [DataMember]
        public RecurrenceType RecurrenceType { get; set; }

        [DataMember]
        public TimeSpan TimeOfDay { get; set; }

        [DataMember]
        public DateTime? ExactTime { get; set; }

        [DataMember]
        public int? DayInterval { get; set; }

        [DataMember]
        public int? Day { get; set; }

        [DataMember]
        public DayOfWeek? DayOfWeek { get; set; }

        [DataMember]
        public DateTime CreatedTime { get; set; }

        [DataMember]
        public DateTime? LastTriggeredTime { get; set; }

        /// <summary>
        /// When the event is due next: a one-time event at its exact time; an every-N-days event
        /// N days after the day it last fired; otherwise the first matching day and time of day after
        /// it last fired or, before that, after it was created.
        /// </summary>
        public DateTime NextDue()
        {
            if (RecurrenceType == RecurrenceType.OneTimeOnly)
            {
                return ExactTime.Value;
            }
            if (RecurrenceType == RecurrenceType.EveryNumberOfDays && LastTriggeredTime.HasValue)
            {
                return LastTriggeredTime.Value.Date.AddDays(DayInterval.Value) + TimeOfDay;
            }

            var after = LastTriggeredTime ?? CreatedTime;
            for (var date = after.Date; ; date = date.AddDays(1))
            {
                if (date + TimeOfDay > after && IsDueDay(date))
                {
                    return date + TimeOfDay;
                }
            }
        }

        private bool IsDueDay(DateTime date)
        {
            switch (RecurrenceType)
            {
                case RecurrenceType.Weekly:
                    return date.DayOfWeek == DayOfWeek.Value;
                case RecurrenceType.Monthly:
                    return date.Day == Math.Min(Day.Value, DateTime.DaysInMonth(date.Year, date.Month));
                default:
                    return true;
            }
        }
    }
}
