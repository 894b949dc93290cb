using System.Management;
using Torritix.Obviria.Logger;

namespace LorveVan.ManagementEvent
{
    /// <summary>
    /// One WMI event watcher shared by all callbacks: started with the first callback, stopped
    /// when the last one is removed. A query the host cannot run throws to the caller that adds.
    /// </summary>
    internal sealed class SharedEventWatcher
    {
        private readonly string _Query;
        private readonly string _Scope;
        private readonly ILog _Logger;
        private readonly object _Locker = new object();
        private ManagementEventWatcher _Watcher;
        private EventArrivedEventHandler _Callbacks;

        internal SharedEventWatcher(string query, ILog logger, string scope = null)
        {
            _Query = query;
            _Logger = logger;
            _Scope = scope;
        }

        internal void Add(EventArrivedEventHandler callback)
        {
            lock (_Locker)
            {
                if (_Watcher == null)
                {
                    var watcher = _Scope == null
                        ? new ManagementEventWatcher(new WqlEventQuery(_Query))
                        : new ManagementEventWatcher(new ManagementScope(_Scope), new WqlEventQuery(_Query));
                    watcher.EventArrived += OnEventArrived;
                    watcher.Start();
                    _Watcher = watcher;
                    _Logger.Info($"Watcher started: {_Query}");
                }

                _Callbacks += callback;
            }
        }

        internal void Remove(EventArrivedEventHandler callback)
        {
            lock (_Locker)
            {
                _Callbacks -= callback;
                if (_Callbacks == null && _Watcher != null)
                {
                    _Watcher.EventArrived -= OnEventArrived;
                    _Watcher.Stop();
                    _Watcher.Dispose();
                    _Watcher = null;
                    _Logger.Info($"Watcher stopped: {_Query}");
                }
            }
        }

        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            _Callbacks?.Invoke(sender, e);
        }
    }
}
