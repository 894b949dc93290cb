// Stands in for the data platform (DTP), a separate program of the maker that this tree does not
// hold. Runs in the process of its client: it collects this machine's figures (MachineFigures) once
// or periodically for the apps that ask, keeps the periodic samples, works out analytics over a time
// range from them (AnalyticsCalculator) and hands new samples, and the BIOS's alerts as they come
// (BiosAlerts), to subscribers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

namespace DataPlatform
{
    public sealed class Platform : IDisposable
    {
        /// <summary>
        /// The sampling period of a request made with interval 0.
        /// </summary>
        public static readonly TimeSpan DefaultInterval = TimeSpan.FromMinutes(1);

        private static readonly TimeSpan Retention = TimeSpan.FromDays(31);

        /// <summary>
        /// The platform is ready once its first readings are this old, so rates span a while.
        /// </summary>
        private static readonly TimeSpan WarmUp = TimeSpan.FromSeconds(1);

        private readonly MachineFigures _Figures = new MachineFigures();
        private readonly object _Lock = new object();
        private readonly List<Request> _Requests = new List<Request>();
        private readonly Dictionary<Type, List<StampedDatatypeItem>> _History = new Dictionary<Type, List<StampedDatatypeItem>>();
        private readonly Dictionary<Type, DateTimeOffset> _NextDue = new Dictionary<Type, DateTimeOffset>();
        private readonly Dictionary<(Guid AppId, Type Type), Action<List<StampedDatatypeItem>>> _Subscriptions = new Dictionary<(Guid, Type), Action<List<StampedDatatypeItem>>>();
        private Timer _Timer;
        private DateTimeOffset _ReadyAt = DateTimeOffset.MaxValue;
        private int _Ticking;

        public bool IsInstalled => MachineFigures.IsAvailable;

        public bool IsReady => DateTimeOffset.Now >= _ReadyAt;

        /// <summary>
        /// Takes the first readings and then looks every second for samples that are due.
        /// </summary>
        public void Start()
        {
            lock (_Lock)
            {
                if (!IsInstalled || _Timer != null)
                {
                    return;
                }

                _Timer = new Timer(_ => Tick(), null, TimeSpan.Zero, TimeSpan.FromSeconds(1));
                BiosIntfAgent.AttributeChanged += OnBiosAttributeChanged;
            }
        }

        public void Dispose()
        {
            lock (_Lock)
            {
                BiosIntfAgent.AttributeChanged -= OnBiosAttributeChanged;
                _Timer?.Dispose();
                _Timer = null;
                _ReadyAt = DateTimeOffset.MaxValue;
            }
        }

        /// <summary>
        /// The items of the datatype as they are now; null for a datatype the platform does not know.
        /// </summary>
        public List<StampedDatatypeItem> Collect(Type datatype)
        {
            return _Figures.Readers.TryGetValue(datatype, out var reader) ? Read(reader, DateTimeOffset.Now) : null;
        }

        /// <summary>
        /// Samples the datatypes for the app every interval (0: <see cref="DefaultInterval"/>) for the
        /// duration, the first sample at once. For analytics the datatypes are analyses, and the
        /// figures they are worked out from are sampled. False when a datatype is unknown.
        /// </summary>
        public bool RequestPeriodic(Guid appId, IEnumerable<Type> datatypes, TimeSpan duration, uint intervalInSecs, bool forAnalytics)
        {
            var requests = datatypes.Select(datatype => new Request
            {
                AppId = appId,
                Datatype = datatype,
                ForAnalytics = forAnalytics,
                Sources = forAnalytics
                    ? (AnalyticsCalculator.Sources.TryGetValue(datatype, out var sources) ? sources : null)
                    : (_Figures.Readers.ContainsKey(datatype) ? new[] { datatype } : null),
                Interval = intervalInSecs == 0 ? DefaultInterval : TimeSpan.FromSeconds(intervalInSecs),
                End = duration >= DateTimeOffset.MaxValue - DateTimeOffset.Now ? DateTimeOffset.MaxValue : DateTimeOffset.Now + duration,
            }).ToList();
            if (!IsInstalled || requests.Any(request => request.Sources == null))
            {
                return false;
            }

            lock (_Lock)
            {
                _Requests.RemoveAll(old => requests.Any(request => request.Matches(old.AppId, old.Datatype, old.ForAnalytics)));
                _Requests.AddRange(requests);
                foreach (var source in requests.SelectMany(request => request.Sources))
                {
                    _NextDue.Remove(source);
                }
            }

            return true;
        }

        public void CancelPeriodic(Guid appId, IEnumerable<Type> datatypes, bool forAnalytics)
        {
            lock (_Lock)
            {
                var cancelled = datatypes.ToList();
                _Requests.RemoveAll(request => cancelled.Any(datatype => request.Matches(appId, datatype, forAnalytics)));
            }
        }

        /// <summary>
        /// The periodic samples of the datatype taken from fromTime to toTime.
        /// </summary>
        public List<StampedDatatypeItem> Retrieve(Type datatype, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            lock (_Lock)
            {
                return _History.TryGetValue(datatype, out var items)
                    ? items.Where(item => item.Timestamp >= fromTime && item.Timestamp <= toTime).ToList()
                    : new List<StampedDatatypeItem>();
            }
        }

