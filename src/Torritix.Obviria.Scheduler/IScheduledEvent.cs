using System;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// An event registered with the scheduler; only the members of its recurrence type have values.
    /// </summary>
    public interface IScheduledEvent
    {
        string AppID { get; }
        EventID EventID { get; }
        RecurrenceType RecurrenceType { get; }
        TimeSpan TimeOfDay { get; }
        DateTime? ExactTime { get; }
        int? DayInterval { get; }
        int? Day { get; }
        DayOfWeek? DayOfWeek { get; }
        DateTime CreatedTime { get; }
        DateTime? LastTriggeredTime { get; }
    }
}
