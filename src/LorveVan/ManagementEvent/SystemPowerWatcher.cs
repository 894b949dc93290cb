using System.ComponentModel;
using System.Management;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;

namespace LorveVan.ManagementEvent
{
    /// <summary>
    /// Tells whether the system runs on AC power and relays WMI power management events
    /// (Win32_PowerManagementEvent) to subscribers.
    /// </summary>
    public static class SystemPowerWatcher
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemPowerWatcher));

        private static readonly SharedEventWatcher _PowerWatcher = new SharedEventWatcher("SELECT * FROM Win32_PowerManagementEvent", _Logger);

        private const byte AC_LINE_ONLINE = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS status);

        /// <summary>
        /// True only when the AC line is reported online; offline and unknown count as battery.
        /// </summary>
        public static bool IsSystemPluggedIn()
        {
            if (!GetSystemPowerStatus(out SYSTEM_POWER_STATUS status))
            {
                throw new Win32Exception();
            }

            return status.ACLineStatus == AC_LINE_ONLINE;
        }

        public static void AddEventArrivedCallback(EventArrivedEventHandler callback)
        {
            _PowerWatcher.Add(callback);
        }

        public static void RemoveEventArrivedCallback(EventArrivedEventHandler callback)
        {
            _PowerWatcher.Remove(callback);
        }
    }
}
