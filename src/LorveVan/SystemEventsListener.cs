using Microsoft.Win32;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    public delegate void SystemEventHandler(SystemEventType type, object payload);

    /// <summary>
    /// Relays the system's sleep and resume to subscribers. Each Start is paired with a Close;
    /// the OS notification stays registered while any Start is open.
    /// </summary>
    public static class SystemEventsListener
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemEventsListener));
        private static readonly object _Locker = new object();
        private static int _ListenerCount;

        public static event SystemEventHandler SystemEvent;

        public static void StartSleepResumeEventListener()
        {
            lock (_Locker)
            {
                if (_ListenerCount++ == 0)
                {
                    SystemEvents.PowerModeChanged += OnPowerModeChanged;
                    _Logger.Info("Sleep/resume listener started");
                }
            }
        }

        public static void CloseSleepResumeEventListener()
        {
            lock (_Locker)
            {
                if (_ListenerCount > 0 && --_ListenerCount == 0)
                {
                    SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                    _Logger.Info("Sleep/resume listener closed");
                }
            }
        }

        private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Resume)
            {
                SystemEvent?.Invoke(SystemEventType.Sleep, SleepStatus.Resume);
            }
        }
    }
}
