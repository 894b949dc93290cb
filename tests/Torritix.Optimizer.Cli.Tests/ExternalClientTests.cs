using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Endpoint;
using Torritix.Optimizer.WmiProvider;
using Xunit;

namespace Torritix.Optimizer.Cli.Tests
{
    /// <summary>
    /// The CLI's commands, run from its own folder, the WMI provider's classes and tasks, and a
    /// client of the annunciator and the onboarding wizard, each against the service the fixture
    /// runs with its real plugins.
    /// </summary>
    public sealed class ExternalClientTests : IClassFixture<ServiceFixture>
    {
        private const string Toast = "Toast.GlobalNotificationsEnabled";
        /// <summary>A setting whose value is of a type the LorveVan plugin's assembly holds.</summary>
        private const string Status = "LorveVan.Suggestion.AnalyticsReportUtilization.Status";

        private readonly ServiceFixture _Service;

        public ExternalClientTests(ServiceFixture service)
        {
            _Service = service;
        }

        private static string Cli(int expectedExitCode, params string[] args)
        {
            var folder = ServiceFixture.BuildFolder("Torritix.Optimizer.Cli");
            var start = new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, "Torritix.Optimizer.Cli.exe " + string.Join(" ", args.Select(arg => "\"" + arg + "\"")))
            {
                UseShellExecute = false,
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var cli = Process.Start(start))
            {
                var error = cli.StandardError.ReadToEndAsync();
                var output = cli.StandardOutput.ReadToEnd() + error.Result;
                cli.WaitForExit();
                Assert.True(expectedExitCode == cli.ExitCode, output);
                return output;
            }
        }

        [Fact]
        public void HelpListsTheCommandsAndAnUnknownCommandFails()
        {
            Assert.Contains("set --name <name> --value <value> [--force]", Cli(0, "help"));
            Assert.Contains("\"remove\" is no command", Cli(1, "remove"));
            Assert.Contains("set needs --value", Cli(1, "set", "--name", Toast));
        }

        [Fact]
        public void CategoriesListsThePluginsWithSettings()
        {
            var categories = Cli(0, "categories");
            Assert.Contains("Toast" + Environment.NewLine, categories);
            Assert.Contains("LorveVan" + Environment.NewLine, categories);
            Assert.Contains("Update" + Environment.NewLine, categories);
        }

        [Fact]
        public void GetPrintsAllSettingsACategoryOrOneAndRefusesUnknownNames()
        {
            const string status = Status + " = Enabled; Locked = False; SupportedValues = Enabled, Disabled, Dismissed";
            Assert.Contains(status, Cli(0, "get"));
            Assert.Contains("Update.DcfAutoUpdateStatus = ", Cli(0, "get", "--category", "update"));
            Assert.Equal(status + Environment.NewLine, Cli(0, "get", "--name", Status.ToLowerInvariant()));
            Assert.Contains("Setting property \"LorveVan.Nope\" not found", Cli(1, "get", "--name", "LorveVan.Nope"));
            Assert.Contains("Category \"Nope\" not found", Cli(1, "get", "--category", "Nope"));
            // The four-part LorveVan names are refused before the service is asked.
            Assert.Contains("Setting property \"LorveVan.Suggestions.Daily.Count\" not found", Cli(1, "get", "--name", "LorveVan.Suggestions.Daily.Count"));
        }

        [Fact]
        public void SetChangesAValueAndRefusesValuesOutsideTheSupportedOnes()
        {
            Assert.Contains(Toast + " = False;", Cli(0, "set", "--name", Toast, "--value", "false"));
            Assert.Contains(Toast + " = True;", Cli(0, "set", "--name", Toast, "--value", "True"));
            Assert.Contains("maybe is not a valid value for Boolean", Cli(1, "set", "--name", Toast, "--value", "maybe"));
            // The plugin's own value takes the supported value's spelling.
            Assert.Contains(Status + " = Disabled;", Cli(0, "set", "--name", Status, "--value", "DISABLED"));
            Assert.Contains("Failed: InvalidParameter: Value (Silent) does not match any of the supported values", Cli(1, "set", "--name", Status, "--value", "Silent"));
            Assert.Contains(Status + " = Enabled;", Cli(0, "set", "--name", Status, "--value", "Enabled"));
            Assert.Contains("Failed: UnsupportedSetting: The setting name may be invalid", Cli(1, "set", "--name", "Toast.Nope", "--value", "1"));
        }

        [Fact]
        public void ABetaFeatureTurnsOnOnlyWhileBetaFeaturesAreOn()
        {
            Cli(0, "set", "--name", "LorveVan.BetaFeatures", "--value", "false");
            Assert.Contains("Failed: NonBetaApp", Cli(1, "set", "--name", "Network.OptimizeTraffic", "--value", "true"));
            Cli(0, "set", "--name", "LorveVan.BetaFeatures", "--value", "true");
        }

        [Fact]
        public void ALockedSettingRefusesValuesUntilUnlocked()
        {
            Assert.Contains("LorveVan.Suggestions = True; Locked = True;", Cli(0, "lock", "--name", "LorveVan.Suggestions"));
            Assert.Contains("is locked and cannot be changed", Cli(1, "set", "--name", "LorveVan.Suggestions", "--value", "False"));
            Assert.Contains("Locked = False", Cli(0, "unlock", "--name", "LorveVan.Suggestions"));
            Assert.Contains("LorveVan.Suggestions = True;", Cli(0, "set", "--name", "LorveVan.Suggestions", "--value", "True"));
        }

