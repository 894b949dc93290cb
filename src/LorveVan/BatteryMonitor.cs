using System;
using System.Management;
using LorveVan.ManagementEvent;
using Torritix.Obviria.Logger;

namespace LorveVan
{
    /// <summary>
    /// Charge figures of all batteries together, in milliwatt-hours; null when not reported.
    /// </summary>
    public sealed class BatteryReport
    {
        public BatteryReport(int? remainingCapacityInMilliwattHours, int? fullChargeCapacityInMilliwattHours)
        {
            RemainingCapacityInMilliwattHours = remainingCapacityInMilliwattHours;
            FullChargeCapacityInMilliwattHours = fullChargeCapacityInMilliwattHours;
        }

        public int? RemainingCapacityInMilliwattHours { get; }

        public int? FullChargeCapacityInMilliwattHours { get; }
    }

    /// <summary>
    /// Keeps the aggregate battery report current from the WMI battery classes (root\WMI) and
    /// raises ReportUpdated on each change between Init and Uninit.
    /// </summary>
    public static class BatteryMonitor
    {
        private const string WMI_SCOPE = @"root\WMI";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BatteryMonitor));

        private static readonly SharedEventWatcher _StatusWatcher = new SharedEventWatcher(
            "SELECT * FROM __InstanceModificationEvent WITHIN 30 WHERE TargetInstance ISA 'BatteryStatus'", _Logger, WMI_SCOPE);

        private static readonly object _Locker = new object();
        private static bool _Initialized;

        public static event EventHandler ReportUpdated;

        /// <summary>
        /// The report read at Init or at the last change.
        /// </summary>
        public static BatteryReport Report { get; private set; } = new BatteryReport(null, null);

        public static void Init()
        {
            lock (_Locker)
            {
                if (_Initialized)
                {
                    return;
                }

                Report = ReadReport();
                _StatusWatcher.Add(OnBatteryStatusChanged);
                _Initialized = true;
            }
        }

        public static void Uninit()
        {
            lock (_Locker)
            {
                if (!_Initialized)
                {
                    return;
                }

                _StatusWatcher.Remove(OnBatteryStatusChanged);
                _Initialized = false;
            }
        }

        private static void OnBatteryStatusChanged(object sender, EventArrivedEventArgs e)
        {
            try
            {
                Report = ReadReport();
                ReportUpdated?.Invoke(null, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to read battery report", ex);
            }
        }

        private static BatteryReport ReadReport()
        {
            int? remaining = SumProperty("SELECT RemainingCapacity FROM BatteryStatus", "RemainingCapacity");
            int? full = SumProperty("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity", "FullChargedCapacity");
            return new BatteryReport(remaining, full);
        }

        private static int? SumProperty(string query, string property)
        {
            int? sum = null;
            using (var searcher = new ManagementObjectSearcher(WMI_SCOPE, query))
            {
                foreach (ManagementBaseObject battery in searcher.Get())
                {
                    sum = (sum ?? 0) + Convert.ToInt32(battery[property]);
                }
            }

            return sum;
        }
    }
}
