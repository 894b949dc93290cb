using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    /// <summary>
    /// Persisted plugin state, kept in VoipApps.cfg
    /// </summary>
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        /// <summary>
        /// How many times the multiple VoIP calls notification was shown
        /// </summary>
        public static ConfigValue<int> MultipleVoipCallOSDPoppedCount
        {
            get { return Get(0); }
            set { Set(value); }
        }
    }
}
