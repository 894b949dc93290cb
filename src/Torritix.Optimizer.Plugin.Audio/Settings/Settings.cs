using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;


namespace Torritix.Optimizer.Plugin.Audio.Settings
{
    /// <summary>
    /// Settings
    /// </summary>
    internal sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// Current application state
        /// </summary>
        public static ConfigItem<bool> State
        {
            get
            {
                // Defaults to true, so when nothing has been stored the global power reads as on.
                return Get(
                    defaultValue: true,
                    new SettingsMetadata(
                        "MaxxAudio Global Power",
                        new string[] { "True", "False"}
                    )
                );
            }
        }

        /// <summary>
        /// Installed Status
        /// </summary>
        public static ConfigItem<bool> DriverInstalledStatus
        {
            get
            {
                // Defaults to true, so the driver is reported as installed until a stored value
                // says otherwise.
                return Get(
                    defaultValue: true, new SettingsMetadata("Driver Installed State", new string[]{"True", "False"}, false, true));
            }
        }
        /// <summary>
        /// The number of minutes a VoIP telemetry session is active
        /// </summary>
        public static ConfigItem<int> VoIPTelemetryMinutes
        {
            get
            {
                // Starts at zero minutes when no telemetry session has been stored.
                return Get(
                    defaultValue: 0, new SettingsMetadata("VoIPTelemetryMinutes", null, false, true));
            }
        }

        /// <summary>
        /// Date the VoIP telemetry session was created on
        /// </summary>
        public static ConfigItem<string> VoIPTelemetryCreationDate
        {
            get
            {
                // Stored as a string; an empty string means no session date has been recorded.
                return Get(
                    defaultValue: "", new SettingsMetadata("VoIPTelemetryCreationDate", null, false, true));
            }
        }


        /// <summary>
        /// The number of minutes the voice monitoring any device was set to enabled
        /// </summary>
        public static ConfigItem<int> VoiceMonitoringMinutes
        {
            get
            {
                // Starts at zero minutes when nothing has been recorded.
                return Get(
                    defaultValue: 0, new SettingsMetadata("VoiceMonitoringMinutes", null, false, true));
            }
        }

        /// <summary>
        /// Date the last voice monitoring telemetry session was recorded on
        /// </summary>
        public static ConfigItem<string> VoiceMonitoringDate
        {
            get
            {
                // Stored as a string; empty until a monitoring session date is written.
                return Get(
                    defaultValue: "", new SettingsMetadata("VoiceMonitoringDate", null, false, true));
            }
        }
    }
}
