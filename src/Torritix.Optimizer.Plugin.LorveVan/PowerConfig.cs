/*
 * Holds one persisted setting, the interval between power configuration checks, which defaults to
 * 30 and can be written only inside this class.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    internal sealed class PowerConfig : Config<PowerConfig>
    {
        /// <summary>
        /// Interval between power configuration checks
        /// </summary>
        public static ConfigValue<int> PowerConfigInterval
        {
            get { return Get(30); }
            private set { Set(value); }
        }
    }
}
