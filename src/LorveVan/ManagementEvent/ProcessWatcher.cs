using System.Management;
using Torritix.Obviria.Logger;

namespace LorveVan.ManagementEvent
{
    /// <summary>
    /// Relays WMI process start and stop traces to subscribers. One watcher per trace runs while
    /// at least one callback is attached.
    /// </summary>
    public static class ProcessWatcher
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProcessWatcher));

        private static readonly SharedEventWatcher _StartWatcher = new SharedEventWatcher("SELECT * FROM Win32_ProcessStartTrace", _Logger);
        private static readonly SharedEventWatcher _StopWatcher = new SharedEventWatcher("SELECT * FROM Win32_ProcessStopTrace", _Logger);

        public static void AddStartEventCallback(EventArrivedEventHandler callback)
        {
            _StartWatcher.Add(callback);
        }

        public static void RemoveStartEventCallback(EventArrivedEventHandler callback)
        {
            _StartWatcher.Remove(callback);
        }

        public static void AddStopEventCallback(EventArrivedEventHandler callback)
        {
            _StopWatcher.Add(callback);
        }

        public static void RemoveStopEventCallback(EventArrivedEventHandler callback)
        {
            _StopWatcher.Remove(callback);
        }
    }
}
