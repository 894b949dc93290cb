using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.Update
{
    /// <summary>
    /// Configuration class for update plugin driver scan flow.
    /// </summary>
    sealed class UpdateConfig : Config<UpdateConfig>
    {
        public static ConfigValue<int> PeriodicScanMinutesInterval
        {
            // The default is 43200 minutes, which is 30 days.
            get { return Get(Default: 43200); }
            private set { Set(value); }
        }
    }
}
