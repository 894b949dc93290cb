using System;
using System.Linq;
using LorveVan.ConfigPolicy;
using LorveVan.SelectedFeature;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Plugin.LorveVan.DisplayableElements;
using Xunit;

namespace LorveVan.Tests
{
    /// <summary>
    /// Each test starts the service, calls the LorveVan plugin and library as their callers do,
    /// and stops it.
    /// </summary>
    public sealed class LorveVanTests : IClassFixture<LorveVanServiceFixture>, IDisposable
    {
        private readonly LorveVanServiceFixture _Service;

        public LorveVanTests(LorveVanServiceFixture service)
        {
            _Service = service;
            _Service.Start();
        }

        private IPluginCommandRouter Router => _Service.CommandRouter;

        private ILorveVan LorveVanPlugin => Router.Get<ILorveVan>();

        public void Dispose() => _Service.Stop();

        [Fact]
        public void TheServiceActivatesLorveVan()
        {
            Assert.Equal(PluginState.Busy, LorveVanPlugin.GetPluginState().State);
        }

        [Fact]
        public void BetaFeaturesListComesFromBetaFeaturesCfg()
        {
            Assert.Equal(new[] { "ILorveVan.Suggestions", "ILorveVan.StickyBanners" }, LorveVanPlugin.RetrieveBetaFeaturesList());
        }

        [Fact]
        public void TurningBetaFeaturesOffTurnsEveryBetaFeatureOff()
        {
            var settings = Router.Get<ISettings>();
            Assert.True(settings.SetValue("ILorveVan.BetaFeatures", false).IsSucceeded());

            Assert.Equal(false, settings.GetValue("ILorveVan.BetaFeatures"));
            Assert.Equal(false, settings.GetValue("ILorveVan.Suggestions"));
            Assert.Equal(false, settings.GetValue("ILorveVan.StickyBanners"));
        }

        [Fact]
        public void OnboardingCompleteIsKeptOverARestart()
        {
            LorveVanPlugin.SetGUIOnboardingComplete(true);
            Assert.True(LorveVanPlugin.GetGUIOnboardingComplete());

            _Service.Stop();
            _Service.Start();
            Assert.True(LorveVanPlugin.GetGUIOnboardingComplete());
        }

        [Fact]
        public void ShippedSuggestionIsListedAndADismissedOneStaysDismissed()
        {
            const string status = "ILorveVan.Suggestion.AnalyticsReportUtilization.Status";
            var settings = Router.Get<ISettings>();
            Assert.Equal(new[] { status }, settings.GetItemList("ILorveVan.Suggestion.*").Select(item => item.Name.Invariant.ToString()));

            Assert.True(settings.SetValue(status, DisplayableElementStatus.Dismissed).IsSucceeded());
            Assert.False(settings.SetValue(status, DisplayableElementStatus.Enabled).IsSucceeded());
            Assert.Equal(DisplayableElementStatus.Dismissed, settings.GetValue(status));
        }

        [Fact]
        public void QuietPeriodLastsThreeHoursFromTheOobeCompletionUntilTheGuiLaunches()
        {
            Assert.True(LorveVanPlugin.IsInQuietPeriod());
            LorveVanPlugin.SetGUIFirstLaunchedFlag(true);
            Assert.False(LorveVanPlugin.IsInQuietPeriod());
            LorveVanPlugin.SetGUIFirstLaunchedFlag(false);

            _Service.Stop();
            _Service.WriteOobeCompleteDateTime(DateTime.Now.AddHours(-4));
            _Service.Start();
            Assert.False(LorveVanPlugin.IsInQuietPeriod());
            _Service.WriteOobeCompleteDateTime(DateTime.Now.AddHours(-1));
        }

        [Fact]
        public void RegistryGettersAnswerFromTheInstallersValues()
        {
            Assert.Equal(ConfigPolicyValue.True, ConfigurationManager.GetConfigPolicy(ConfigPolicyType.HeadlessMode));
            Assert.Equal(ConfigPolicyValue.NotFound, ConfigurationManager.GetConfigPolicy(ConfigPolicyType.TelemetryConsent));
            Assert.Equal(FeatureValue.Selected, ConfigurationManager.GetSelectedFeature(FeatureName.Audio));
            Assert.Equal(FeatureValue.False, ConfigurationManager.GetSelectedFeature(FeatureName.Power));
            Assert.True(ConfigurationManager.IsSilentInstall());

            // Headless mode leaves out the plugins that need a user; the unselected Power feature
            // its three plugins.
            Assert.Equal(new[] { "IAnalytics", "IAudio", "IBatteryExtender", "ICollaboration", "IDynamicCharge", "IProximitySensor", "ISystemPowerConfiguration" },
                ConfigurationManager.GetExclusionList().OrderBy(name => name, StringComparer.Ordinal));
        }
    }
}
