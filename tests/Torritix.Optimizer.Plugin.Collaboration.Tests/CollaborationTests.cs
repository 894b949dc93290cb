using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Xml.Linq;
using CollaborationTouchpadDevice;
using PlaTelemetryBackend;
using Serialize.Linq.Extensions;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.CollaborationTouchpad;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Xunit;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// The service with the VoIP apps and touchpad plugins, the BIOS stand-in (the touchpad enabled), telemetry
    /// on towards the backend stand-in, and a registry of this test assembly's own.
    /// </summary>
    public sealed class CollaborationService : IDisposable
    {
        static CollaborationService()
        {
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "CollaborationTests-" + Guid.NewGuid().ToString("N")));
        }

        public CollaborationService()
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
            Service.CommandRouter.Get<ISettings>().SetValue("ITelemetry.State", true);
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
    /// The VoIP applications are played by processes of their names (copies of sleep), the user's
    /// touchpad by the device stand-in; each test ends the processes it starts.
    /// </summary>
    public sealed class CollaborationTests : IClassFixture<CollaborationService>
    {
        private readonly CollaborationService _Service;

        public CollaborationTests(CollaborationService service)
        {
            _Service = service;
        }

        private IPluginCommandRouter Router => _Service.Service.CommandRouter;

        private Process Run(string name)
        {
            var path = Path.Combine(_Service.Service.DataFolder, "bin", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path))
            {
                File.Copy("/bin/sleep", path);
            }
            return Process.Start(path, "300");
        }

        private static void End(params Process[] processes)
        {
            foreach (var process in processes.Where(process => !process.HasExited))
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        private static void WaitUntil(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            for (int wait = 0; !condition() && wait < 100; wait++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition(), "The wait at line " + line);
        }

        private bool Sent(string tag, string key, string value) => null != _Service.Backend.WaitFor(received => received.Path == "v1/events" && (string)received.Body["Tag"] == tag
            && received.Body["Pairs"].Any(pair => (string)pair["Key"] == key && (string)pair["Value"] == value), TimeSpan.FromSeconds(20));

        private List<CollaborationEntry> Taps() => Router.Get<IGains>().SelectGainsDataEntry(((Expression<Func<GainsDataEntry, bool>>)(entry => true)).ToExpressionNode())
            .OfType<CollaborationEntry>().Where(entry => entry.MicphoneTapCount + entry.CameraTapCount + entry.ChatTapCount + entry.ScreenShareTapCount > 0).ToList();

        [Fact]
        public void VoipAppsFollowTheApplicationsAndTheButtonsOfTheMeeting()
        {
            var voip = Router.Get<IVoipApps>();
            Assert.True(voip.Initialize());
            WaitUntil(() => voip.GetMeetingState() == MeetingState.Exited);
            Assert.Equal(new[] { VoipAppProvider.Teams, VoipAppProvider.Zoom, VoipAppProvider.Webex }.OrderBy(p => p), voip.GetVoipAppState().Where(app => app.Value == VoipAppState.NotRunning).Select(app => app.Key).OrderBy(p => p));
            Assert.Equal((false, ToggleButtonState.Fail, false), (voip.IsVoipAppsAvailable(), voip.ToggleButton(ButtonID.Camera), voip.SyncUpVoipAppState()));

            var zoom = Run("zoom");
            try
            {
                WaitUntil(() => voip.GetMeetingState() == MeetingState.Idle);
                Assert.Equal((true, VoipAppState.Running), (voip.IsVoipAppsAvailable(), voip.GetVoipAppState()[VoipAppProvider.Zoom]));
                Assert.Empty(voip.SetButtonOn(ButtonID.Camera, true, true));

                var meeting = Run("CptHost");
                WaitUntil(() => voip.GetMeetingState() == MeetingState.Started);
                Assert.True(voip.SetButtonOn(ButtonID.Camera, true, true)[VoipAppProvider.Zoom]);
                Assert.True(voip.GetButtonsState()[ButtonID.Camera].On);
                Assert.Equal(ToggleButtonState.NewStateOff, voip.ToggleButton(ButtonID.Camera));
                Assert.False(voip.GetButtonOn(ButtonID.Camera, true)[VoipAppProvider.Zoom]);
                Assert.True(voip.SyncUpVoipAppState());

                End(meeting);
                WaitUntil(() => voip.GetMeetingState() == MeetingState.Idle);
                Assert.Null(voip.GetButtonsState());
            }
            finally
            {
                End(zoom);
            }
            WaitUntil(() => voip.GetMeetingState() == MeetingState.Exited);
            Assert.True(voip.UnInitialize());
        }

        [Fact]
        public void AMeetingActivatesTheTouchpadWhosePressesReachTheApplicationAndTheGains()
        {
            var voip = Router.Get<IVoipApps>();
            var zoom = Run("zoom");
            var meeting = Run("CptHost");
            try
            {
                // The meeting activates the touchpad; the application's buttons show on it.
                WaitUntil(() => CtpDevice.Status == CtpStatus.Activated && Enumerable.Range(0, 4).All(CtpDevice.IsButtonVisible));
                Assert.Equal(State.Activated, Router.Get<ICollaborationTouchpad>().GetCurrentState());
                Assert.True(Sent("CTP-SessionInfo", "SessionInfo", "Zoom"));

                // A press given from outside turns the application's microphone on, which lights the button.
                _Service.Service.Device("CollaborationTouchpad", "press Microphone");
                WaitUntil(() => voip.GetButtonsState()[ButtonID.Microphone].On);
                WaitUntil(() => CtpDevice.IsButtonLit((int)ButtonID.Microphone));
                Assert.True(Sent("CTP-TapStatus", "MicrophoneTap", "ON"));

                // The meeting's end deactivates the touchpad and sends the meeting's taps to the gains;
                // with the application running without a meeting, the touchpad's discoverability toast shows.
                End(meeting);
                WaitUntil(() => CtpDevice.Status == CtpStatus.DeactivatedNoActiveMeeting);
                Assert.Equal(State.DeactivatedNoActiveMeeting, Router.Get<ICollaborationTouchpad>().GetCurrentState());
                WaitUntil(() => Router.Get<IToast>().GetList().Any(toast => toast.FriendlyName == "CTPDiscoverabilityToast"));
                Assert.False(CtpDevice.Press((int)ButtonID.Camera));
                WaitUntil(() => Taps().Any());
                var taps = Taps().Single();
                Assert.Equal(new[] { 1, 0, 0, 0 }, new[] { taps.MicphoneTapCount, taps.CameraTapCount, taps.ChatTapCount, taps.ScreenShareTapCount });
            }
            finally
            {
                End(zoom, meeting);
            }
        }

        [Fact]
        public void TwoMeetingsAtOnceDeactivateTheTouchpadAndShowTheNotification()
        {
            var voip = Router.Get<IVoipApps>();
            var processes = new[] { Run("zoom"), Run("CptHost") };
            try
            {
                WaitUntil(() => CtpDevice.Status == CtpStatus.Activated);
                processes = processes.Concat(new[] { Run("webex"), Run("atmgr") }).ToArray();
                WaitUntil(() => voip.GetMeetingState() == MeetingState.Multiple);
                WaitUntil(() => CtpDevice.Status == CtpStatus.DeactivatedNoActiveMeeting);
                Assert.Contains(Router.Get<IToast>().GetList(), toast => toast.FriendlyName == "CollaborationTouchPadMultipleVoipCallsNotSupportOverlayNotification");
                // No application is active: only a request to all applications reaches them.
                Assert.Empty(voip.SetButtonOn(ButtonID.Share, true, true));
                Assert.Equal(new[] { VoipAppProvider.Zoom, VoipAppProvider.Webex }.OrderBy(p => p), voip.SetButtonOn(ButtonID.Share, true, false).Keys.OrderBy(p => p));
            }
            finally
            {
                End(processes);
            }
        }

        [Fact]
        public void TheTouchpadReportsItsDeviceAndKeepsItsBrightnessOverARestart()
        {
            var touchpad = Router.Get<ICollaborationTouchpad>();
            Assert.Equal((PluginState.Busy, true, true), (touchpad.GetPluginState().State, touchpad.IsCTPPresent(), touchpad.IsSupportBiDirectionSwipe()));
            Assert.Equal(true, Router.Get<ISettings>().GetValue("ICollaborationTouchpad.DevicePresent"));

            // With automatic brightness the BIOS's light events are on and a level is refused.
            var settings = Router.Get<ISettings>();
            Assert.True(settings.SetValue("ICollaborationTouchpad.AutoBrightness", true).IsSucceeded());
            Assert.True(BiosIntfWrapper.DklEventsEnabled);
            Assert.False(settings.SetValue("ICollaborationTouchpad.BrightnessLevel", "ALS1").IsSucceeded());
            Assert.True(settings.SetValue("ICollaborationTouchpad.AutoBrightness", false).IsSucceeded());
            Assert.True(settings.SetValue("ICollaborationTouchpad.BrightnessLevel", "ALS1").IsSucceeded());
            Assert.Equal((false, 1), (BiosIntfWrapper.DklEventsEnabled, CtpDevice.Brightness));

            // The device forgets its level when opened again; the plugin sets it back.
            _Service.Service.Stop();
            _Service.Service.Start();
            settings = Router.Get<ISettings>();
            Assert.Equal((false, LedBrightnessLevel.ALS1, 1), (settings.GetValue("ICollaborationTouchpad.AutoBrightness"), settings.GetValue("ICollaborationTouchpad.BrightnessLevel"), CtpDevice.Brightness));
        }

        [Fact]
        public void InAMeetingInTheDarkADockChangeOfTheBiosSetsTheSecondLevelAndAnotherAlertTheFirst()
        {
            var settings = Router.Get<ISettings>();
            var zoom = Run("zoom");
            var meeting = Run("CptHost");
            try
            {
                // The BIOS's light events are on while the touchpad is active with automatic brightness.
                WaitUntil(() => CtpDevice.Status == CtpStatus.Activated);
                Assert.True(settings.SetValue("ICollaborationTouchpad.AutoBrightness", true).IsSucceeded());
                _Service.Service.Device("Bios", "set AmbientLight Dark");
                WaitUntil(() => CtpDevice.Brightness == (int)LedBrightnessLevel.ALS2);
                _Service.Service.Device("Bios", "set CameraPrivacy Enabled");
                WaitUntil(() => CtpDevice.Brightness == (int)LedBrightnessLevel.ALS1);
                _Service.Service.Device("Bios", "set StatusChange ENTERING_DOCK");
                WaitUntil(() => CtpDevice.Brightness == (int)LedBrightnessLevel.ALS2);
            }
            finally
            {
                End(zoom, meeting);
                settings.SetValue("ICollaborationTouchpad.AutoBrightness", false);
                _Service.Service.Device("Bios", "set CameraPrivacy Disabled");
                _Service.Service.Device("Bios", "remove StatusChange");
                _Service.Service.Device("Bios", "set AmbientLight Normal");
            }
        }
    }
}
