/*
 * Holds the audio telemetry configuration as static values, each read through Get with a built-in
 * default and its property name as the key. Setters are private, so code outside the class can
 * only read these values.
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.Audio
{
    internal sealed class AudioConfig : Config<AudioConfig>
    {
        /// <summary>
        /// AudioTelemetryNoiseReductionState
        /// </summary>
        public static ConfigValue<bool> AudioTelemetryNoiseReductionState
        {
            // Defaults to true when no stored value exists.
            get { return Get<bool>(true, nameof(AudioTelemetryNoiseReductionState)); }
            private set { Set<bool>(value, nameof(AudioTelemetryNoiseReductionState)); }
        }

        /// <summary>
        /// AudioTelemetryTimerInDays
        /// </summary>
        public static ConfigValue<int> AudioTelemetryTimerInDays
        {
            // Defaults to 1 when no stored value exists.
            get { return Get<int>(1, nameof(AudioTelemetryTimerInDays)); }
            private set { Set<int>(value, nameof(AudioTelemetryTimerInDays)); }
        }

        /// <summary>
        /// AudioTelemetryVoiceMonitoringState
        /// </summary>
        public static ConfigValue<bool> AudioTelemetryVoiceMonitoringState
        {
            get { return Get<bool>(true, nameof(AudioTelemetryVoiceMonitoringState)); }
            private set { Set<bool>(value, nameof(AudioTelemetryVoiceMonitoringState)); }
        }
    }
}
