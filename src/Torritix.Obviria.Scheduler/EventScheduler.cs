using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// The scheduler of the service. Events are kept in a file, so a restarted service keeps them;
    /// events that fell due while it was stopped fire once after <see cref="Start"/>.
    /// </summary>
    public sealed class EventScheduler : IScheduler
    {
        /// <summary>
        /// The longest wait between two looks at the events, so that a changed clock is noticed.
        /// </summary>
        private static readonly TimeSpan _MaxWait = TimeSpan.FromMinutes(1);
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EventScheduler));
        private static readonly DataContractSerializer _Serializer = new DataContractSerializer(typeof(List<ScheduledEvent>));

        private readonly string _FilePath;
        private readonly object _Lock = new object();
        private readonly List<ScheduledEvent> _Events;
        private readonly Timer _Timer;
        private bool _Started;
        private bool _Disposed;

        public event EventHandler<SchedulerEventArgs> EventExpired;
        public event EventHandler<DataChangedEventArgs> EventDataChanged;

        public EventScheduler(string filePath)
        {
            _FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
            _Events = Load(filePath);
            _Timer = new Timer(OnTimer);
        }

        /// <summary>
        /// Lets events fire. The host calls it once the handlers are added, so that events already
        /// due reach them.
        /// </summary>
        public void Start()
        {
            lock (_Lock)
            {
                _Started = true;
                Arm();
            }
        }

        public IScheduledEvent RegisterMonthlyEvent(string appId, EventID eventID, int day, TimeSpan time)
        {
            if (day < 1 || day > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(day));
            }
            return Register(new ScheduledEvent { AppID = appId, ID = (int)eventID, RecurrenceType = RecurrenceType.Monthly, Day = day, TimeOfDay = time });
        }

        public IScheduledEvent RegisterWeeklyEvent(string appId, EventID eventID, DayOfWeek dayOfWeek, TimeSpan time)
        {
            return Register(new ScheduledEvent { AppID = appId, ID = (int)eventID, RecurrenceType = RecurrenceType.Weekly, DayOfWeek = dayOfWeek, TimeOfDay = time });
        }

        public IScheduledEvent RegisterEveryNumberOfDaysEvent(string appId, EventID eventID, int dayInterval, TimeSpan time)
        {
            if (dayInterval < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(dayInterval));
            }
            return Register(new ScheduledEvent { AppID = appId, ID = (int)eventID, RecurrenceType = RecurrenceType.EveryNumberOfDays, DayInterval = dayInterval, TimeOfDay = time });
        }

        public IScheduledEvent RegisterOneTimeEvent(string appId, EventID eventID, DateTime time)
        {
            return Register(new ScheduledEvent { AppID = appId, ID = (int)eventID, RecurrenceType = RecurrenceType.OneTimeOnly, ExactTime = time, TimeOfDay = time.TimeOfDay });
        }

        public bool UnregisterEvent(string appId, EventID eventID)
        {
            bool removed;
            lock (_Lock)
            {
                removed = _Events.RemoveAll(item => item.AppID == appId && item.EventID == eventID) > 0;
                if (removed)
                {
                    Save();
                    Arm();
                }
            }
            if (removed)
            {
                Raise(EventDataChanged, new DataChangedEventArgs(ChangeSource.Internal));
            }
            return removed;
        }

        public IReadOnlyList<IScheduledEvent> GetEvents(string appId)
        {
            lock (_Lock)
            {
                return _Events.Where(item => item.AppID == appId).ToList<IScheduledEvent>().AsReadOnly();
            }
        }

        public void Dispose()
        {
            lock (_Lock)
            {
                _Disposed = true;
            }
            _Timer.Dispose();
        }

        private IScheduledEvent Register(ScheduledEvent scheduledEvent)
        {
            scheduledEvent.CreatedTime = DateTime.Now;
            lock (_Lock)
            {
                _Events.RemoveAll(item => item.AppID == scheduledEvent.AppID && item.ID == scheduledEvent.ID);
                _Events.Add(scheduledEvent);
                Save();
                Arm();
            }
            Raise(EventDataChanged, new DataChangedEventArgs(ChangeSource.Internal));
            return scheduledEvent;
        }

        /// <summary>
        /// Fires every event that is due: a one-time event is removed, a recurring one remembers when
        /// it fired. The handlers run after the lock is left.
        /// </summary>
        private void OnTimer(object state)
        {
            var expired = new List<SchedulerEventArgs>();
            lock (_Lock)
            {
                if (_Disposed)
                {
                    return;
                }

                var now = DateTime.Now;
                foreach (var scheduledEvent in _Events.ToList())
                {
                    var due = scheduledEvent.NextDue();
                    if (due <= now)
                    {
                        if (scheduledEvent.RecurrenceType == RecurrenceType.OneTimeOnly)
                        {
                            _Events.Remove(scheduledEvent);
                        }
                        scheduledEvent.LastTriggeredTime = now;
                        expired.Add(new SchedulerEventArgs(scheduledEvent, due));
                    }
                }
                if (expired.Count > 0)
                {
                    Save();
                }
                Arm();
            }

            foreach (var args in expired)
            {
                Raise(EventExpired, args);
            }
        }

        /// <summary>
        /// Sets the timer to the next due event, waiting no longer than the longest wait.
        /// </summary>
        private void Arm()
        {
            if (!_Started || _Disposed)
            {
                return;
            }

            var wait = _MaxWait;
            if (_Events.Count > 0)
            {
                var untilDue = _Events.Min(item => item.NextDue()) - DateTime.Now;
                wait = untilDue < TimeSpan.Zero ? TimeSpan.Zero : untilDue < wait ? untilDue : wait;
            }
            _Timer.Change(wait, Timeout.InfiniteTimeSpan);
        }

        private void Raise<TArgs>(EventHandler<TArgs> handlers, TArgs args)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (EventHandler<TArgs> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception e)
                {
                    _Logger.Error("A scheduler event handler failed", e);
                }
            }
        }

        private static List<ScheduledEvent> Load(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        return (List<ScheduledEvent>)_Serializer.ReadObject(stream);
                    }
                }
                catch (Exception e) when (e is SerializationException || e is XmlException)
                {
                    _Logger.Error("Load: " + filePath + " is unreadable, starting without events", e);
                }
            }
            return new List<ScheduledEvent>();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_FilePath)));
            using (var stream = File.Create(_FilePath))
            {
                _Serializer.WriteObject(stream, _Events);
            }
        }
    }
}
