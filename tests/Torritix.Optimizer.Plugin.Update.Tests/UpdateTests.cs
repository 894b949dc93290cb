using System;
using System.IO;
using System.Linq;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.AutoUpdate.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Update;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Scheduler;
using UpdatePlugin = Torritix.Enterprise.Client.Framework.Plugin<Torritix.Optimizer.Plugin.Update.Update>;
using Xunit;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// Each test calls the Update plugin through the service's command router once the product's
    /// first check has found the stand-in's update; a test that uses the update up checks again.
    /// </summary>
    public sealed class UpdateTests : IClassFixture<UpdateService>
    {
        private readonly UpdateService _Service;

        public UpdateTests(UpdateService service)
        {
            _Service = service;
        }

        private IUpdate Update => _Service.Service.CommandRouter.Get<IUpdate>();

        private string Log => _Service.Service.ServiceLog;

        /// <summary>What the service logged of the plugin's toasts from the log's position on.</summary>
        private string Toasts(int from) => string.Join("|", Log.Substring(from).Split('\n').Where(line => line.Contains("Toast toast IUpdate/UpdateNotification")).Select(line => line.Substring(line.IndexOf('"'))));

        /// <summary>Has the auto-update plugin check again, as the poll does.</summary>
        private void CheckAgain()
        {
            ((IAutoUpdate)AgentInstance.Current.FindPluginByType(typeof(IAutoUpdate))).RaiseTrigger(StateTrigger.CheckForUpdateRequested);
            Assert.True(UpdateService.Until(() => Update.IsUpdateAvailable(), 30));
        }

        [Fact]
        public void TheServersSignedManifestOffersTheUpdateUnlessDeferred()
        {
            Assert.EndsWith("/Optimizer/Update/Torritix.Optimizer.UpdatePluginManifest.dll", _Service.Server.Requests.First());
            Assert.True(_Service.Sent("UpdateAvailable"));
            Assert.Contains("Toast toast IUpdate/UpdateNotification (GenericActionCenterTemplate): \"Toast_Updates_Available\" \"\" [Toast_Updates_Button1=UpdateNow]", Log);

            Update.SetDeferredInstallation(true);
            Assert.False(Update.IsUpdateAvailable());
            Update.SetDeferredInstallation(false);
            Assert.True(Update.IsUpdateAvailable());
        }

        [Fact]
        public void DownloadAndInstallRefusesATamperedPackageAndRunsTheSignedOne()
        {
            var package = Path.Combine(_Service.ServerFolder, "TorritixOptimizerSetup.exe");
            var signed = File.ReadAllBytes(package);
            var tampered = (byte[])signed.Clone();
            tampered[0x200] ^= 1;
            File.WriteAllBytes(package, tampered);
            var from = Log.Length;
            try
            {
                Assert.True(Update.StartDownloadAndInstallUpdate());
                Assert.True(_Service.Sent("Download"));
            }
            finally
            {
                File.WriteAllBytes(package, signed);
            }
            // The refused update stays available for another try; nothing was validated or run.
            Assert.True(UpdateService.Until(() => Update.IsUpdateAvailable(), 10));
            Assert.Equal("\"Toast_Updates_InProgress\" \"\" []|\"Toast_Updates_Failure\" \"\" []", Toasts(from));
            Assert.DoesNotContain("Status DownValidated", File.ReadAllText(Path.Combine(_Service.Service.DataFolder, "TorritixOptimizer", "Logs", "TorritixOptimizer.Agent.log")));

            from = Log.Length;
            Assert.True(Update.StartDownloadAndInstallUpdate());
            Assert.True(_Service.Sent("UpdateInstalledPendingReboot"));
            Assert.True(_Service.Sent("DownValidated") && _Service.Sent("UpdateReadyToInstall"));
            Assert.False(Update.IsUpdateAvailable());
            // Asked from the UI, the plugin opens the UI (cmd start in the user's session, which
            // Linux lacks: logged) and the Completed toast has no Launch button.
            Assert.Equal("\"Toast_Updates_InProgress\" \"\" []|\"Toast_Updates_Completed\" \"\" []", Toasts(from));
            Assert.Contains("Failed to launch \\cmd.exe in the user session", Log.Substring(from));
            CheckAgain();
        }

        [Fact]
        public void TheScheduledPollWaitsForAPowerStateThatReads()
        {
            var requests = _Service.Server.Requests.Count;
            var from = Log.Length;
            UpdatePlugin.Instance.Scheduler.RegisterOneTimeEvent(500, DateTime.Now);

            // The poll resets the update's flags, re-registers itself for 30 days and asks the power
            // state, which Linux does not give (kernel32): the rule fails and nothing is polled.
            Assert.True(UpdateService.Until(() => Log.Substring(from).Contains("StartPowerValidationRule:Failed to start the rule engine which checks for power level to reached  20 %"), 30));
            Assert.False(Update.IsUpdateAvailable());
            Assert.Equal(requests, _Service.Server.Requests.Count);
            var next = UpdatePlugin.Instance.Scheduler.GetEvents().Single(scheduled => scheduled.EventID == (EventID)500).ExactTime.Value;
            Assert.InRange(next, DateTime.Now.AddMinutes(43199), DateTime.Now.AddMinutes(43200));
            CheckAgain();
        }
    }

    /// <summary>The headless policy turns the plugin off for good: it never registers for updates.</summary>
    public sealed class HeadlessUpdateTests : IClassFixture<HeadlessUpdateService>
    {
        private readonly HeadlessUpdateService _Service;

        public HeadlessUpdateTests(HeadlessUpdateService service)
        {
            _Service = service;
        }

        [Fact]
        public void TheHeadlessPolicyDisablesAndLocksTheState()
        {
            var settings = _Service.Service.CommandRouter.Get<ISettings>();
            Assert.Equal(false, settings.GetValue("IUpdate.State"));
            Assert.True(settings.GetItem("IUpdate.State").Metadata.IsLocked);
            Assert.Throws<PropertyLockedException>(() => settings.SetValue("IUpdate.State", true));
            Assert.False(_Service.Service.CommandRouter.Get<IUpdate>().StartDownloadAndInstallUpdate());
            Assert.False(((IAutoUpdate)AgentInstance.Current.FindPluginByType(typeof(IAutoUpdate))).EnableTriggeredStates);
        }
    }
}
