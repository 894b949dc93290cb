using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// The privacy hardware's current state, read from the device on each read; read-only.
    /// </summary>
    internal static class ProxySettings
    {
        public static ProxySettingsItem[] ProxySettingsItems { get; } = new[]
        {
            // True while the camera shutter is closed.
            new ProxySettingsItem(new SettingsName("CameraShutter"),
                value => SettingsChangeResult.Fail(),
                () => PrivacyManager.GetDeviceState(PrivacyType.Camera).IsEnabled,
                new SettingsMetadata("Camera shutter closed", isReadOnly: true)),

            // True while the microphone is live (not muted by its privacy key).
            new ProxySettingsItem(new SettingsName("MicrophoneStatus"),
                value => SettingsChangeResult.Fail(),
                () => !PrivacyManager.GetDeviceState(PrivacyType.Microphone).IsEnabled,
                new SettingsMetadata("Microphone on", isReadOnly: true)),
        };
    }
}
