using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// Collaboration touchpad settings
    /// </summary>
    internal sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// Collaboration touchpad state
        /// </summary>
        public static ConfigItem<bool> State
        {
            get
            {
                return Get(true, new SettingsMetadata("State of Collaboration Touchpad", new string[] { "True", "False" }));
            }
        }

        /// <summary>
        /// Notify the user when a tapped button is held by the hardware privacy state
        /// </summary>
        public static ConfigItem<bool> TouchpadHWMuteNotification
        {
            get
            {
                return Get(true, new SettingsMetadata("Touchpad hardware mute notification", new string[] { "True", "False" }));
            }
        }

        /// <summary>
        /// Set when a client has shown the multiple VoIP calls notification; VoipApps counts and resets it
        /// </summary>
        public static ConfigItem<bool> MultipleZoomCallOSDPopped
        {
            get
            {
                return Get(false, new SettingsMetadata("Multiple VoIP calls notification shown", new string[] { "True", "False" }));
            }
        }
    }
}
