/*
 * Answers whether a setting name is on a fixed allow-list of three entries; the match is exact and
 * case-sensitive, since the HashSet uses the default string comparer.
 */
using System.Collections.Generic;

namespace LorveVan
{
    public static class SettingsItemTelemetryConfig
    {
        static readonly HashSet<string> _AllowedSettings = new HashSet<string>
        {
            "IHapticTouchpad.State",
            "IHapticTouchpad.IntensityLevel",
            "IProximitySensor.ExternalSensorConnected"
        };

        public static bool IsAllowedSetting(string settingName)
        {
            return _AllowedSettings.Contains(settingName);
        }
    }
}
