using System;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Configuration;

namespace Torritix.Optimizer.Cli.Tests
{
    /// <summary>
    /// The LorveVan plug-in of the tests: its beta feature Preview, the BetaFeatures switch, and
    /// Mode, a string setting with supported values.
    /// </summary>
    [PluginInfo("7C2D4E6F-8A1B-4C3D-9E5F-0A1B2C3D4E5F", "LorveVan", Version = "1.0", Description = "The CLI tests' LorveVan.")]
    public sealed class BetaPlugin : Plugin<BetaPlugin>, ILorveVan
    {
        public BetaPlugin(IAgent agent)
            : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler() => new SettingsRequestHandler[] { new StaticSettingsHandler<BetaSettings>(true) };

        public string[] RetrieveBetaFeaturesList() => new[] { "ILorveVan.Preview" };

        public void SetGUIOnboardingComplete(bool value) => throw new NotSupportedException();

        public bool GetGUIOnboardingComplete() => throw new NotSupportedException();

        public void SetGUIFirstLaunchedFlag(bool value) => throw new NotSupportedException();

        public bool GetGUIFirstLaunchedFlag() => throw new NotSupportedException();

        public void StartSSBTimer(string type, string id, int duration, bool overwrite) => throw new NotSupportedException();

        public bool ActionTriggered(ActionInfo actionInfo) => throw new NotSupportedException();

        public bool IsInQuietPeriod() => throw new NotSupportedException();

        public string GetDPeMSDKPath() => throw new NotSupportedException();
    }

    internal sealed class BetaSettings : Config<BetaSettings>
    {
        public static ConfigItem<bool> BetaFeatures => Get(false, new SettingsMetadata("Beta features", new[] { bool.TrueString, bool.FalseString }));

        public static ConfigItem<bool> Preview => Get(false, new SettingsMetadata("A beta feature", new[] { bool.TrueString, bool.FalseString }));

        public static ConfigItem<string> Mode => Get("Quiet", new SettingsMetadata("A mode", new[] { "Quiet", "Loud" }));
    }
}
