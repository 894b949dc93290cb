/*
 * Declares a battery config value, the periodic scan interval in days, defaulting to 7.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    internal sealed class BatteryConfig : Config<BatteryConfig>
    {
        public static ConfigValue<int> PeriodicScanDayInterval { get => Get(defaultValue: 7); private set => Set(value); }
    }
}