        [Fact]
        public void ImportRestoresTheValuesAndLocksExportWrote()
        {
            var file = Path.GetTempFileName();
            Cli(0, "set", "--name", Toast, "--value", "true");
            Cli(0, "lock", "--name", "LorveVan.Suggestions");
            Assert.StartsWith("Exported ", Cli(0, "export", "--file", file));
            var exported = File.ReadAllText(file);
            Assert.Contains("<Setting Name=\"LorveVan.Suggestions\" Value=\"True\" Locked=\"true\" />", exported);
            Assert.Contains("<Setting Name=\"" + Status + "\" Value=\"Enabled\" Locked=\"false\" />", exported);

            Cli(0, "unlock", "--name", "LorveVan.Suggestions");
            Cli(0, "set", "--name", "LorveVan.Suggestions", "--value", "False");
            Cli(0, "set", "--name", Toast, "--value", "false");
            Cli(0, "lock", "--name", Toast);
            Cli(0, "set", "--name", "Audio.Environment", "--value", "NoisyOffice");
            Assert.StartsWith("Imported ", Cli(0, "import", "--file", file));
            Assert.Contains("Audio.Environment = QuietRoom;", Cli(0, "get", "--name", "Audio.Environment"));
            Assert.Contains("LorveVan.Suggestions = True; Locked = True;", Cli(0, "get", "--name", "LorveVan.Suggestions"));
            Assert.Contains(Toast + " = True; Locked = False;", Cli(0, "get", "--name", Toast));
            Cli(0, "unlock", "--name", "LorveVan.Suggestions");
            File.Delete(file);
        }

        [Fact]
        public void WmiEnumeratesEachAttributeClass()
        {
            Assert.Contains(Status, Names(WmiEnumerationAttribute.EnumerateInstances()));
            Assert.Contains("Update.DcfAutoUpdateStatus", Names(WmiStringAttribute.EnumerateInstances()));
            Assert.Contains("Update.TimeInterval", Names(WmiIntegerAttribute.EnumerateInstances()));
        }

        [Fact]
        public void WmiSetAttributeSetsAValueAndALockedAttributeIsNotSupported()
        {
            var service = new WmiTorritixOptimizerService("TorritixOptimizerService");
            service.SetAttribute(Toast, "False", out int status);
            Assert.Equal(0, status);
            Assert.Equal("False", new WmiEnumerationAttribute(Toast).CurrentValue);
            service.LockAttribute(Toast, true, out status);
            Assert.Equal(0, status);
            service.SetAttribute(Toast, "True", out status);
            Assert.Equal(2, status);
            service.LockAttribute(Toast, false, out status);
            service.SetAttribute(Toast, "True", out status);
            Assert.Equal(0, status);
            Assert.Equal("InstanceNotFoundException", Assert.ThrowsAny<Exception>(() => service.SetAttribute("Toast.Nope", "1", out status)).GetType().Name);
        }

        [Fact]
        public void ARegisteredClientCollectsTheSettingsChangedMessageOfASet()
        {
            var router = new CommandRouterClient(TorritixOptimizerCommandRouterId.System, AutoActivate.Yes);
            var annunciator = router.Create<IClientAnnunciator>(new ClientInfo("Tests", new Version(1, 0)));
            var client = new ClientDescriptor(new ClientInfo("Tests", new Version(1, 0)));
            var connection = annunciator.RegisterClient(client);
            try
            {
                Cli(0, "set", "--name", "LorveVan.Suggestions", "--value", "False");

                var changed = router.Receive(connection).OfType<SettingsChangedMessage>().Single().ChangedSettings.Single();
                Assert.Equal(("ILorveVan.Suggestions", (object)true, (object)false), ((string)changed.Name, changed.OldValue, changed.NewValue));
                Assert.Empty(router.Receive(connection));
            }
            finally
            {
                Cli(0, "set", "--name", "LorveVan.Suggestions", "--value", "True");
                annunciator.UnregisterClient(client);
            }
        }

        [Fact]
        public void TheWizardsSettingChangeReachesTheTelemetryBackendOnceTheWizardTurnsTelemetryOn()
        {
            var settings = new CommandRouterClient(TorritixOptimizerCommandRouterId.System, AutoActivate.Yes).Create<ISettings>(new ClientInfo("OnboardingWizard", new Version(1, 0)));
            settings.SetValue("IAudio.Audio3D", true);
            settings.SetValue("ITelemetry.State", true);

            var change = _Service.Backend.WaitFor(received => (string)received.Body["Tag"] == "DO-SettingChange" && received.Body["Pairs"].Any(pair => (string)pair["Value"] == "Audio3D"), TimeSpan.FromSeconds(20));
            Assert.Equal(new[] { "OnboardingWizard", "Audio", "False", "True" },
                new[] { "ClientName", "PluginName", "ValueFrom", "ValueTo" }.Select(key => (string)change.Body["Pairs"].Single(pair => (string)pair["Key"] == key)["Value"]));
        }

        private static string[] Names(IEnumerable instances) => instances.Cast<WmiAttribute>().Select(attribute => attribute.AttributeName).ToArray();
    }
}
