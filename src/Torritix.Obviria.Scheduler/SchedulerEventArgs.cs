using System;

namespace Torritix.Obviria.Scheduler
{
    public sealed class SchedulerEventArgs : EventArgs
    {
        public IScheduledEvent ScheduledEvent { get; }

        /// <summary>
        /// The time the event was due; it fires at that time or, after a stop, at the next start.
        /// </summary>
        public DateTime ScheduledFor { get; }

        public SchedulerEventArgs(IScheduledEvent scheduledEvent, DateTime scheduledFor)
        {
            ScheduledEvent = scheduledEvent;
            ScheduledFor = scheduledFor;
        }
    }

    public sealed class DataChangedEventArgs : EventArgs
    {
        public ChangeSource ChangeSource { get; }

        public DataChangedEventArgs(ChangeSource changeSource)
        {
            ChangeSource = changeSource;
        }
    }
}
