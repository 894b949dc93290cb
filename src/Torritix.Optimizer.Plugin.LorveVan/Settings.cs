/*
 * Declares the plugin's three visibility switches as configuration items. Each defaults to true
 * and lists True and False as its allowed values. Suggestions and StickyBanners carry descriptions
 * for the settings GUI, while InternalBetaFeatures has an empty description and differs from them
 * in the fourth metadata argument.
 */
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    internal sealed class Settings : Config<Settings>
    {
        /// <summary>
        /// Visibility for all internal beta features
        /// </summary>
        public static ConfigItem<bool> InternalBetaFeatures
        {
            get
            {
                // Written by the BetaFeatures setter in ProxySettings, which also switches off
                // each listed beta feature when this is set to false.
                return Get(
                    true,
                    metadata: new SettingsMetadata(
                        "",
                        new string[] { $"{true}", $"{false}" },
                        false,
                        true,
                        false));
            }
        }

        /// <summary>
        /// Visibility for Suggestions
        /// </summary>
        public static ConfigItem<bool> Suggestions
        {
            get
            {
                return Get(
                    true,
                    metadata: new SettingsMetadata(
                        "Suggestions are recommendations displayed on the GUI home page",
                        new string[] { $"{true}", $"{false}" },
                        false,
                        false,
                        false));
            }
        }

        /// <summary>
        /// Visibility for Sticky Banners
        /// </summary>
        public static ConfigItem<bool> StickyBanners
        {
            get
            {
                return Get(
                    true,
                    metadata: new SettingsMetadata(
                        "Sticky Banners are messages displayed within various feature/module pages in the GUI",
                        new string[] { $"{true}", $"{false}" },
                        false,
                        false,
                        false));
            }
        }
    }
}
