/*
 * Persisted settings for the Monitor plugin, stored in the file bound in
 * Monitor.ConfigurePersistentSettings. Each static property reads its value under a fixed key with
 * a default and writes back under the same key. The defaults are false for the flags and Undefined
 * for the consent. Monitor reads these flags to send the ping, policy event and heartbeat
 * registration only once.
 */
using LorveVan.ConfigPolicy;
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.Monitor
{
    internal sealed class PersistentSetting : Config<PersistentSetting>
    {
        /// <summary>
        /// This sets the static constructor to run lazily (when the first time it is accessed in .Net)
        /// </summary>
        static PersistentSetting() { }

        public static ConfigValue<bool> IsOneTimePingSent
        {
            get { return Get(false, "IsOneTimePingSent"); }
            set { Set(value, "IsOneTimePingSent"); }
        }

        public static ConfigValue<bool> IsHeartbeatScheduled
        {
            get { return Get(false, "IsHeartbeatScheduled"); }
            set { Set(value, "IsHeartbeatScheduled"); }
        }

        public static ConfigValue<ConfigPolicyValue> TelemetryConsent
        {
            get { return Get(ConfigPolicyValue.Undefined, "TelemetryConsent"); }
            set { Set(value, "TelemetryConsent"); }
        }

        public static ConfigValue<bool> IsSentConfigPolicy
        {
            get { return Get(false, "IsSentConfigPolicy"); }
            set { Set(value, "IsSentConfigPolicy"); }
        }

        public static ConfigValue<string> InstallerUpdateDateTime
        {
            // Compared by Monitor with the registry update timestamp; any difference triggers the
            // modular-deployment event.
            get { return Get("", "InstallerUpdateDateTime"); }
            set { Set(value, "InstallerUpdateDateTime"); }
        }

    }
}
