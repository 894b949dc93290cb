/*
 * Exposes five read-only boolean settings on a Config<Settings> base. Each is built by the
 * inherited Get from a literal and a SettingsMetadata that carries a display label and the choices
 * True and False. State is the only one given true, and the other four are given false. None of
 * them has a setter, so no code can assign them through these properties.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.AppPerformance
{
    /// <summary>
    /// AppPerformance settings
    /// </summary>
    internal sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// AppPerformance state
        /// </summary>
        public static ConfigItem<bool> State
        {
            get
            {
                return Get(true, new SettingsMetadata("State of AppPerformance", new string[] { "True", "False" }));
            }
        }
        /// <summary>
        /// Prioritize Foreground App
        /// </summary>
        public static ConfigItem<bool> PrioritizeForeground
        {
            get
            {
                return Get(false, new SettingsMetadata("Prioritize foreground applications", new string[] { "True", "False" }));
            }
        }

        /// <summary>
        /// Performance Discharge
        /// </summary>
        public static ConfigItem<bool> PerformanceDischarge
        {
            get
            {
                // Unlike State and PrioritizeForeground, this metadata passes two extra arguments,
                // false and true. AdaptiveOpt passes the same pair, while PDNotification passes
                // only the false.
                return Get(false, new SettingsMetadata("Performance Discharge", new string[] { "True", "False" }, false, true));
            }
        }

        /// <summary>
        /// Performance Discharge Notification
        /// </summary>
        public static ConfigItem<bool> PDNotification
        {
            get
            {
                return Get(false, new SettingsMetadata("Performance Discharge Notification", new string[] { "True", "False" }, false));
            }
        }

        /// <summary>
        /// Adaptive Opt
        /// </summary>
        public static ConfigItem<bool> AdaptiveOpt
        {
            get
            {
                return Get(false, new SettingsMetadata("Adaptive Workload Optimization", new string[] { "True", "False" }, false, true));
            }
        }
    }
}
