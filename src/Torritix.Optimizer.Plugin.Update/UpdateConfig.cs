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

        /// <summary>
        /// The update server's folder of the signed manifest DLL and the package; the test mode's
        /// when the SelfUpdateTestMode variable is set.
        /// </summary>
        public static ConfigValue<string> UpdateUrl
        {
            get { return Get(Default: "https://updates.example/non_du/Optimizer/Production/Update"); }
            private set { Set(value); }
        }

        public static ConfigValue<string> TestModeUpdateUrl
        {
            get { return Get(Default: "https://updates.example/non_du/Optimizer/Dev/Update"); }
            private set { Set(value); }
        }
    }
}
