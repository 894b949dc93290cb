using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MaxxAudioAPOShellFactory.Controller;
using MaxxAudioCommon;
using PlaTelemetryBackend;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using AudioPlugin = Torritix.Enterprise.Client.Framework.Plugin<Torritix.Optimizer.Plugin.Audio.Audio>;
using TorritixOptimizerCommon;
using Xunit;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// The service with the Audio plugin over the driver stand-in, started once for the tests, with
    /// a registry of this test assembly's own (the service's registry values are machine-wide).
    /// </summary>
    public sealed class AudioService : IDisposable
    {
        static AudioService()
        {
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AudioTests-" + Guid.NewGuid().ToString("N")));
        }

        public AudioService()
        {
            Service = new ServiceFixture();
            Backend = new TelemetryBackend(0, Path.Combine(Service.DataFolder, "Backend"));
            Backend.Start();
            var environment = Directory.CreateDirectory(Path.Combine(Service.DataFolder, "TorritixOptimizer", "Environment")).FullName;
            foreach (var shipped in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment"), "*.cfg"))
            {
                var cfg = XDocument.Load(shipped);
                cfg.Root.Element("EndpointUrl").Value = Backend.BaseUrl;
                cfg.Save(Path.Combine(environment, Path.GetFileName(shipped)));
            }
            Service.Start();
        }

        public ServiceFixture Service { get; }

        public TelemetryBackend Backend { get; }

        public void Dispose()
        {
            Service.Stop();
            Backend.Dispose();
            Service.Dispose();
        }
    }

    /// <summary>
    /// Each test calls the Audio plugin through the service's command router and plays the driver's
    /// side on the stand-in; what a test changes on the driver it sets back.
    /// </summary>
    public sealed class AudioTests : IClassFixture<AudioService>
    {
        private readonly AudioService _Service;

        public AudioTests(AudioService service)
        {
            _Service = service;
        }

        private IPluginCommandRouter Router => _Service.Service.CommandRouter;

        private static double Driver(MADevID parameter) => MaxxAudioDevice.GetParameter(parameter, out double value) ? value : double.NaN;

        private ConnectionContext Connect() => Router.Get<IClientAnnunciator>().RegisterClient(new ClientDescriptor(new ClientInfo("AudioTests", new Version(1, 0))));

        private static List<ChangedSettings> Changes(ConnectionContext connection) => ClientAnnunciatorPlugin.Instance.Receive(connection).OfType<SettingsChangedMessage>().SelectMany(message => message.ChangedSettings).ToList();

        [Fact]
        public void SettingsAreListedSetAndReadBackThroughTheDriver()
        {
            var settings = Router.Get<ISettings>();
            var proxied = new Dictionary<string, MADevID>
            {
                { "Audio3D", MADevID.kAudio3DEffect }, { "AutoMute", MADevID.kAutomuteEnabled }, { "RemoveMyBackgroundNoise", MADevID.kSupeNCMIC },
                { "RemoveOthersBackgroundNoise", MADevID.kSupeNCSpeaker }, { "VoiceQualityMonitoring", MADevID.kVoiceQualityMonitoring }, { "DynamicVolume", MADevID.kDynamicLoudness },
            };
            var listed = settings.GetItemList("IAudio.*").Select(item => item.Name.Invariant.ToString()).ToList();
            Assert.Subset(new HashSet<string>(listed), new HashSet<string>(proxied.Keys.Concat(new[] { "VoiceIsolation", "Environment", "State", "VoIPTelemetryMinutes", "VoiceMonitoringMinutes" }).Select(name => "IAudio." + name)));

            foreach (var setting in proxied)
            {
                Assert.True(settings.SetValue("IAudio." + setting.Key, true).IsSucceeded());
                Assert.Equal((true, 1d), (settings.GetValue("IAudio." + setting.Key), Driver(setting.Value)));
                settings.SetValue("IAudio." + setting.Key, false);
            }
            Assert.True(settings.SetValue("IAudio.Environment", "NoisyOffice").IsSucceeded());
            Assert.Equal(("NoisyOffice", (double)DOEnvironmentProfile.NoisyOffice), (settings.GetValue("IAudio.Environment"), Driver(MADevID.kCurrentEnvProfile)));

            // With audio off the driver is told, and the other settings refuse changes.
            Assert.True(settings.SetValue("IAudio.State", false).IsSucceeded());
            Assert.Equal(0d, Driver(MADevID.kAudioEnabled));
            Assert.False(settings.SetValue("IAudio.AutoMute", true).IsSucceeded());
            Assert.True(settings.SetValue("IAudio.State", true).IsSucceeded());
        }

        [Fact]
        public void LockingStateLocksItOnTheDriverAndTellsTheClients()
        {
            var settings = Router.Get<ISettings>();
            var connection = Connect();
            try
            {
                Assert.True(settings.SetMetadata("IAudio.State", new SettingsBaseItemMetadata(isLocked: true)).IsSucceeded());
                Assert.Equal(1d, Driver(MADevID.kLockAudioEnabled));

                // The environment add-on sends the new metadata to the clients off the settings thread.
                var changed = new List<ChangedMetadata>();
                for (int wait = 0; changed.Count == 0 && wait < 50; wait++)
                {
                    Thread.Sleep(100);
                    changed.AddRange(ClientAnnunciatorPlugin.Instance.Receive(connection).OfType<MetadataChangedMessage>().SelectMany(message => message.ChangedMetadata));
                }
                var state = Assert.Single(changed);
                Assert.Equal(("State", true), (state.Name.LastPart, state.NewMetadata.IsLocked));
            }
            finally
            {
                settings.SetMetadata("IAudio.State", new SettingsBaseItemMetadata(isLocked: false));
            }
            Assert.Equal(0d, Driver(MADevID.kLockAudioEnabled));
        }

        [Fact]
        public void FeaturesVersionAndDriverCurrencyFollowTheDriver()
        {
            var audio = Router.Get<IAudio>();
            Assert.Equal(PluginState.Busy, audio.GetPluginState().State);
            Assert.Equal(new Version(13, 0, 0, 0), audio.GetMAVersion());
            Assert.Equal(new[] { "AutoMute", "Audio3DOverSpeaker", "NNRcapture", "NNRrender" }, audio.GetAudioSupportedFeaturesList());
            Assert.True(audio.IsAudioDriverCurrent());

            MaxxAudioDevice.SetParameter(MADevID.kIsSupportedSupeNCSpeaker, 0);
            try
            {
                Assert.Equal(new[] { "AutoMute", "Audio3DOverSpeaker", "NNRcapture" }, audio.GetAudioSupportedFeaturesList());
                Assert.False(audio.IsAudioDriverCurrent());
            }
            finally
            {
                MaxxAudioDevice.SetParameter(MADevID.kIsSupportedSupeNCSpeaker, 1);
            }
        }

        [Fact]
        public void EnrollmentKeepsOnlyAVerifiedSignatureAndGatesVoiceIsolation()
        {
            var audio = Router.Get<IAudio>();
            var settings = Router.Get<ISettings>();
            var microphone = audio.UnEnrolledDeviceInfoList().Single();
            Assert.False(settings.SetValue("IAudio.VoiceIsolation", true).IsSucceeded());

            MaxxAudioDevice.RecordingResult = EnrollmentValidationStatus.FinalVerificationFailed;
            try
            {
                Assert.True(audio.SetEnrollmentDeviceInfo(microphone));
                Assert.Equal(EnrollmentResult.FinalVerificationFailed, audio.GetEnrollmentFinalResult());
                Assert.Empty(audio.EnrolledDeviceInfoList());
            }
            finally
            {
                MaxxAudioDevice.RecordingResult = EnrollmentValidationStatus.VerificationSuccessful;
            }

            microphone.SignatureDate = new DateTime(2024, 5, 6, 7, 8, 9);
            Assert.True(audio.SetEnrollmentDeviceInfo(microphone));
            Assert.Equal(EnrollmentResult.VerificationSuccessful, audio.GetEnrollmentFinalResult());
            var enrolled = audio.EnrolledDeviceInfoList().Single();
            Assert.Equal((microphone.EndpointId, microphone.EndpointLongName, microphone.SignatureDate), (enrolled.EndpointId, enrolled.EndpointLongName, enrolled.SignatureDate));
            Assert.Empty(audio.UnEnrolledDeviceInfoList());
            Assert.True(settings.SetValue("IAudio.VoiceIsolation", true).IsSucceeded());

            // Deleting the last signature turns voice isolation off, which the clients are told.
            var connection = Connect();
            Assert.True(audio.DeleteEnrollmentDeviceInfo(enrolled));
            Assert.Equal(false, settings.GetValue("IAudio.VoiceIsolation"));
            var change = Changes(connection).Single();
            Assert.Equal(("IAudio.VoiceIsolation", (object)true, (object)false), ((string)change.Name, change.OldValue, change.NewValue));
            Assert.Equal(microphone.EndpointId, audio.UnEnrolledDeviceInfoList().Single().EndpointId);
        }

        [Fact]
        public void SoloModeRecordingStopsAfterItsDurationWithTheDriversResult()
        {
            var audio = Router.Get<IAudio>();
            Assert.True(audio.StartSoloModeRecording((EnrollmentStep)1, TimeSpan.FromSeconds(1)));
            Assert.True(audio.IsSoloModeRecording());
            Assert.Equal(EnrollmentResult.InvalidAndRetry, audio.GetSoloModeRecordingResult());
            // The result comes in from the driver's callback just after the recording ends.
            for (int wait = 0; (audio.IsSoloModeRecording() || audio.GetSoloModeRecordingResult() == EnrollmentResult.InvalidAndRetry) && wait < 50; wait++)
            {
                Thread.Sleep(100);
            }
            Assert.False(audio.IsSoloModeRecording());
            Assert.Equal(EnrollmentResult.VerificationSuccessful, audio.GetSoloModeRecordingResult());

            Assert.True(audio.StartSoloModeRecording((EnrollmentStep)2, TimeSpan.FromMinutes(1)));
            Assert.True(audio.StopSoloModeRecording((EnrollmentStep)2));
            Assert.False(audio.IsSoloModeRecording());
        }

        [Fact]
        public void DriverChangesDriveTheVoiceQualityOverlayAndTheNoiseRider()
        {
            var toast = Router.Get<IToast>();
            var connection = Connect();
            Func<IEnumerable<ToastNotificationModel>> shown = () => toast.GetList().Where(item => item.ContractName == "IAudio");

            MaxxAudioDevice.Raise(DOAPIValueType.VoiceMonitor_OverlayStyle, DO_VoiceQualityMonitor_OverlayStyle.Option);
            var overlay = shown().Single();
            Assert.Equal(("VoiceQualityMonitoringOption", true), (overlay.FriendlyName, overlay.IsOverlayDialog));
            // The user's Yes turns the driver's monitoring prompts off.
            Assert.True(toast.ActionTriggered(new ActionInfo { ContractName = "IAudio", FriendlyName = overlay.FriendlyName, ToastId = overlay.Id, Action = "Yes" }));
            Assert.Equal((double)DO_VoiceQualityMonitor_NotifyingState.Disable, Driver(MADevID.kSetVoiceQualityState));

            // A call (given from outside) that ends takes the overlay away and tells the clients the
            // voice settings; the dynamic-volume session's end shows its toast.
            MaxxAudioDevice.Raise(DOAPIValueType.VoiceMonitor_OverlayStyle, DO_VoiceQualityMonitor_OverlayStyle.Default);
            Assert.Equal("VoiceQualityMonitoring", shown().Single().FriendlyName);
            _Service.Service.Device("MaxxAudio", "set kIsCapturingStream 1");
            _Service.Service.Device("MaxxAudio", "set kIsCapturingStream 0");
            for (int wait = 0; wait < 50 && shown().Any(); wait++)
            {
                Thread.Sleep(100);
            }
            Assert.Empty(shown());
            MaxxAudioDevice.Raise(DOAPIValueType.DVoipCallSessionEnded, null);
            Assert.Equal(("AudioDynamicVolume", false), (shown().Single().FriendlyName, shown().Single().IsOverlayDialog));
            toast.RemoveByContractName("IAudio");

            // The noise rider tells the clients when dynamic volume becomes only partly available,
            // also after the driver has reported it uninitialized.
            foreach (var state in new[] { DynamicVolumeEnabledState.DynamicVolumePartiallyEnabled, DynamicVolumeEnabledState.DynamicVolumeFullyEnabled, DynamicVolumeEnabledState.DynamicVolumeUnInitialized, DynamicVolumeEnabledState.DynamicVolumeFullyEnabled })
            {
                MaxxAudioDevice.SetParameter(MADevID.kIsDynamicLoudnessCanBeEnabled, (double)state);
            }
            var changes = Changes(connection).Select(change => ((string)change.Name, change.OldValue, change.NewValue));
            Assert.Equal(new (string, object, object)[]
            {
                ("IAudio.VoiceQualityMonitoring", false, false),
                ("IAudio.VoiceIsolation", false, false),
                ("IAudio.IsDynamicVolumeCanBeEnabled", DynamicVolumeEnabledState.DynamicVolumeFullyEnabled, DynamicVolumeEnabledState.DynamicVolumePartiallyEnabled),
                ("IAudio.IsDynamicVolumeCanBeEnabled", DynamicVolumeEnabledState.DynamicVolumePartiallyEnabled, DynamicVolumeEnabledState.DynamicVolumeFullyEnabled),
                ("IAudio.IsDynamicVolumeCanBeEnabled", DynamicVolumeEnabledState.DynamicVolumeFullyEnabled, DynamicVolumeEnabledState.DynamicVolumeUnInitialized),
                ("IAudio.IsDynamicVolumeCanBeEnabled", DynamicVolumeEnabledState.DynamicVolumeUnInitialized, DynamicVolumeEnabledState.DynamicVolumeFullyEnabled),
            }, changes);
        }

        [Fact]
        public void CountedMinutesGoToTelemetryAndGainsWhenTheDayIntervalFallsDue()
        {
            var settings = Router.Get<ISettings>();
            settings.SetValue("ITelemetry.State", true);
            settings.SetValue("IAudio.VoIPTelemetryMinutes", 90);
            settings.SetValue("IAudio.VoiceMonitoringMinutes", 7);

            // The day interval's event (TelemetryHelper's TelemetryIntervalDay, 1) falls due now.
            AudioPlugin.Instance.Scheduler.RegisterOneTimeEvent(1, DateTime.Now);
            Func<string, Dictionary<string, string>> sent = key => _Service.Backend.WaitFor(received => received.Path == "v1/events" && (string)received.Body["Tag"] == "DO-AudioTelemetry" && received.Body["Pairs"].Any(pair => (string)pair["Key"] == key), TimeSpan.FromSeconds(20))
                .Body["Pairs"].ToDictionary(pair => (string)pair["Key"], pair => (string)pair["Value"]);
            Assert.Equal("90", sent("AudioFilteredNoiseMinutes")["AudioFilteredNoiseMinutes"]);
            Assert.Equal("7", sent("AudioVoiceMonitoringMinutes")["AudioVoiceMonitoringMinutes"]);
            Assert.Equal(TimeSpan.FromMinutes(90), Router.Get<IGains>().GetCumulativeGains().OfType<AudioResultItem>().Single().SumOfNoiseFilteringTime);
            Assert.Equal(0, settings.GetValue("IAudio.VoIPTelemetryMinutes"));
        }
    }
}
