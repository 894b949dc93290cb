/*
 * Declares a beta-feature config value, a string array whose default has one entry,
 * "INetwork.OptimizeTraffic".
 */
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    internal sealed class BetaFeatures : Config<BetaFeatures>
    {
        public static ConfigValue<string[]> FeatureList
        {
            get => Get(defaultValue: new[] { "INetwork.OptimizeTraffic" });
            set => Set(value);
        }
    }
}
