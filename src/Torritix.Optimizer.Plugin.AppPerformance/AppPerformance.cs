/*
 * Runs the app-performance plugin: it keeps a set of optional tuning features (foreground
 * prioritization, adaptive optimization and performance discharge) started or stopped to match the
 * plugin's settings. On activation it does a one-time cleanup of legacy learning collectors,
 * probes hardware support in the background to hide unsupported settings, and enables everything
 * if the master State setting is on. Enabling always starts monitoring first and only then the
 * feature managers each setting asks for; disabling stops monitoring and then every manager.
 * Setting changes, notifications and DTP data arrive as callbacks and are forwarded to the
 * managers, mostly on thread-pool tasks. After most transitions the plugin state is recomputed
 * between Active and Busy and connected clients are told to refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.AppPerformance;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using Torritix.Optimizer.Plugin.AppPerformance.PerformanceDischarge;
using Torritix.Optimizer.Plugin.AppPerformance.Prestos;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;
using Torritix.Optimizer.Plugin.AppPerformance.PrestosThree;
using Torritix.Optimizer.Plugin.AppPerformance.SystemSnapshot;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;
using ConfigurationHandler = Torritix.Enterprise.Client.Framework.ConfigurationHandler<Torritix.Optimizer.Plugin.AppPerformance.AppPerfConfig>;

namespace Torritix.Optimizer.Plugin.AppPerformance
{
    [PluginInfo("F5F1EA4E-06F2-42B1-B92A-4348C1E9E0EA", "AppPerformance", Version = "1.0",
        Description = "App Performance Plugin.")]
    public sealed class AppPerformance : Plugin<AppPerformance>, IAppPerformance, IDtpCallback
    {
        /// <summary>
        /// Static, so one logger serves every instance of the plugin.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppPerformance));
        /// <summary>
        /// Static and assigned once on first activation; while it is still null,
        /// NotifyClientRefresh sends nothing.
        /// </summary>
        internal static IClientAnnunciator clientAnnunciator;

        /// <summary>
        /// Static set of notification event ids shared by all instances; being a HashSet,
        /// registering an id twice keeps one entry.
        /// </summary>
        private static readonly HashSet<Guid> notifyingList = new HashSet<Guid>
        {
        };

        /// <summary>
        /// True only after EnableAppPerformance has started monitoring and the selected managers;
        /// setting-change handlers check it so a feature toggle cannot start a manager while the
        /// plugin as a whole is off.
        /// </summary>
        private bool _IsEnabledAppPerformance;
        /// <summary>
        /// Set by the first successful retried setting access on this instance; after that, a
        /// PropertyNotFoundException is rethrown at once instead of retried.
        /// </summary>
        private bool _RetryAccessMySettingHadSucceeded;

        [ExcludeFromCodeCoverage]
        public AppPerformance(IAgent agent) : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            // One static settings handler bound to the Settings type.
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true)
            };
        }

        protected override IConfigurationHandler CreateConfigurationHandler()
        {
            return new ConfigurationHandler();
        }

        protected override void OnStart()
        {
            // Binds the persistent settings to their file before the profile stores initialize; a
            // failure here is only logged, so startup goes on.
            PreparePersistentSettingsFile();
            ProfileMetadataStore.Instance.Initialize();
            ProfileStore.Instance.Initialize();
        }

        public void RegisterNotifyingEvent(List<Guid> notifyingEventList)
        {
            // Duplicates are absorbed by the set, so repeated registration is harmless.
            foreach (Guid eventId in notifyingEventList)
            {
                notifyingList.Add(eventId);
            }

            // The whole current set is passed each time, so the subscription always mirrors the
            // set after this change.
            EnableNotifying(NotifyingActivationMode.AlwaysActive,
                new NotifyIncluding(notifyingList));
        }

        public void UnRegisterNotifyingEvent(List<Guid> notifyingEventList)
        {
            // Removing an id that was never registered does nothing.
            foreach (Guid eventId in notifyingEventList)
            {
                notifyingList.Remove(eventId);
            }

            // Re-subscribes with the reduced set; an empty set still calls EnableNotifying, with
            // nothing included.
            EnableNotifying(NotifyingActivationMode.AlwaysActive,
                new NotifyIncluding(notifyingList));
        }

        protected override void OnStop()
        {
            DisableAppPerformance();
        }

        protected override void OnActivate()
        {
            try
            {
                // Subscribed first so changes made during the rest of activation reach the
                // handler; OnDeactivate removes it.
                PluginSettings.ValueChanged += PluginSettings_ValueChanged;
                CleanUpLegacyML();
                if (clientAnnunciator == null)
                {
                    clientAnnunciator = CommandRouter.Get<IClientAnnunciator>();
                }

                // Probes Prestos3 support off the calling thread so activation does not wait on it
                // or on the settings retries.
                Task.Run(async () =>
                {
                    bool supported = false;

                    try
                    {
                        // If the probe throws, supported stays false and the setting is marked
                        // internal, so an unknown result counts as unsupported.
                        supported = IsPrestos3Supported();
                    }
                    catch
                    {
                        // ignored
                    }

                    // SetMetadata can throw PropertyNotFoundException while settings are not yet
                    // available; the helper retries up to ten times, 500 ms apart.
                    await RetryAccessMySetting(() =>
                    {
                        // Passes !supported in the slot the log reports as Internal, so
                        // AdaptiveOpt is internal when Prestos3 is not supported.
                        Result result = PluginSettings.SetMetadata(nameof(Settings.AdaptiveOpt),
                            new SettingsBaseItemMetadata(default(Optional<string>),
                                default(Optional<string[]>), default(Optional<bool>), !supported,
                                default(Optional<bool>)));
                        _Logger.Info(
                            $"{nameof(OnActivate)}: Modify {nameof(Settings.AdaptiveOpt)} Internal = {!supported}  result: {SettingsChangeResultEx.IsSucceeded(result)}");
                    }, 10);
                });

                // Same pattern for PerformanceDischarge; this task and the one above share the
                // retry success flag.
                _ = Task.Run(async () =>
                {
                    bool supported = false;

                    try
                    {
                        // Support means the settings service returns a value for
                        // IBattery.PerformanceDischargeMode; a missing router or service gives
                        // null and so false.
                        supported = CommandRouter?.Get<ISettings>()
                            ?.GetValue(new SettingsName("IBattery.PerformanceDischargeMode")) != null;
                    }
                    catch
                    {
                        // ignored
                    }

                    await RetryAccessMySetting(() =>
                    {
                        Result result = PluginSettings.SetMetadata(nameof(Settings.PerformanceDischarge),
                            new SettingsBaseItemMetadata(default(Optional<string>),
                                default(Optional<string[]>), default(Optional<bool>), !supported,
                                default(Optional<bool>)));
                        _Logger.Info(
                            $"{nameof(OnActivate)}: Modify {nameof(Settings.PerformanceDischarge)} Internal = {!supported}  result: {SettingsChangeResultEx.IsSucceeded(result)}");
                    }, 10);
                });

                // With the master State off, activation ends after setup and no feature starts; a
                // later State change runs EnableAppPerformance.
                if (!Settings.State.Value)
                {
                    return;
                }

                // EnableAppPerformance has already set Busy or Active in its finally block; on
                // failure this overrides that with a soft dependency failure.
                if (!EnableAppPerformance())
                {
                    _Logger.Error($"{nameof(OnActivate)}: Failed to activate Plugin {PluginName}");
                    PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ApplyConfigFailed);
                }
            }
            catch (Exception exception)
            {
                // Catches errors only from the synchronous part; the background tasks above are
                // not awaited, so their exceptions do not come here.
                _Logger.Error($"{nameof(OnActivate)}: Some errors happened {exception.Message}", exception);
            }
        }

        protected override void OnDeactivate()
        {
            // Unsubscribed before disabling so a setting change cannot restart a manager during
            // teardown.
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            DisableAppPerformance();
        }

        protected override void OnNotification(Guid eventId, string source, string eventType,
            IReadOnlyList<NotificationArgument> args)
        {
            // Forwarded on the thread pool so the callback returns at once; successive
            // notifications may be handled concurrently or out of order.
            _ = Task.Run(() => { PrestosThreeManager.OnNotification(eventId, source, eventType, args); });
        }

        public void ReceiveSubscriptionData(List<StampedDatatypeItem> data)
        {
            // Same fire-and-forget forwarding for subscription data.
            _ = Task.Run(() => { PrestosThreeManager.ReceiveDtpData(data); });
        }

        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Dispatch uses only the last segment of the setting name; a value whose text is not a
            // bool matches no case and is ignored.
            switch (e.Name.LastPart)
            {
                // The master switch is handled synchronously; each enable and disable path updates
                // the plugin state itself.
                case nameof(Settings.State) when bool.TryParse(e.ValueTo.ToString(), out bool isEnabled):
                    if (isEnabled)
                    {
                        EnableAppPerformance();
                    }
                    else
                    {
                        DisableAppPerformance();
                    }

                    NotifyClientRefresh();
                    break;
                case nameof(Settings.PrioritizeForeground)
                    when bool.TryParse(e.ValueTo.ToString(), out bool isPrestosEnabled):
                    _ = Task.Run(() =>
                    {
                        if (isPrestosEnabled && _IsEnabledAppPerformance)
                        {
                            PrestosManager.Start();
                            // After starting, the settings are applied to the processes already
                            // running, not only to ones that start later.
                            PrestosManager.TryToApplyPrestosByProcesses(Utility.SystemInfo.GetRunningProcessList(null));
                        }
                        else
                        {
                            PrestosManager.Stop();
                        }
                    });

                    // The refresh and state update run without waiting for the start or stop task
                    // above, so they may come before it finishes.
                    NotifyClientRefresh();
                    UpdatePluginState();
                    break;
                case nameof(Settings.PerformanceDischarge)
                    when bool.TryParse(e.ValueTo.ToString(), out bool isPdEnabled):
                    _ = Task.Run(() =>
                    {
                        // Same gating as above; discharge needs no pass over running processes.
                        if (isPdEnabled && _IsEnabledAppPerformance)
                        {
                            PerformanceDischargeManager.Start();
                        }
                        else
                        {
                            PerformanceDischargeManager.Stop();
                        }
                    });

                    // Plugin state is not recomputed here, unlike the other feature cases.
                    NotifyClientRefresh();
                    break;
                case nameof(Settings.AdaptiveOpt)
                    when bool.TryParse(e.ValueTo.ToString(), out bool isAdaptiveOptEnabled):
                    _ = Task.Run(() =>
                    {
                        if (isAdaptiveOptEnabled && _IsEnabledAppPerformance)
                        {
                            PrestosThreeManager.Start();
                        }
                        else
                        {
                            PrestosThreeManager.Stop();
                        }
                    });

                    NotifyClientRefresh();
                    UpdatePluginState();
                    break;
            }
        }

        public bool IsPrestos3Supported()
        {
            return PrestosThreeManager.IsPrestos3Supported();
        }

        private void PreparePersistentSettingsFile()
        {
            try
            {
                // The file AppPerformance.cfg lives under the framework's local application data
                // path.
                string localPathName = Torritix.Enterprise.Client.Framework.Configuration.ApplicationData.GetLocalPathName("AppPerformance.cfg");
                // Binds the PersistentSettings type to XML storage through a
                // FirstReadLastWriteSelector.
                ConfigManager.Configure(typeof(PersistentSettings),
                    new FirstReadLastWriteSelector(new XmlFileStorage(localPathName)), true);
                _Logger.Info("AppPerformance Persistent settings file configured.");
            }
            catch (Exception exception)
            {
                _Logger.Error("PreparePersistentSettingsFile: Exception: ", exception);
            }
        }

        private bool EnableAppPerformance()
        {
            // Idempotent: a second call while already enabled starts nothing twice.
            if (_IsEnabledAppPerformance)
            {
                return true;
            }

            try
            {
                // Monitoring must start before any manager; if it fails, no manager starts and the
                // flag stays false.
                if (MonitorController.StartMonitoring())
                {
                    if (Settings.PrioritizeForeground.Value)
                    {
                        PrestosManager.Start();
                    }

                    if (Settings.AdaptiveOpt.Value)
                    {
                        PrestosThreeManager.Start();
                    }

                    if (Settings.PerformanceDischarge.Value)
                    {
                        PerformanceDischargeManager.Start();
                    }

                    // Set only after every selected manager started; if one throws, the flag stays
                    // false even though monitoring and earlier managers may be running.
                    _IsEnabledAppPerformance = true;
                }
                else
                {
                    _Logger.Error($"{nameof(EnableAppPerformance)}: Failed to start monitoring");
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{nameof(EnableAppPerformance)}: Some errors happened {exception.Message}");
            }
            finally
            {
                // Runs on success, failure and exception, so the plugin state always follows the
                // outcome.
                UpdatePluginState();
            }

            // The result is the flag, so false means the plugin is not enabled, whatever the
            // cause.
            return _IsEnabledAppPerformance;
        }

        private bool DisableAppPerformance()
        {
            // Disabling an already disabled plugin counts as success.
            if (!_IsEnabledAppPerformance)
            {
                return true;
            }

            try
            {
                if (MonitorController.StopMonitoring())
                {
                    // All three managers are stopped whatever their settings are, so none keeps
                    // running after disable.
                    PrestosThreeManager.Stop();
                    PrestosManager.Stop();
                    PerformanceDischargeManager.Stop();
                    _IsEnabledAppPerformance = false;
                }
                else
                {
                    _Logger.Error($"{nameof(DisableAppPerformance)}: Failed to stop monitoring");
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{nameof(DisableAppPerformance)}: Some errors happened ", exception);
            }
            finally
            {
                UpdatePluginState();
            }

            // True when the plugin ended up disabled; a failed StopMonitoring leaves it enabled
            // and returns false.
            return !_IsEnabledAppPerformance;
        }

        [ExcludeFromCodeCoverage]
        private void RunLogmanCommand(string action, string dataSet)
        {
            try
            {
                // Runs logman.exe from the system directory by full path, with no window.
                ProcessStartInfo logmanPsi = new ProcessStartInfo(Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.System), "logman.exe"))
                {
                    CreateNoWindow = true, UseShellExecute = false, Verb = "runas"
                };
                // Timeout in milliseconds for logman to exit.
                const int processTimeout = 5000;
                // Builds for example -stop "DYNAMIC-LEARNING-App"; the data set name is quoted so
                // spaces survive.
                logmanPsi.Arguments = "-" + action + " \"" + dataSet + "\"";
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo = logmanPsi;
                    // A failed start or a run longer than five seconds is logged as an error; a
                    // non-zero exit code is logged at Info, in hex.
                    if (p.Start() && p.WaitForExit(processTimeout))
                    {
                        if (p.ExitCode != 0)
                        {
                            _Logger.Info($"{nameof(RunLogmanCommand)}: logman stop. ErrorCode: {p.ExitCode:X}");
                        }
                    }
                    else
                    {
                        _Logger.Error($"{nameof(RunLogmanCommand)}: Failed to call logman {action}. DataSet: {dataSet}");
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"{nameof(RunLogmanCommand)}: Exception. {exception.Message}");
            }
        }

        private void CleanUpLegacyML()
        {
            try
            {
                // The persisted flag makes the cleanup run once per installation, not once per
                // activation.
                if (PersistentSettings.CleanUpLegacyML)
                {
                    return;
                }

                // Applies a snapshot before the model check, so this runs on every model.
                SnapshotManager.ApplySnapshot(true);

                // Clean up ML data collectors directly from system if persistent file isn't clean
                if (ConfigurationManager.Model == SystemModel.AlienM17 ||
                    ConfigurationManager.Model == SystemModel.Orion15 ||
                    ConfigurationManager.Model == SystemModel.AlienM16)
                {
                    string mlPath = Path.Combine(ApplicationData.PluginDataFolder, "DynamicLearning");
                    DirectoryInfo directoryInfo = new DirectoryInfo(mlPath);
                    // A missing folder yields no files instead of an exception.
                    FileInfo[] files = directoryInfo.Exists
                        ? directoryInfo.GetFiles("*.DynamicLearning.bin")
                        : Array.Empty<FileInfo>();
                    foreach (FileInfo fileInfo in files)
                    {
                        if (fileInfo.Exists)
                        {
                            // For example Game.DynamicLearning.bin gives appName Game and data set
                            // DYNAMIC-LEARNING-Game, which is stopped and then deleted.
                            string appName = fileInfo.Name.Replace(".DynamicLearning.bin", "");
                            string dataSet = "DYNAMIC-LEARNING-" + appName;
                            RunLogmanCommand("stop", dataSet);
                            RunLogmanCommand("delete", dataSet);
                        }
                    }
                }

                // Only reached without an exception; any failure above leaves the flag false so
                // the cleanup is tried again on the next activation.
                PersistentSettings.CleanUpLegacyML = true;
            }
            catch (Exception exception)
            {
                _Logger.Error($"{nameof(CleanUpLegacyML)}: Failed to clean up ML. {exception.Message}");
            }
        }

        public Result RestoreToDefault()
        {
            try
            {
                // Reverts the knobs on a background task and reports success at once, without
                // waiting for the revert to finish.
                Task.Run(PrestosManager.RevertPrestosKnobs);
                return new SuccessResult();
            }
            finally
            {
                UpdatePluginState();
                NotifyClientRefresh();
            }
        }

        public void SetForegroundProcessChanged(int processId)
        {
            // Each manager gets the change only if its own setting is on; the master State is not
            // checked here.
            if (Settings.PrioritizeForeground.Value)
            {
                PrestosManager.SetForegroundProcessChanged(processId);
            }

            if (Settings.AdaptiveOpt.Value)
            {
                // PrestosThreeManager takes the id as uint.
                PrestosThreeManager.SetForegroundProcessChanged((uint)processId);
            }
        }

        public static void NotifyClientRefresh()
        {
            // The request context is read on the calling thread, before the hop to the thread
            // pool; with none, the null-conditional passes null client info.
            RequestContext.IsExternal(out ExternalRequestContext requestContext);
            _ = Task.Run(() =>
            {
                clientAnnunciator?.SendMessage(new RefreshMessage(typeof(IAppPerformance), requestContext?.ClientInfo));
            });
        }

        /// <summary>
        /// Busy means the master State is on and at least one feature setting is on; with State
        /// off, this is false whatever the feature settings are.
        /// </summary>
        private bool IsBusy()
        {
            if (!Settings.State.Value)
            {
                return false;
            }

            if (Settings.PrioritizeForeground.Value)
            {
                return true;
            }

            if (Settings.AdaptiveOpt.Value)
            {
                return true;
            }

            if (Settings.PerformanceDischarge.Value)
            {
                return true;
            }

            return false;
        }

        private void UpdatePluginState()
        {
            // Only moves between Active or Configured and Busy; any other state, such as a
            // dependency failure, is left alone.
            switch (PluginStateInfo.State)
            {
                case PluginState.Active:
                case PluginState.Configured:
                    if (IsBusy())
                    {
                        // For example, Configured with State and AdaptiveOpt on becomes Busy.
                        PluginStateInfo = PluginStateInfo.Busy;
                    }

                    break;
                case PluginState.Busy:
                    if (!IsBusy())
                    {
                        PluginStateInfo = PluginStateInfo.Active;
                    }

                    break;
            }
        }

        /// <summary>
        /// Retries an action that throws PropertyNotFoundException, for settings that may not exist
        /// yet; other exceptions go straight to the caller.
        /// </summary>
        private async Task RetryAccessMySetting(Action accessMySetting, int retryCount = 10)
        {
            const int retryDelayMs = 500;
            // With the default of ten, attempts run while remaining goes from 10 to 0, so eleven
            // attempts in all and about five seconds of waiting.
            int remaining = retryCount;
            do
            {
                try
                {
                    accessMySetting();
                    _RetryAccessMySettingHadSucceeded = true;
                    return;
                }
                catch (PropertyNotFoundException)
                {
                    // Rethrows at once if any earlier access on this instance succeeded, or when
                    // the attempts are used up.
                    if (_RetryAccessMySettingHadSucceeded || remaining <= 0)
                    {
                        throw;
                    }

                    _Logger.Debug(
                        $"{nameof(RetryAccessMySetting)}: Retrying {retryCount - remaining + 1}/{retryCount}");

                    await Task.Delay(retryDelayMs);
                }
            } while (remaining-- > 0);

            throw new Exception("RetryAccessMySetting: Failed to access setting");
        }
    }
}
