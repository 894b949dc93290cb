/*
 * Builds the list of setting proxies that expose audio external-service settings by name, each
 * pairing a setter and a getter with display metadata. The getters and setters are lambdas that
 * call the supplied factory every time they run, so they reach whatever service it returns at that
 * moment. The support flags, version checks and solo-mode state, by contrast, are read once during
 * Create, and they fix which entries exist. The result holds five fixed entries, or up to fifteen
 * when every condition passes.
 */
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Optimizer.Plugin.Audio.Manager;
using SettingsName = Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsName;


namespace Torritix.Optimizer.Plugin.Audio.Settings
{
    /// <summary>
    /// Setting Proxy declaration
    /// </summary>
    internal class ProxySettings
    {
        /// <summary>
        /// Proxy delegate to get external service setting value
        /// </summary>
        /// <param name="getExternalService">get external service instance</param>
        /// <returns>returns proxy setting array</returns>
        public static ProxySettingsItem[] Create(Func<Manager.ExternalService> getExternalService)
        {
            // Entries are appended in a fixed order and copied to an array at the end, so
            // consumers see them in this order.
            List<ProxySettingsItem> proxies = new List<ProxySettingsItem>();

            // The first five entries, through IsCaptureEffectSupported, are added without any
            // condition. Each setter returns whatever SetSettingValue returns.
            proxies.Add(new ProxySettingsItem(new SettingsName("Audio3D"),
                (value) => { return getExternalService().SetSettingValue("Audio3D", value); },
                () => { return getExternalService().GetSettingValue<bool>("Audio3D"); },
                new SettingsMetadata(
                    "Waves 3D Audio",
                    new string[] { "True", "False" } ) ) );

            proxies.Add(new ProxySettingsItem(new SettingsName("IsNXOSEnabled"), (value) => { return getExternalService().SetSettingValue(
                                "IsNXOSEnabled", value); }, () => { return getExternalService().GetSettingValue<bool>("IsNXOSEnabled"); }, new SettingsMetadata(
                                        "Is NX over Speaker Enabled",
                                       new string[] { "True", "False" }, true)));

            proxies.Add(new ProxySettingsItem(new SettingsName("JackNotification"), (value) => { return getExternalService().SetSettingValue(
                                "JackNotification", value); }, () => { return getExternalService().GetSettingValue<bool>("JackNotification"); }, new SettingsMetadata(
                                        "Pop jack windows when new device is connected",
                                       new string[] { "True", "False" } )));
            // Unlike the entries above, this metadata gets null in place of an allowed-value list
            // and passes two flags.
            proxies.Add(new ProxySettingsItem(new SettingsName("IsRenderEffectSupported"), (value) => { return getExternalService().SetSettingValue(
                                "IsRenderEffectSupported", value); }, () => { return getExternalService().GetSettingValue<bool>("IsRenderEffectSupported"); }, new SettingsMetadata(
                    "Is render effect support on the device", null, true, true )));

            proxies.Add(new ProxySettingsItem(new SettingsName("IsCaptureEffectSupported"), (value) => { return getExternalService().SetSettingValue(
                                "IsCaptureEffectSupported", value); }, () => { return getExternalService().GetSettingValue<bool>("IsCaptureEffectSupported"); }, new SettingsMetadata(
                    "Is capture effect support on the device", null, true, true )));

            // This is the first direct call to the factory in this method, so the factory must
            // already return a service here; a null result would throw. The flag is read only
            // once, so AutoMute's presence does not follow later changes to IsAutoMuteSupported.
            if (getExternalService().GetSettingValue<bool>("IsAutoMuteSupported"))
            {
                proxies.Add(new ProxySettingsItem(new SettingsName("AutoMute"), (value) => { return getExternalService().SetSettingValue(
                                "AutoMute", value); }, () => { return getExternalService().GetSettingValue<bool>("AutoMute"); }, new SettingsMetadata(
                                        "Auto Mute",
                                       new string[] { "True", "False" } )));
            }

            // One support flag gates two entries: background-noise removal and the recording
            // notification preference.
            if (getExternalService().GetSettingValue<bool>("IsRemoveMyBackgroundNoiseSupported"))
            {
                proxies.Add(new ProxySettingsItem(new SettingsName("RemoveMyBackgroundNoise"), (value) => { return getExternalService().SetSettingValue(
                            "RemoveMyBackgroundNoise", value); }, () => { return getExternalService().GetSettingValue<bool>("RemoveMyBackgroundNoise"); }, new SettingsMetadata(
                                        "Remove My Background Noise",
                                       new string[] { "True", "False" } )));

                proxies.Add(new ProxySettingsItem(new SettingsName("RecordingNotificationPreference"), (value) => { return getExternalService().SetSettingValue(
                              "RecordingNotificationPreference", value); }, () => { return getExternalService().GetSettingValue<bool>("RecordingNotificationPreference"); }, new SettingsMetadata(
                                        "Recording Notification Preference",
                                       new string[] { "True", "False" } )));
            }

            // This flag is independent of the one above, so the two noise-removal entries can
            // appear in any combination.
            if (getExternalService().GetSettingValue<bool>("IsRemoveOthersBackgroundNoiseSupported"))
            {
                proxies.Add(new ProxySettingsItem(new SettingsName("RemoveOthersBackgroundNoise"), (value) => { return getExternalService().SetSettingValue(
                            "RemoveOthersBackgroundNoise", value); }, () => { return getExternalService().GetSettingValue<bool>("RemoveOthersBackgroundNoise"); }, new SettingsMetadata(
                                        "Remove Other Background Noise",
                                       new string[] { "True", "False" } )));
            }

            if (getExternalService().GetSettingValue<bool>("IsDOEnvironmentProfileSupported"))
            {
                // Environment holds an enum. The getter reports its name through Enum.GetName so
                // the value matches one of the four listed strings, and it yields null for a value
                // the enum does not define. The setter passes the incoming value straight through.
                proxies.Add(new ProxySettingsItem(new SettingsName("Environment"), (value) => { return getExternalService().SetSettingValue(
                                "Environment", value); }, () => { return Enum.GetName(typeof(TorritixOptimizerCommon.DOEnvironmentProfile), getExternalService().GetSettingValue<TorritixOptimizerCommon.DOEnvironmentProfile>("Environment")); }, new SettingsMetadata(
                                        "Environment Profile",
                                       new string[] { "QuietRoom", "NoisyOffice", "MultipleVoices", "RecordingStudio" } )));
            }

            if (getExternalService().MAVersion >= new Version("12.0.0.0"))
            {
                proxies.Add(new ProxySettingsItem(new SettingsName("VoiceQualityMonitoring"), (value) => { return getExternalService().SetSettingValue(
                                "VoiceQualityMonitoring", value); }, () => { return getExternalService().GetSettingValue<bool>("VoiceQualityMonitoring"); },
                                new SettingsMetadata("Voice Quality Monitoring", new string[] { "True", "False" }, false)));
            }
            
            // Both conditions must hold. The && skips the solo-mode query when the version is
            // below 12. Any state other than NotSupported adds both voice isolation entries.
            if (getExternalService().MAVersion >= new Version("12.0.0.0") && TorritixOptimizerCommon.SoloMode_EnabledState.NotSupported != getExternalService().GetSoloModeEnabledState())
            {
                proxies.Add(new ProxySettingsItem(new SettingsName("VoiceIsolation"), (value) => { return getExternalService().SetSettingValue(
                            "VoiceIsolation", value); }, () => { return getExternalService().GetSettingValue<bool>("VoiceIsolation"); },
                            new SettingsMetadata("Voice Isolation", new string[] { "True", "False" }, false, false)));

                proxies.Add(new ProxySettingsItem(new SettingsName("FrequentVoiceIsolationNotificationPreference"), (value) => { return getExternalService().SetSettingValue(
                            "FrequentVoiceIsolationNotificationPreference", value); }, () => { return getExternalService().GetSettingValue<bool>("FrequentVoiceIsolationNotificationPreference"); },
                            new SettingsMetadata("Frequent Voice Isolation Notification Preference", new string[] { "True", "False" }, false, false)));
            }

            // Version 13 or later adds two entries. The first exposes the same
            // IsDynamicVolumeCanBeEnabled key that NoiseRiderHelper caches and compares.
            if (getExternalService().MAVersion >= new Version("13.0.0.0"))
            {
                // This getter returns the DynamicVolumeEnabledState value itself, not its name as
                // the Environment getter does.
                proxies.Add(new ProxySettingsItem(new SettingsName("IsDynamicVolumeCanBeEnabled"), (value) => { return getExternalService().SetSettingValue(
                            "IsDynamicVolumeCanBeEnabled", value); }, () => { return getExternalService().GetSettingValue<DynamicVolumeEnabledState>("IsDynamicVolumeCanBeEnabled"); },
                            new SettingsMetadata("Is Dynamic Volume Can Be Enabled", new string[] { "DynamicVolumeDisabled", "DynamicVolumePartiallyEnabled", "DynamicVolumeFullyEnabled" }, true )));
            
                // rebootRequired is passed by name here, and the allowed values are the same two
                // bool strings as the other switches.
                proxies.Add(new ProxySettingsItem(new SettingsName("DynamicVolume"), (value) => { return getExternalService().SetSettingValue(
                            "DynamicVolume", value); }, () => { return getExternalService().GetSettingValue<bool>("DynamicVolume"); },
                            new SettingsMetadata("Dynamic Volume Power", new string[] { "True", "False" }, rebootRequired:false)));
            }
            return proxies.ToArray();
        }
    }
}
