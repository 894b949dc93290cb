/*
 * Holds the telemetry on/off switch, which defaults to off and carries metadata describing it as
 * an editable True/False value. LockState changes only the switch's lock flag.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Event System configuration.
    /// </summary>
    internal sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// On/off flag of the event system.
        /// </summary>
        public static ConfigItem<bool> State { get; } = Of(false, TelemetryStateMetadata());

        /// <summary>
        /// Builds the metadata attached to State at creation: a description, the two allowed string
        /// values matching a bool, and all three flags false.
        /// </summary>
        private static ConfigMetadata TelemetryStateMetadata()
        {
            return new SettingsMetadata("State of Telemetry", new[] { "True", "False"}, isReadOnly:false, isInternal:false, isLocked:false);
        }

        internal static void LockState(bool isLocked)
        {
            // The cast relies on State's metadata having been created by TelemetryStateMetadata or
            // an earlier LockState call.
            var metadata = (SettingsMetadata) State.Metadata;
            // The metadata is rebuilt through its constructor. It copies every field except the
            // lock flag, which takes the caller's value.
            var updatedMetadata = new SettingsMetadata(metadata.Description, metadata.SupportedValues, metadata.IsReadOnly, metadata.IsInternal, isLocked);
            State.Metadata = updatedMetadata;
        }
    }
}
