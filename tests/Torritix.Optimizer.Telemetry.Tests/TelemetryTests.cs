using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LorveVan.ConfigPolicy;
using Newtonsoft.Json.Linq;
using PlaTelemetryBackend;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Obviria.Scheduler;
using Torritix.Optimizer.Plugin.Monitor;
using Xunit;

namespace Torritix.Optimizer.Telemetry.Tests
{
    /// <summary>
    /// Each test starts the backend stand-in and the service, and calls the plugins through the
    /// service's own command router.
    /// </summary>
    public sealed class TelemetryTests
    {
        private const string State = "ITelemetry.State";

        private static Dictionary<string, string> Pairs(Received received)
        {
            return received.Body["Pairs"].ToDictionary(pair => (string)pair["Key"], pair => (string)pair["Value"]);
        }

        [Fact]
        public void MonitorAppliesTheConsentPolicyPingsSchedulesTheHeartbeatAndReportsPolicyAndFeatures()
        {
            using (var service = new TelemetryService(telemetryConsent: "Enabled"))
            {
                Assert.NotNull(service.Event("OneTimePing"));
                var policy = Pairs(service.Event("Event", "DO-Policy"));
                Assert.Equal(ConfigPolicyValue.Enabled, (ConfigPolicyValue)Enum.Parse(typeof(ConfigPolicyValue), policy["TelemetryConsent"]));
                Assert.Equal(ConfigPolicyValue.Undefined, (ConfigPolicyValue)Enum.Parse(typeof(ConfigPolicyValue), policy["HeadlessMode"]));
                Assert.Equal(new Dictionary<string, string> { ["InstallationType"] = "Default", ["InstallationMode"] = "Install", ["FeaturesSelected"] = "Audio,Network" },
                    Pairs(service.Event("Event", "ModularDep")));

                var settings = service.Router.Get<ISettings>();
                Assert.Equal(true, settings.GetValue(State));
                Assert.True(settings.GetItem(State).Metadata.IsLocked);
                Assert.Contains(Monitor.Instance.Scheduler.GetEvents(), scheduled => scheduled.EventID == (EventID)30 && scheduled.TimeOfDay == TimeSpan.Zero);
            }
        }

        [Fact]
        public void SimpleScalarAndComplexEventsReachTheBackend()
        {
            using (var service = new TelemetryService())
            {
                var telemetry = service.Router.Get<ITelemetry>();
                service.Router.Get<ISettings>().SetValue(State, true);

                Assert.True(telemetry.Send(new SimpleEvent(new EventTag("DO-Simple"))));
                Assert.True(telemetry.Send(new ScalarEvent(new EventTag("DO-Scalar"), new EventValue("42"))));
                Assert.True(telemetry.Send(new ComplexEvent(new EventTag("DO-Complex"), new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Key1", "Value1"), new KeyValuePair<string, string>("Key2", "Value2") })));

                Assert.NotNull(service.Event("Event", "DO-Simple"));
                Assert.Equal("42", (string)service.Event("Event", "DO-Scalar").Body["Value"]);
                Assert.Equal(new Dictionary<string, string> { ["Key1"] = "Value1", ["Key2"] = "Value2" }, Pairs(service.Event("Event", "DO-Complex")));
                Assert.Equal("local-api-key", service.Event("Event", "DO-Complex").ApiKey);
            }
        }

        [Fact]
        public void WithStateOffOnlyPrivilegedEventsAreSent()
        {
            using (var service = new TelemetryService(privilegedTag: "DO-Privileged"))
            {
                var telemetry = service.Router.Get<ITelemetry>();
                Assert.False(telemetry.Send(new ComplexEvent(new EventTag("DO-Plain"), new List<KeyValuePair<string, string>>())));
                Assert.True(telemetry.Send(new SimpleEvent(new EventTag("DO-Privileged"))));

                Assert.NotNull(service.Event("Event", "DO-Privileged"));
                Assert.DoesNotContain(service.Backend.Received, received => (string)received.Body["Tag"] == "DO-Plain");
            }
        }

        [Fact]
        public void FileAndFolderEventsUploadTheirFiles()
        {
            using (var service = new TelemetryService())
            {
                var logs = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TelemetryLogs-" + Guid.NewGuid().ToString("N"))).FullName;
                File.WriteAllText(Path.Combine(logs, "a.log"), "first log");
                Directory.CreateDirectory(Path.Combine(logs, "sub"));
                File.WriteAllText(Path.Combine(logs, "sub", "b.log"), "second log");
                var data = new List<SerializableKeyValuePair<string, string>> { new SerializableKeyValuePair<string, string>("Reason", "Test") };
                var telemetry = service.Router.Get<ITelemetry>();
                service.Router.Get<ISettings>().SetValue(State, true);

                Assert.True(telemetry.Send(new FileEvent(Path.Combine(logs, "a.log"), data)));
                Assert.True(telemetry.Send(new FolderEvent(logs, data)));

                var file = service.Backend.WaitFor(received => received.Path == "v1/logfiles" && received.Body["Folder"].Type == JTokenType.Null, TimeSpan.FromSeconds(20));
                Assert.Equal("first log", File.ReadAllText(file.SavedFile));
                Assert.Equal("Test", Pairs(file)["Reason"]);
                var inFolder = service.Backend.WaitFor(received => (string)received.Body["FileName"] == "sub/b.log", TimeSpan.FromSeconds(20));
                Assert.Equal(Path.GetFileName(logs), (string)inFolder.Body["Folder"]);
                Assert.Equal("second log", File.ReadAllText(inFolder.SavedFile));
                Directory.Delete(logs, true);
            }
        }

        [Fact]
        public void HeartbeatIsSentWhateverTheState()
        {
            using (var service = new TelemetryService())
            {
                Assert.True(service.Router.Get<ITelemetry>().SendHeartbeatEvent());
                Assert.NotNull(service.Event("Heartbeat"));
            }
        }

        [Fact]
        public void TurningStateOnNotifiesOnEnableAndTurningItOffDoesNot()
        {
            using (var service = new TelemetryService())
            {
                var settings = service.Router.Get<ISettings>();
                settings.SetValue(State, true);
                // Monitor, subscribed to OnEnable, reports the install features on it.
                Assert.NotNull(service.Event("Event", "ModularDep"));
                settings.SetValue(State, false);

                var onEnable = "Received notification " + TelemetryEvent.OnEnable;
                Assert.Single(Regex.Matches(service.ServiceLog, Regex.Escape(onEnable)).Cast<Match>());
            }
        }
    }
}
