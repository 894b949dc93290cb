using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using PowerDevice;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Optimizer.Plugin.SystemPowerConfiguration;
using Xunit;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// Each test calls the plugins through the service's command router and plays the hardware's
    /// side on the BIOS stand-ins; what a test changes there it sets back.
    /// </summary>
    public sealed class PowerTests : IClassFixture<PowerService>
    {
        private const string Spc = "ISystemPowerConfiguration.";
        private readonly PowerService _Service;

        public PowerTests(PowerService service)
        {
            _Service = service;
        }

        private IPluginCommandRouter Router => _Service.Service.CommandRouter;

        private ISettings Settings => Router.Get<ISettings>();

        private ISystemPowerConfiguration Spcs => Router.Get<ISystemPowerConfiguration>();

        private static TimeSetting Time(int hours, MinutesEnum minutes) => new TimeSetting(hours, minutes);

        [Fact]
        public void PrivacyCapabilitiesAndHardwareStateComeFromTheBios()
        {
            var privacy = Router.Get<IPrivacy>();
            Assert.Equal((true, true, true), (privacy.IsCameraOrMicrophonePrivacySupported(), privacy.IsSafeScreenSupported(), privacy.IsSetSafeScreenSupported()));
            Assert.Equal(new[] { PrivacyCapabilities.Camera, PrivacyCapabilities.Microphone, PrivacyCapabilities.SafeScreen, PrivacyCapabilities.SafeScreenSettable }, privacy.GetCapabilities().ToArray());

            BiosIntfAgent.SetAttribute("MicrophonePrivacy", null);
            BiosIntfAgent.SetAttribute("SafeScreenControl", null);
            BiosIntfAgent.SetAttribute("CameraPrivacy", "Enabled");
            try
            {
                Assert.False(privacy.IsSetSafeScreenSupported());
                Assert.Equal(new[] { PrivacyCapabilities.Camera, PrivacyCapabilities.SafeScreen }, privacy.GetCapabilities().ToArray());
                Assert.Equal((true, true), (Settings.GetValue("IPrivacy.CameraShutter"), Settings.GetValue("IPrivacy.MicrophoneStatus")));
            }
            finally
            {
                BiosIntfAgent.SetAttribute("MicrophonePrivacy", "Disabled");
                BiosIntfAgent.SetAttribute("SafeScreenControl", "Enabled");
                BiosIntfAgent.SetAttribute("CameraPrivacy", "Disabled");
                Router.Get<IToast>().RemoveByContractName("IPrivacy");
            }
        }

        [Fact]
        public void ACameraShutterClosedFromOutsideIsABiosAlertThatPrivacyShowsAsItsOverlay()
        {
            var toast = Router.Get<IToast>();
            _Service.Service.Device("Bios", "set CameraPrivacy Enabled");
            try
            {
                for (int wait = 0; wait < 50 && !toast.GetList().Any(item => item.ContractName == "IPrivacy" && item.FriendlyName == "Privacy_CameraLocked" && item.IsOverlayDialog); wait++)
                {
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Contains(toast.GetList(), item => item.ContractName == "IPrivacy" && item.FriendlyName == "Privacy_CameraLocked" && item.IsOverlayDialog);
            }
            finally
            {
                BiosIntfAgent.SetAttribute("CameraPrivacy", "Disabled");
                toast.RemoveByContractName("IPrivacy");
            }
        }

        [Fact]
        public void APrivacyAlertShowsItsOverlayAndSendsTelemetryUnlessItsNotificationsAreOff()
        {
            var toast = Router.Get<IToast>();
            Func<string, ToastNotificationModel> shown = name => toast.GetList().SingleOrDefault(item => item.ContractName == "IPrivacy" && item.FriendlyName == name);
            Settings.SetValue("ITelemetry.State", true);

            Router.NotifyAll(BiosAlertEvent.OnEvent, nameof(PrivacyStatusAlertType.Privacy_MicLocked), new List<NotificationArgument>());
            Assert.True(shown("Privacy_MicLocked").IsOverlayDialog);
            Assert.NotNull(_Service.Backend.WaitFor(received => received.Path == "v1/events" && (string)received.Body["Tag"] == "DO-Toast-Privacy_MicLocked", TimeSpan.FromSeconds(20)));

            // The setting turns both camera toasts off by their friendly names, and on again.
            Assert.True(Settings.SetValue("IPrivacy.CameraPrivacyNotifications", false).IsSucceeded());
            Assert.Equal(new[] { "Privacy_CameraLocked", "Privacy_CameraUnlocked" }, toast.GetAllDisabledFriendlyNameByContractName("IPrivacy").OrderBy(name => name));
            Router.NotifyAll(BiosAlertEvent.OnEvent, nameof(PrivacyStatusAlertType.Privacy_CameraUnlocked), new List<NotificationArgument>());
            Assert.Null(shown("Privacy_CameraUnlocked"));
            Assert.True(Settings.SetValue("IPrivacy.CameraPrivacyNotifications", true).IsSucceeded());
            Assert.Empty(toast.GetAllDisabledFriendlyNameByContractName("IPrivacy"));
            toast.RemoveByContractName("IPrivacy");
        }

        [Fact]
        public void TheProxiedSettingsAreSetAndReadBackThroughPowerManagementAndNotifyUsttStateChanged()
        {
            var listed = Settings.GetItemList(Spc + "*").Select(item => (string)item.Name.Invariant);
            Assert.Subset(new HashSet<string>(listed), new HashSet<string>(new[] { "PeakShiftState", "PeakShiftBatteryThreshold", "ThermalMode", "ChargingMode", "AdvancedChargeState" }.Select(name => Spc + name)));
            var subscriber = new Subscriber();
            _Service.Events.RegisterIncluding(subscriber, SystemPowerConfigurationEvent.USTTStateChanged);
            try
            {
                Assert.True(Settings.SetValue(Spc + "PeakShiftState", true).IsSucceeded());
                Assert.True(Settings.SetValue(Spc + "PeakShiftBatteryThreshold", 40).IsSucceeded());
                Assert.False(Settings.SetValue(Spc + "PeakShiftBatteryThreshold", 101).IsSucceeded());
                Assert.True(Settings.SetValue(Spc + "ThermalMode", "BatteryOptimized").IsSucceeded());
                Assert.Equal((true, 40, (byte)0x02), (PowerBios.PeakShiftEnabled, PowerBios.PeakShiftThreshold, PowerBios.ThermalMode));
                Assert.Equal(new object[] { true, 40, ThermalModeEnum.BatteryOptimized }, new[] { "PeakShiftState", "PeakShiftBatteryThreshold", "ThermalMode" }.Select(name => Settings.GetValue(Spc + name)));
                Assert.Equal(new object[] { true, 40, "BatteryOptimized" }, subscriber.Received.Take(3).Select(value => value is ThermalModeEnum ? value.ToString() : value));

                Assert.True(Settings.SetValue(Spc + "ChargingMode", "Std").IsSucceeded());
                Assert.Equal((ChargeMode.Standard, (object)BatteryChargeMode.Std), (PowerBios.ChargeMode, Settings.GetValue(Spc + "ChargingMode")));

                // Advanced charge takes the charging over: the charging mode then refuses changes.
                Assert.True(Settings.SetValue(Spc + "AdvancedChargeState", true).IsSucceeded());
                Assert.Equal((true, (object)true, (object)BatteryChargeMode.AdvancedCharge), (PowerBios.AdvancedChargeEnabled, Settings.GetValue(Spc + "AdvancedChargeState"), Settings.GetValue(Spc + "ChargingMode")));
                Assert.False(Settings.SetValue(Spc + "ChargingMode", "Expr").IsSucceeded());
                Assert.True(Settings.SetValue(Spc + "AdvancedChargeState", false).IsSucceeded());
            }
            finally
            {
                _Service.Events.Unregister(subscriber);
                PowerBios.PeakShiftEnabled = false;
                PowerBios.ThermalMode = 0x01;
                PowerBios.ChargeMode = ChargeMode.Adaptive;
                PowerBios.AdvancedChargeEnabled = false;
            }
        }

        [Fact]
        public void BatteryInfoAndCustomChargeFollowTheBattery()
        {
            var battery = Spcs.GetBatteryInfo();
            Assert.Equal((BatteryHealthState.Good, BatteryChargeMode.Adaptive, BatteryChargeModeModifyFlag.Modifyable, "ExpressCharge"), (battery.Health, battery.CurrentChargeMode, battery.ChargeModeModifyState, battery.Type));
            Assert.Equal((BatteryChargeStatusEnum.Charging, 27, 80, true), (battery.ChargingStatus, battery.ChargeRate, battery.ChargeLevel, battery.IsPluggedIn));
            Assert.Equal(new[] { BatteryChargeMode.Std, BatteryChargeMode.Expr, BatteryChargeMode.Ac, BatteryChargeMode.Adaptive, BatteryChargeMode.Custom }, battery.AvailableChargeModes.ToArray());

            Assert.Equal(ErrorEnum.Success, Spcs.SetBatteryCustomChargeMode(new CustomChargeModeSettings(60, 80, 50, 100, 1)));
            Assert.Equal((ChargeMode.Custom, 60, 80), (PowerBios.ChargeMode, PowerBios.CustomStart, PowerBios.CustomStop));
            Assert.Equal(ErrorEnum.DPMChargeModeNotSupported, Spcs.SetBatteryCustomChargeMode(new CustomChargeModeSettings(80, 80, 50, 100, 1)));
            Assert.Equal(ErrorEnum.TorritixBiosError, Spcs.SetBatteryCustomChargeMode(new CustomChargeModeSettings(78, 80, 50, 100, 1)));

            // A battery past its warranty loses charge-mode control; an empty slot has unknown health.
            PowerBios.Batteries[0].WarrantyDepleted = true;
            PowerBios.Batteries.Add(new Battery { Slot = 2, Present = false });
            try
            {
                var all = Spcs.GetAllBatteryInfo();
                Assert.Equal((BatteryChargeMode.NotProvided, 0, "Standard", BatteryHealthState.Unknown), (all[0].CurrentChargeMode, all[0].AvailableChargeModes.Count, all[0].Type, all[1].Health));
            }
            finally
            {
                PowerBios.Batteries[0].WarrantyDepleted = false;
                PowerBios.Batteries.RemoveAt(1);
                PowerBios.ChargeMode = ChargeMode.Adaptive;
                PowerBios.CustomStart = 50;
                PowerBios.CustomStop = 90;
            }
        }

        [Fact]
        public void PeakShiftAndAdvancedChargeSchedulesAreSetAndReadBack()
        {
            var peakShift = Spcs.GetPeakShiftInformation();
            Assert.Equal((ErrorEnum.Success, 7, 15, 100), (peakShift.Error, peakShift.DailySettings.Count, peakShift.LowerThreshold, peakShift.UpperThreshold));
            var monday = peakShift.DailySettings[DayOfWeek.Monday];
            (monday.StartTime, monday.EndTime, monday.ChargeTime) = (Time(17, MinutesEnum.Zero), Time(20, MinutesEnum.Thirty), Time(22, MinutesEnum.Zero));
            Assert.Equal(ErrorEnum.Success, Spcs.SetPeakShiftInformation(peakShift));
            var day = PowerBios.PeakShiftSchedule[DayOfWeek.Monday];
            Assert.Equal((TimeSpan.FromHours(17), TimeSpan.FromHours(20.5), TimeSpan.FromHours(22)), (day.Start, day.End, day.Charge));

            // Advanced charge keeps a start and a work period; a period past midnight ends the next morning.
            var advancedCharge = Spcs.GetAdvancedChargeInformation();
            Assert.Equal(7, advancedCharge.DailySettings.Count);
            (advancedCharge.DailySettings[DayOfWeek.Monday].StartTime, advancedCharge.DailySettings[DayOfWeek.Monday].EndTime) = (TimeSpan.FromHours(22), TimeSpan.FromHours(6.25));
            Assert.Equal(ErrorEnum.Success, Spcs.SetAdvancedChargeInformation(advancedCharge));
            var advancedDay = PowerBios.AdvancedChargeSchedule[DayOfWeek.Monday];
            Assert.Equal((TimeSpan.FromHours(22), TimeSpan.FromHours(8.25)), (advancedDay.Begin, advancedDay.WorkPeriod));
            Assert.Equal(TimeSpan.FromHours(6.25), Spcs.GetAdvancedChargeInformation().DailySettings[DayOfWeek.Monday].EndTime);
            advancedCharge.DailySettings[DayOfWeek.Tuesday].EndTime = TimeSpan.FromHours(6.1);
            Assert.Equal(ErrorEnum.DPMChargeModeNotSupported, Spcs.SetAdvancedChargeInformation(advancedCharge));

            PowerBios.PeakShiftSchedule[DayOfWeek.Monday] = new PeakShiftDay();
            PowerBios.AdvancedChargeSchedule[DayOfWeek.Monday] = new AdvancedChargeDay();
        }

        [Fact]
        public void AFailedFanStopsThermalModeChangesAndBiosAlertsAreHiddenAndRestored()
        {
            Assert.Equal(FanFailureModesEnum.FanOn, Spcs.GetFanFailureMode());
            PowerBios.FanFailed = true;
            try
            {
                Assert.Equal(FanFailureModesEnum.FanFailed, Spcs.GetFanFailureMode());
                Assert.False(Settings.SetValue(Spc + "ThermalMode", "LongRunning").IsSucceeded());
                Assert.Equal(ThermalModeEnum.Unknown, Settings.GetValue(Spc + "ThermalMode"));
            }
            finally
            {
                PowerBios.FanFailed = false;
            }

            Assert.True(Spcs.HideBIOSAlert("BatteryHealth"));
            Assert.Equal(new[] { "BatteryHealth" }, Spcs.GetAllDisabledBIOSAlerts());
            Assert.True(Spcs.RestoreBIOSAlerts(null));
            Assert.Empty(Spcs.GetAllDisabledBIOSAlerts());
        }

        [Fact]
        public void ThePowerManagersPeakShiftPolicyRefusesPeakShiftChanges()
        {
            const string upgradeCodes = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\C4773E999DC44D6468BDF4283F68B7DF";
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{76543210-ba98-fedc-1032-547698badcfe}";
            const string policies = @"SOFTWARE\Policies\Torritix\CommandPowerManager";
            Registry.LocalMachine.CreateSubKey(upgradeCodes).SetValue("0123456789ABCDEF0123456789ABCDEF", string.Empty);
            Registry.LocalMachine.CreateSubKey(uninstall).Close();
            Registry.LocalMachine.CreateSubKey(policies).SetValue("PSFeatureEnablementGroup", "True");
            try
            {
                var refused = (FailResult)Settings.SetValue(Spc + "PeakShiftState", true);
                Assert.Equal((FailCode.GPO, SystemPowerConfiguration.DPMGPOPeakShiftErrorMsg), (refused.FailCode, refused.Reason));
                Assert.Equal(ErrorEnum.GPOPolicyNotSupported, Spcs.SetPeakShiftInformation(Spcs.GetPeakShiftInformation()));
                Assert.False(PowerBios.PeakShiftEnabled);
                // The other settings stay open.
                Assert.True(Settings.SetValue(Spc + "ThermalMode", "OptimizedPerformance").IsSucceeded());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(upgradeCodes);
                Registry.LocalMachine.DeleteSubKeyTree(uninstall);
                Registry.LocalMachine.DeleteSubKeyTree(policies);
            }
        }

        /// <summary>A plugin that takes the USTTStateChanged events' values.</summary>
        private sealed class Subscriber : IContract, IPluginNotificationHandler
        {
            public BlockingCollection<object> Received { get; } = new BlockingCollection<object>();

            public void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
            {
                Received.Add(args.Single(arg => arg.Name == "ThermalMode State").Value);
            }

            public void OnUserAction(ActionInfo actionInfo)
            {
            }

            public PluginStateInfo GetPluginState() => PluginStateInfo.Active;
        }
    }
}