        /// <summary>
        /// The analysis of the datatype over the samples taken from fromTime to toTime; null for a
        /// datatype that is no analysis.
        /// </summary>
        public List<StampedDatatypeItem> RetrieveAnalytics(Type datatype, DateTimeOffset fromTime, DateTimeOffset toTime)
        {
            return AnalyticsCalculator.Sources.ContainsKey(datatype)
                ? AnalyticsCalculator.Calculate(datatype, source => Retrieve(source, fromTime, toTime), fromTime, toTime)
                : null;
        }

        /// <summary>
        /// Hands every new sample of the datatypes to the callback.
        /// </summary>
        public bool Subscribe(Guid appId, IEnumerable<Type> datatypes, Action<List<StampedDatatypeItem>> callback)
        {
            var subscribed = datatypes.ToList();
            if (subscribed.Any(datatype => !_Figures.Readers.ContainsKey(datatype) && datatype != typeof(BiosAlertMessage)))
            {
                return false;
            }

            lock (_Lock)
            {
                subscribed.ForEach(datatype => _Subscriptions[(appId, datatype)] = callback);
            }

            return true;
        }

        public bool Unsubscribe(Guid appId, IEnumerable<Type> datatypes)
        {
            lock (_Lock)
            {
                return datatypes.Select(datatype => _Subscriptions.Remove((appId, datatype))).ToList().Any(removed => removed);
            }
        }

        private void OnBiosAttributeChanged(string attribute, string value)
        {
            var eventType = BiosAlerts.EventType(attribute, value);
            if (eventType == null)
            {
                return;
            }

            var items = new List<StampedDatatypeItem> { new StampedDatatypeItem { ItemId = attribute, Timestamp = DateTimeOffset.Now, Value = new BiosAlertMessage { EventType = eventType } } };
            List<Action<List<StampedDatatypeItem>>> subscribers;
            lock (_Lock)
            {
                subscribers = _Subscriptions.Where(subscription => subscription.Key.Type == typeof(BiosAlertMessage)).Select(subscription => subscription.Value).ToList();
            }

            subscribers.ForEach(subscriber => subscriber(items));
        }

        private List<StampedDatatypeItem> Read(Func<DateTimeOffset, IEnumerable<(string ItemId, object Value)>> reader, DateTimeOffset now)
        {
            return reader(now).Select(item => new StampedDatatypeItem { ItemId = item.ItemId, Timestamp = now, Value = item.Value }).ToList();
        }

        /// <summary>
        /// Null when a figure cannot be read now: that gives no sample this time.
        /// </summary>
        private List<StampedDatatypeItem> TryRead(Type source, DateTimeOffset now)
        {
            try
            {
                return Read(_Figures.Readers[source], now);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return null;
            }
        }

        private void Tick()
        {
            // A slow reading lets the next tick pass rather than run beside it.
            if (Interlocked.Exchange(ref _Ticking, 1) == 1)
            {
                return;
            }

            try
            {
                var now = DateTimeOffset.Now;
                if (_ReadyAt == DateTimeOffset.MaxValue)
                {
                    _Figures.Readers.Keys.ToList().ForEach(source => TryRead(source, now));
                    _ReadyAt = now + WarmUp;
                    return;
                }

                if (!IsReady)
                {
                    return;
                }

                foreach (var source in DueSources(now))
                {
                    var items = TryRead(source, now);
                    if (items == null)
                    {
                        continue;
                    }

                    List<Action<List<StampedDatatypeItem>>> subscribers;
                    lock (_Lock)
                    {
                        if (!_History.TryGetValue(source, out var history))
                        {
                            _History[source] = history = new List<StampedDatatypeItem>();
                        }

                        history.RemoveAll(item => item.Timestamp < now - Retention);
                        history.AddRange(items);
                        subscribers = _Subscriptions.Where(subscription => subscription.Key.Type == source).Select(subscription => subscription.Value).ToList();
                    }

                    if (items.Count > 0)
                    {
                        subscribers.ForEach(subscriber => subscriber(items));
                    }
                }
            }
            finally
            {
                Interlocked.Exchange(ref _Ticking, 0);
            }
        }

        /// <summary>
        /// The datatypes to sample now: each one requested is sampled at the shortest interval asked.
        /// </summary>
        private List<Type> DueSources(DateTimeOffset now)
        {
            lock (_Lock)
            {
                _Requests.RemoveAll(request => request.End < now);
                var intervals = _Requests.SelectMany(request => request.Sources.Select(source => (Source: source, request.Interval)))
                    .GroupBy(pair => pair.Source, pair => pair.Interval)
                    .ToDictionary(group => group.Key, group => group.Min());
                foreach (var stale in _NextDue.Keys.Where(source => !intervals.ContainsKey(source)).ToList())
                {
                    _NextDue.Remove(stale);
                }

                var due = intervals.Keys.Where(source => !_NextDue.TryGetValue(source, out var next) || now >= next).ToList();
                due.ForEach(source => _NextDue[source] = now + intervals[source]);
                return due;
            }
        }

        private sealed class Request
        {
            public Guid AppId { get; set; }

            public Type Datatype { get; set; }

            public bool ForAnalytics { get; set; }

            public Type[] Sources { get; set; }

            public TimeSpan Interval { get; set; }

            public DateTimeOffset End { get; set; }

            public bool Matches(Guid appId, Type datatype, bool forAnalytics)
            {
                return AppId == appId && Datatype == datatype && ForAnalytics == forAnalytics;
            }
        }
    }
}
