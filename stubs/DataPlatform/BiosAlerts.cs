// Stands in for the data platform's (DTP) BIOS alert collection, a part of a separate program of
// the maker: the BIOS (its stand-in, stubs/BiosIntf) reports a change of a privacy device, of
// the ambient light while its keyboard-light events are on, and a status change (its
// StatusChange attribute set to a code, such as ENTERING_DOCK for a dock change), as an alert.
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message.StatusChange;

namespace DataPlatform
{
    internal static class BiosAlerts
    {
        /// <summary>
        /// The privacy attributes with the alerts for their value Enabled (privacy on) and any other.
        /// </summary>
        private static readonly Dictionary<string, (PrivacyStatusAlertType On, PrivacyStatusAlertType Off)> _Privacy = new Dictionary<string, (PrivacyStatusAlertType, PrivacyStatusAlertType)>(StringComparer.OrdinalIgnoreCase)
        {
            ["CameraPrivacy"] = (PrivacyStatusAlertType.Privacy_CameraLocked, PrivacyStatusAlertType.Privacy_CameraUnlocked),
            ["MicrophonePrivacy"] = (PrivacyStatusAlertType.Privacy_MicLocked, PrivacyStatusAlertType.Privacy_MicUnlocked),
            ["SafeScreenPrivacy"] = (PrivacyStatusAlertType.Privacy_SafeScreenOn, PrivacyStatusAlertType.Privacy_SafeScreenOff),
        };

        /// <summary>
        /// The alert's event type for the attribute's new value; null when the change gives none.
        /// </summary>
        public static string EventType(string attribute, string value)
        {
            if (value != null && _Privacy.TryGetValue(attribute, out var alerts))
            {
                return (string.Equals(value, "Enabled", StringComparison.OrdinalIgnoreCase) ? alerts.On : alerts.Off).ToString();
            }

            if (value != null && string.Equals(attribute, "AmbientLight", StringComparison.OrdinalIgnoreCase) && BiosIntfWrapper.DklEventsEnabled)
            {
                return "AlsStatusChange_" + value;
            }

            if (string.Equals(attribute, "StatusChange", StringComparison.OrdinalIgnoreCase) && Enum.TryParse(value, out StatusChangeEventCode code))
            {
                return "StatusChange." + code;
            }

            return null;
        }
    }
}
