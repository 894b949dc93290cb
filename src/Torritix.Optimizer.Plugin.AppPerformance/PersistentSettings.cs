using Torritix.Obviria.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Plugin.AppPerformance
{
    /// <summary>
    /// Persistent Settings
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// NVIDIA VSynch mode
        /// </summary>
        public static ConfigValue<string> LastNvidiaVSync
        {
            // An empty string is the default when no earlier sync value was stored, so readers
            // should treat it as "nothing saved".
            get { return Get(""); }
            // Unlike the tuning limits, these setters are public so the plugin can record the
            // value it replaces.
            set { Set(value); }
        }

        /// <summary>
        /// ATI VSynch mode
        /// </summary>
        public static ConfigValue<string> LastAtiVSync
        {
            get { return Get(""); }
            set { Set(value); }
        }

        /// <summary>
        /// EPP percentage setting
        /// </summary>
        public static ConfigValue<string> LastPowerEPP
        {
            get { return Get(""); }
            set { Set(value); }
        }

        /// <summary>
        /// Legacy ML clean-up indicator
        /// </summary>
        public static ConfigValue<bool> CleanUpLegacyML
        {
            // Defaults to false until something sets it.
            get { return Get(false); }
            set { Set(value); }
        }
    }
}
