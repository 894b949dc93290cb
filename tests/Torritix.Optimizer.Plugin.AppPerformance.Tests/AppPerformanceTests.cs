using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.AppPerformance;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;
using Torritix.Optimizer.Plugin.AppPerformance.PrestosThree;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;
using Xunit;

namespace Torritix.Optimizer.Plugin.AppPerformance.Tests
{
    /// <summary>
    /// The plugin's jobs through the service's command router. The Windows hosts (WMI process and
    /// power watching, the EC interface, ForegroundWatcher.exe) are missing here, and their paths
    /// end in the code's own handling.
    /// </summary>
    public sealed class AppPerformanceTests : IClassFixture<AppPerformanceService>
    {
        /// <summary>The installed profile: it names the sleep executable.</summary>
        public static readonly Profile[] Profiles =
        {
            new Profile
            {
                Guid = new Guid("5D1E3A27-8C4B-4F19-A6E2-0B7D9C3F1A58"), Type = ProfileType.Static, Priority = 1, Process = "sleep",
                Policies = new List<Policy>
                {
                    new Policy { Type = PolicyType.SystemAndPower, KnobAction = new KnobAction { Set = new List<KnobActionSet> { new KnobActionSet { Name = "System.ProcessPriority", Value = "sleep:high" } } } },
                    PolicyFactory.GetGraphicsPolicy(),
                },
            },
        };

        private readonly AppPerformanceService _Service;

        public AppPerformanceTests(AppPerformanceService service)
        {
            _Service = service;
        }

        private ISettings Settings => _Service.CommandRouter.Get<ISettings>();

        private IAppPerformance AppPerformance => _Service.CommandRouter.Get<IAppPerformance>();

        internal static void Save(Profile profile, string folder)
        {
            using (var writer = File.CreateText(Path.Combine(folder, profile.Guid + ".xml")))
            {
                new XmlSerializer(typeof(Profile)).Serialize(writer, profile);
            }
        }

        private bool Logged(string text) => AppPerformanceService.WaitUntil(() => _Service.Log.Contains(text));

        /// <summary>Whether the action's effects log the text (within 30 s).</summary>
        private bool Logs(Action action, string text)
        {
            int start = _Service.Log.Length;
            action();
            return AppPerformanceService.WaitUntil(() => _Service.Log.Substring(start).Contains(text));
        }

