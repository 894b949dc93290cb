using System;
using Torritix.Enterprise.Client.Framework.BiosIntf;

namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// The privacy hardware as the BIOS reports it: a system with a privacy device has its BIOS
    /// attribute, whose value is "Enabled" while that privacy is on (camera shutter closed,
    /// microphone muted, safe screen on). Read anew on each call.
    /// </summary>
    internal static class PrivacyManager
    {
        /// <summary>
        /// The BIOS attribute that lets the system switch safe screen itself.
        /// </summary>
        private const string SafeScreenControlAttribute = "SafeScreenControl";

        public static bool IsCameraPrivacySupported => GetDeviceState(PrivacyType.Camera).IsSupported;

        public static bool IsMicrophonePrivacySupported => GetDeviceState(PrivacyType.Microphone).IsSupported;

        public static bool IsSafeScreenSupported => GetDeviceState(PrivacyType.SafeScreen).IsSupported;

        /// <summary>
        /// Safe screen can be set only on a system that has it and whose BIOS lets it be controlled.
        /// </summary>
        public static bool CanSetSafeScreen => IsSafeScreenSupported && IsEnabled(SafeScreenControlAttribute, out _);

        /// <summary>
        /// The device's state from its BIOS attribute ("CameraPrivacy", "MicrophonePrivacy",
        /// "SafeScreenPrivacy").
        /// </summary>
        public static PrivacyDeviceState GetDeviceState(PrivacyType type)
        {
            bool isEnabled = IsEnabled(type + "Privacy", out bool isSupported);
            return new PrivacyDeviceState { Type = type, IsSupported = isSupported, IsEnabled = isEnabled };
        }

        private static bool IsEnabled(string attribute, out bool exists)
        {
            exists = BiosIntfAgent.GetAttribute(attribute, out string value) == BiosIntfStatus.Success;
            return exists && string.Equals(value, "Enabled", StringComparison.OrdinalIgnoreCase);
        }
    }
}
