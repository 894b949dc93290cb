using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.Analytics
{
    /// <summary>
    /// Values kept in Analytics.cfg across service runs.
    /// </summary>
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// True until the plugin has been activated once.
        /// </summary>
        public static ConfigValue<bool> IsFirstLaunch
        {
            get { return Get(true); }
            set { Set(value); }
        }
    }
}