        [Fact]
        public void SettingsStartAndStopTheManagers()
        {
            Assert.Subset(new HashSet<string>(Settings.GetItemList("IAppPerformance.*").Select(item => item.Name.Invariant.ToString())),
                new HashSet<string> { "IAppPerformance.State", "IAppPerformance.PrioritizeForeground", "IAppPerformance.PerformanceDischarge", "IAppPerformance.PDNotification", "IAppPerformance.AdaptiveOpt" });

            // State on starts the process monitoring, which needs WMI: the first activation
            // reported the soft failure, and the fixture's State off let the next one succeed.
            Assert.True(Logged("OnActivate: Failed to activate Plugin AppPerformance"));
            AppPerformance.IsPrestos3Supported();
            Assert.Equal(PluginState.Inactive, AppPerformance.GetPluginState().State);
            Assert.True(Logs(() => Settings.SetValue("IAppPerformance.State", true), "EnableAppPerformance: Failed to start monitoring"));
            Settings.SetValue("IAppPerformance.State", false);

            // While the plugin is off, a feature's setting starts nothing.
            int start = _Service.Log.Length;
            Settings.SetValue("IAppPerformance.PrioritizeForeground", true);
            Thread.Sleep(2000);
            Assert.DoesNotContain("Start: Prestos started", _Service.Log.Substring(start));
            Settings.SetValue("IAppPerformance.PrioritizeForeground", false);

            PluginOn(true);
            try
            {
                Assert.True(Logs(() => Settings.SetValue("IAppPerformance.PrioritizeForeground", true), "Start: Prestos started"));
                Assert.True(Logs(() => Settings.SetValue("IAppPerformance.PrioritizeForeground", false), "Stop: Prestos stopped"));

                // Adaptive optimisation needs the BIOS attribute; performance discharge starts and
                // ends at the power watcher (WMI), so it stays off and its stop does nothing.
                Assert.True(Logs(() => Settings.SetValue("IAppPerformance.AdaptiveOpt", true), "PrestosThreeManager not support for this platform"));
                Assert.True(Logs(() => Settings.SetValue("IAppPerformance.PerformanceDischarge", true), "Start: Performance Discharge Start"));
                Assert.True(Settings.SetValue("IAppPerformance.PDNotification", true).IsSucceeded());
                Assert.Equal(true, Settings.GetValue("IAppPerformance.PDNotification"));
                Assert.False((bool)typeof(PerformanceDischarge.PerformanceDischargeManager).GetField("_IsEnabled", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
                Settings.SetValue("IAppPerformance.PerformanceDischarge", false);
                Settings.SetValue("IAppPerformance.AdaptiveOpt", false);
                Settings.SetValue("IAppPerformance.PDNotification", false);
            }
            finally
            {
                PluginOn(false);
            }
        }

        /// <summary>
        /// What the process monitoring (WMI) gives on Windows when State is on: the plugin is on.
        /// </summary>
        private void PluginOn(bool on)
        {
            typeof(AppPerformance).GetField("_IsEnabledAppPerformance", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Torritix.Enterprise.Client.Framework.Plugin<AppPerformance>.Instance, on);
        }

        [Fact]
        public void TheForegroundProcessGetsItsProfilesKnobsUntilTheForegroundMovesOnOrTheSnapshotIsRestored()
        {
            Func<string, object> graphics = name => Settings.GetValue("IDiscreteGraphics.Settings." + name);
            using (var sleep = Process.Start("sleep", "300"))
            {
                PluginOn(true);
                try
                {
                    // The setting starts Prestos in the background.
                    Settings.SetValue("IAppPerformance.PrioritizeForeground", true);
                    Assert.True(AppPerformanceService.WaitUntil(() =>
                    {
                        AppPerformance.SetForegroundProcessChanged(sleep.Id);
                        return Process.GetProcessById(sleep.Id).PriorityClass == ProcessPriorityClass.High;
                    }));
                    Assert.Equal(("OFF", "OFF"), (graphics("NvidiaVSync"), graphics("AtiVSync")));

                    // Back to a process no profile names: the values replaced come back.
                    AppPerformance.SetForegroundProcessChanged(Process.GetCurrentProcess().Id);
                    Assert.Equal(ProcessPriorityClass.Normal, Process.GetProcessById(sleep.Id).PriorityClass);
                    Assert.Equal(("Adaptive", "ON"), (graphics("NvidiaVSync"), graphics("AtiVSync")));

                    // The snapshot taken before the first change is restored, then deleted.
                    AppPerformance.SetForegroundProcessChanged(sleep.Id);
                    Assert.True(AppPerformance.RestoreToDefault().IsSucceeded());
                    Assert.True(AppPerformanceService.WaitUntil(() => "Adaptive".Equals(graphics("NvidiaVSync"))));
                    Assert.Equal(("ON", ProcessPriorityClass.Normal), (graphics("AtiVSync"), Process.GetProcessById(sleep.Id).PriorityClass));
                    Assert.True(Logged("System snapshot deleted"));
                }
                finally
                {
                    Settings.SetValue("IAppPerformance.PrioritizeForeground", false);
                    PluginOn(false);
                    sleep.Kill();
                }
            }
        }

        [Fact]
        public void Prestos3IsSupportedOnlyWithTheBiosAttributeEnabledAndTheEcInterface()
        {
            // Enabled (as the BIOS stand-in starts), the EC interface (WMI) is asked next, which this host has not.
            Func<string, bool> answersFalseLogging = text => Logs(() => Assert.False(AppPerformance.IsPrestos3Supported()), text);
            Assert.True(answersFalseLogging("Prestos3. Value: True."));
            BiosIntfAgent.SetAttribute("Prestos3", "Disabled");
            Assert.True(answersFalseLogging("Prestos3. Value: False."));
            BiosIntfAgent.SetAttribute("Prestos3", null);
            Assert.True(answersFalseLogging("Not Support GetBiosAttribute for Prestos3. Status: AttributeNotFound."));
            BiosIntfAgent.SetAttribute("Prestos3", "Enabled");
        }

        [Fact]
        public void SubscriptionDataDriveTheAdaptiveOptimisationLevel()
        {
            // What the EC interface and the data platform's subscription give on Windows: the
            // subscription stands and the foreground process is tracked.
            var manager = typeof(PrestosThreeManager);
            Func<string, FieldInfo> field = name => manager.GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
            var tracked = (Dictionary<uint, PrestosThreeProcess>)field("_runningProcList").GetValue(null);
            field("_IsSubscribeDTP").SetValue(null, true);
            tracked[4242] = new PrestosThreeProcess("app", 0);
            Action<int, int> receive = (cpuPercent, temperature) =>
            {
                // Taken in order: once the process's use is seen, the temperature is too.
                AppPerformance.ReceiveSubscriptionData(new List<StampedDatatypeItem>
                {
                    new StampedDatatypeItem { Value = new CpuThermalData { PackageTemperatureInCelsius = temperature, MaximumJunctionTemperatureInCelsius = 100 } },
                    new StampedDatatypeItem { Value = new ProcessInformationSet { ProcessInfoList = { new ProcessInformation { ProcessId = 4242, ProcessorTimeInSeconds = cpuPercent / 100.0, SamplingIntervalInSeconds = 1 } } } },
                });
                Assert.True(AppPerformanceService.WaitUntil(() => tracked[4242].procUsage == cpuPercent));
                manager.GetMethod("SetOEMVariableThree", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            };
            try
            {
                // A busy app past 85% of the junction maximum: throttled (2); cooler: aggressive (3).
                receive(50, 90);
                Assert.True(Logged("SetOem3Variable value:2, procName = app, procUsage = 50, PackageTemperatureInCelsius = 90, _TempExcursionCount = 0"));
                receive(40, 60);
                Assert.True(Logged("SetOem3Variable value:3, procName = app, procUsage = 40, PackageTemperatureInCelsius = 60"));
            }
            finally
            {
                field("_IsSubscribeDTP").SetValue(null, false);
                tracked.Clear();
            }
        }

        [Fact]
        public void TheMetadataStoreKeepsAProfilesScoresAndState()
        {
            var metadata = new ProfileMetadata
            {
                ProfileGuid = Guid.NewGuid(), State = true, ScoreCalculated = true,
                SimulatedData = new ProfileSimulatedData { BeforeScore = new ProfileScore(3, 120), AfterScore = new ProfileScore(3, 150, 80) },
            };
            var store = new ProfileMetadataStore(Utility.ApplicationData.PluginDataFolder);
            Assert.False(store.SaveMetadata(new ProfileMetadata()));
            Assert.True(store.SaveMetadata(metadata));

            // A folder beside the data folder, whose name only begins with its name, is not in it.
            var beside = Directory.CreateDirectory(Path.Combine(_Service.DataFolder, "TorritixOptimizerCopy")).FullName;
            var besideStore = new ProfileMetadataStore(beside);
            besideStore.Initialize();
            Assert.False(besideStore.SaveMetadata(metadata));

            // Another store reads the file back; a profile's enabled state comes from it.
            var again = new ProfileMetadataStore(Utility.ApplicationData.PluginDataFolder);
            var scores = again.GetMetadataByGuid(metadata.ProfileGuid).SimulatedData;
            Assert.Equal((3, 120, -1, 150, 80), (scores.BeforeScore.Runs, scores.BeforeScore.CpuScore, scores.BeforeScore.StorageScore, scores.AfterScore.CpuScore, scores.AfterScore.StorageScore));
            Assert.True(new ProfileController(again, null).IsEnabled(new Profile { Guid = metadata.ProfileGuid }));
            Assert.True(again.DeleteMetadataByGuid(metadata.ProfileGuid));
            Assert.Null(new ProfileMetadataStore(Utility.ApplicationData.PluginDataFolder).GetMetadataByGuid(metadata.ProfileGuid));
        }
    }
}