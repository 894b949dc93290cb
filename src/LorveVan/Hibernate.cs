using System;
using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    public enum HibernateStatus
    {
        Exit
    }

    /// <summary>
    /// Raises Exit when the system resumes from hibernation (S4). The sleep state is the target
    /// state of the last "entering sleep" event of the kernel power provider.
    /// </summary>
    public static class Hibernate
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Hibernate));
        private static readonly object _Locker = new object();
        private static event EventHandler<HibernateStatus> _EventOccurred;

        private const string ENTERING_SLEEP_QUERY = "*[System[Provider[@Name='Microsoft-Windows-Kernel-Power'] and EventID=42]]";
        private const int POWER_SYSTEM_HIBERNATE = 5;

        public static event EventHandler<HibernateStatus> EventOccurred
        {
            add
            {
                lock (_Locker)
                {
                    if (_EventOccurred == null)
                    {
                        SystemEvents.PowerModeChanged += OnPowerModeChanged;
                    }

                    _EventOccurred += value;
                }
            }
            remove
            {
                lock (_Locker)
                {
                    _EventOccurred -= value;
                    if (_EventOccurred == null)
                    {
                        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                    }
                }
            }
        }

        private static void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                if (e.Mode == PowerModes.Resume && LastSleepState() == POWER_SYSTEM_HIBERNATE)
                {
                    _EventOccurred?.Invoke(null, HibernateStatus.Exit);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to read the last sleep state", ex);
            }
        }

        private static int LastSleepState()
        {
            var query = new EventLogQuery("System", PathType.LogName, ENTERING_SLEEP_QUERY) { ReverseDirection = true };
            using (var reader = new EventLogReader(query))
            using (EventRecord record = reader.ReadEvent())
            {
                return record == null ? 0 : Convert.ToInt32(record.Properties[0].Value);
            }
        }
    }
}
