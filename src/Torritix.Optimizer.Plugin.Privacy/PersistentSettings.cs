/*
 * Declares the plugin's settings, each read through Get with a default value and metadata. The
 * integer counters and boolean flags drive how many discoverability and hint toasts Privacy shows
 * and when it shows them. The three public notification switches are watched by Privacy's
 * value-changed handler, which matches them by property name.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.Privacy
{
    internal sealed class PersistentSettings : Config<PersistentSettings>
    {
        static PersistentSettings()
        {
        }

        /// <summary>
        /// Defaults to true. Privacy.OnActivate sets it to false after queuing the first
        /// discoverability schedule, so that schedule is queued only on the first activation.
        /// </summary>
        internal static ConfigItem<bool> IsFirstLaunch { get { return Get(true, new SettingsMetadata(visibility:false) ); } }
        /// <summary>
        /// Counts the "press again" hints shown in place of the plain camera-locked message.
        /// Privacy stops showing the hint once this count reaches MAX_UPD_HINT_COUNT (3).
        /// </summary>
        internal static ConfigItem<int> CameraLockedPressAgainDisplayCount { get { return Get(0, new SettingsMetadata(visibility: false)); } }
        internal static ConfigItem<int> MicCameraDiscoverabilityDisplayCount { get { return Get(0, new SettingsMetadata(visibility: false)); } }
        internal static ConfigItem<bool> HadMicCameraPrivacyFeatureTriggered { get { return Get(false, new SettingsMetadata(visibility:false)); } }
        internal static ConfigItem<int> SafeScreenDiscoverabilityDisplayCount { get { return Get(0, new SettingsMetadata(visibility: false)); } }
        internal static ConfigItem<bool> HadSafeScreenPrivacyFeatureTriggered { get { return Get(false, new SettingsMetadata(visibility: false)); } }
        /// <summary>
        /// Changes to this setting and the two below are parsed with bool.TryParse, which accepts
        /// the "True"/"False" option strings.
        /// </summary>
        public static ConfigItem<bool> CameraPrivacyNotifications { get { return Get(true, new SettingsMetadata("Enable/Disable Camera Privacy Notification", new string[] { "True", "False" }, dynamic: false, enforced: false, visibility: false)); } }
        public static ConfigItem<bool> MicPrivacyNotifications { get { return Get(true, new SettingsMetadata("Enable/Disable Microphone Privacy Notification", new string[] { "True", "False" }, dynamic: false, enforced: false, visibility: false)); } }
        public static ConfigItem<bool> SafeScreenPrivacyNotifications { get { return Get(true, new SettingsMetadata("Enable/Disable Safe Screen Privacy Notification", new string[] { "True", "False" }, dynamic: false, enforced: false, visibility: false)); } }
    }
}
