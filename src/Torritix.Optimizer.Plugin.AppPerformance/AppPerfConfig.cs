/*
 * Exposes six static integer settings on a Config<AppPerfConfig> base. Each one is read through
 * the inherited Get with a fixed literal and written through the inherited Set. Callers outside
 * the class can only read them, because every setter is private.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.AppPerformance
{
    /// <summary>
    /// AppPerf Config/settings
    /// </summary>
    internal sealed class AppPerfConfig : Config<AppPerfConfig>
    {
        public static ConfigValue<int> StartMLIntervalInDays
        {
            get
            {
                // The getter supplies only the literal 14; any lookup or storage behind the
                // returned ConfigValue belongs to the inherited Get.
                return Get(14);
            }
            // Private, so Set here can be reached only from inside AppPerfConfig; outside code
            // cannot assign this threshold or any other in the class.
            private set
            {
                Set(value);
            }
        }
        public static ConfigValue<int> CPUUtilizationThreshold
        {
            get
            {
                return Get(3);
            }
            private set
            {
                Set(value);
            }
        }
        public static ConfigValue<int> CPUTemperatureThreshold
        {
            get
            {
                return Get(85);
            }
            private set
            {
                Set(value);
            }
        }
        public static ConfigValue<int> TemperatureExcursionCounterThreshold
        {
            get
            {
                return Get(10);
            }
            private set
            {
                Set(value);
            }
        }
        public static ConfigValue<int> OemVarThreeCheckTimerInterval
        {
            get
            {
                return Get(10);
            }
            private set
            {
                Set(value);
            }
        }
        public static ConfigValue<int> BatteryRSOCThreshold
        {
            get
            {
                return Get(20);
            }
            private set
            {
                Set(value);
            }
        }
    }
}
