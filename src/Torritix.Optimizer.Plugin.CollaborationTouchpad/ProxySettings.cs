using System;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent;

namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// Settings whose values live in the touchpad: whether it is present, and its LED brightness
    /// </summary>
    internal static class ProxySettings
    {
        /// <summary>
        /// Creates the proxy settings over the touchpad wrapper and the plugin
        /// </summary>
        /// <param name="wrapper">The touchpad wrapper</param>
        /// <returns>The proxy settings</returns>
        public static ProxySettingsItem[] Create(ICTPAgentWrapper wrapper)
        {
            return new ProxySettingsItem[]
            {
                new ProxySettingsItem(
                    new SettingsName("DevicePresent"),
                    (value) => SettingsChangeResult.ReadOnly(),
                    () => wrapper.IsCTPPresent(),
                    new SettingsMetadata("Collaboration Touchpad is present", new string[] { "True", "False" }, true)),
                new ProxySettingsItem(
                    new SettingsName("AutoBrightness"),
                    (value) => ToResult(Plugin<CollaborationTouchpad>.Instance.SetCTPAutoBrightness(Convert.ToBoolean(value))),
                    () => Plugin<CollaborationTouchpad>.Instance.GetCTPAutoBrightness(),
                    new SettingsMetadata("LED brightness follows the ambient light", new string[] { "True", "False" })),
                new ProxySettingsItem(
                    new SettingsName("BrightnessLevel"),
                    (value) => ToResult(Plugin<CollaborationTouchpad>.Instance.SetCTPBrightnessLevel((LedBrightnessLevel)Enum.Parse(typeof(LedBrightnessLevel), value.ToString()))),
                    () => Plugin<CollaborationTouchpad>.Instance.GetCTPBrightnessLevel(),
                    new SettingsMetadata("LED brightness level", Enum.GetNames(typeof(LedBrightnessLevel))))
            };
        }

        private static Contract.Result ToResult(bool succeeded)
        {
            return succeeded ? SettingsChangeResult.Success(ValueSetState.Applied) : SettingsChangeResult.Fail();
        }
    }
}
