using System;
using System.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Client.Framework;
using Torritix.Client.Framework.AutoUpdate.Interfaces;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.Update;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using LorveVan.ManagementEvent;
using System.Management;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace Torritix.Optimizer.Plugin.Update
{
    /// <summary>
    /// Update Notification
    /// </summary>
    [PluginInfo("7c9e6679-7425-40de-944b-e07fc1f90ae7", "UpdatePlugin", Version = "1.0",
        Description = "DCF based Auto-update DO-Plugin.")]
    public sealed class Update : Plugin<Update>, IUpdate
    {
        /// <summary>
        /// Logger object
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Update));

        /// <summary>
        /// DCF Updater
        /// </summary>
        private DcfUpdater _Updater { get; set; }


        /// <summary>
        /// Gets signed dll URL depending on SelfUpdateTestMode, from the configuration (UpdateConfig.cfg).
        /// </summary>
        private static string _SignedDllUrl
        {
            get
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SelfUpdateTestMode", EnvironmentVariableTarget.Machine)))
                {
                    return UpdateConfig.TestModeUpdateUrl;
                }
                else return UpdateConfig.UpdateUrl;
            }
        }
        /// <summary>
        /// Gets the agent object used in Obviria framework.
        /// </summary>
        private IAgent _Agent { get; }

        /// <summary>
        /// Plugin Settings
        /// </summary>
        private readonly int _SchedulerEventID = 500;
        private readonly Action<EventArrivedEventHandler> _AddPowerEventArrivedCallback = SystemPowerWatcher.AddEventArrivedCallback;
        private readonly Action<EventArrivedEventHandler> _RemovePowerEventArrivedCallback = SystemPowerWatcher.RemoveEventArrivedCallback;
        private readonly double _BatteryInitialLimit = 0.2;
        private readonly double _BatteryActualUpdateLimit = 0.22;
        private Timer _PowerCheckTimer;
        private int _Counter = 0;
        public readonly ISystemPowerState _SystemPowerState = new SystemPowerState();

        /// <summary>
        /// Properties of Action Center Notifications
        /// </summary>
        private string friendlyName = "UpdateNotification";
        private string contract = "IUpdate";
        private string updateNowButtonText = "Toast_Updates_Button1";
        private string LaunchDOButtonText = "Toast_Updates_Button2";

        /// <summary>
        /// Initializes a new instance of the <see cref="Update"/> class.
        /// </summary>
        /// <param name="agent">Request IAgent object for new Plugin singleton assigned to (injected by) Instance property</param>
        public Update(IAgent agent) : base(agent)
        {
            _Agent = agent;
        }

        /// <summary>
        /// Called when put into the started state, after any assemblies have been loaded and contract 
        /// calls made but before explicit activation is called (if specified at startup).
        /// </summary>
        protected override void OnStart()
        {
            if (PluginSettings != null)
            {
                PluginSettings.ValueChanged += PluginSettings_ValueChanged;
            }

            // Headless mode disables the plugin and locks its state, so it cannot be re-enabled;
            // OnStart returns before the scheduler handler is attached.
            if (ConfigurationManager.GetConfigPolicy(ConfigPolicy.ConfigPolicyType.HeadlessMode) == ConfigPolicy.ConfigPolicyValue.Done)
            {
                _Logger.Info("Update:In Headless Mode - Update plugin is disabled");
                Settings.State.Value = false;
                Settings.LockState(true);
                return;
            }

            var IsUpdatePolicySet = ConfigurationManager.GetConfigPolicy(ConfigPolicy.ConfigPolicyType.DOUninstall);
            // The uninstall policy is consumed once: it is deleted before being acted on, so only
            // the next start after it was set disables the plugin.
            ConfigurationManager.DeleteConfigPoligy( ConfigPolicy.ConfigPolicyType.DOUninstall);
            if (IsUpdatePolicySet == ConfigPolicy.ConfigPolicyValue.Set)
            {
                _Logger.Info("Update:Update plugin is disabled during installation.");
                Settings.State.Value = false;
                return;
            }
            CheckUpdateAvailableState();

            Scheduler.EventExpired += SchedulerTimerExpired;
        }

        /// <summary>
        /// Create the handler for plugin configuration.
        /// </summary>
        /// <returns></returns>
        protected override IConfigurationHandler CreateConfigurationHandler()
        {
            return new ConfigurationHandler<UpdateConfig>();
        }

        /// <summary>
        /// Called when request to go into the running state (after OnStart) or after deactivated.If the State is not true 
        /// it is not able to enter into active state.
        /// </summary>
        protected override void OnActivate()
        {
            if (!Settings.State.Value)
            {
                return;
            }
            Activate();
        }

        private void Activate()
        {
            //Instantiate DcfUpdater
            if (_Updater == null)
            {
                _Updater = new DcfUpdater(_Agent, _SignedDllUrl);
            }

            //Register for the updates stream with DCF updater
            if (!_Updater.RegisterForUpdates())
            {
                this.PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.AQMUpdateUnsupported);
                return;
            }

            //Initialize task only if the update service is available
            if (!IsSchedulerRunning(_SchedulerEventID))
            {
                InitializeScheduler();
            }
            _Logger.Info("Activated Update plugin.");

            //subscribe to toast events raised by updater class
            _Updater.DcfUpdaterToastEventHandler += RaiseUpdaterToastEvent;            
        }

        /// <summary>
        /// CheckUpdateAvailableState method, resets UpdateAvailable state if client get's reinstalled with downgraded version of DO
        /// <see cref="ConfigurationManager.GetUpdateDateTime"/>
        /// </summary>
        private void CheckUpdateAvailableState()
        {
            try
            {
                string updateDateTime = ConfigurationManager.GetUpdateDateTime();  //detection data update date time; installer update time
                if (string.IsNullOrEmpty(updateDateTime))
                {
                    return;
                }

                // A value that does not parse throws and is logged below; the stored settings stay
                // unchanged.
                DateTime installerUpdateTime = Convert.ToDateTime(updateDateTime);
                // A different installer time means the client was reinstalled; UpdateAvailable is
                // cleared unless an install is running, so a stale flag is not shown for the new
                // version.
                if (!DateTime.Equals(Settings.InstallerUpdateTime.Value, installerUpdateTime) && !Settings.UpdateInProgress.Value)
                {
                    Settings.InstallerUpdateTime.Value = installerUpdateTime;
                    Settings.UpdateAvailable.Value = false;
                    _Logger.Debug("CheckUpdateAvailableState: Reset UpdateAvailable");
                }
            }
            catch (Exception e)
            {
                _Logger.Error("CheckUpdateAvailableState:Failed to get UpdateDateTime.", e);
            }
        }

        /// <summary>
        /// Checks if the scheduler is running or not
        /// </summary>
        /// <param name="eventId">Event id to be checked against</param>
        /// <returns></returns>
        private bool IsSchedulerRunning(int eventId)
        {
            return Instance.Scheduler.GetEvents().Any(schedulerEvent => schedulerEvent?.EventID == (EventID)eventId);
        }

        /// <summary>
        /// Initialises Scheduler
        /// </summary>
        private void InitializeScheduler()
        {
            if (IsSchedulerRunning(_SchedulerEventID))
            {
                // Unregistering first keeps exactly one pending event under this ID.
                Instance.Scheduler.UnregisterEvent(_SchedulerEventID);
            }

            //Register event to start after the periodic scan interval.
            Instance.Scheduler.RegisterOneTimeEvent(_SchedulerEventID,
                DateTime.Now.AddMinutes((int)UpdateConfig.PeriodicScanMinutesInterval));
        }

        /// <summary>
        /// Start polling call to check for updates if there is no pending install or scheduler is already disabled.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void SchedulerTimerExpired(object source, PluginSchedulerEventArgs e)
        {
            // Runs only after the updater finished initializing; with no updater the expiry is
            // ignored and no new one-time event is registered.
            _Updater?.InitializeTask.ContinueWith(task =>
            {
                try
                {
                    // The scheduler is shared, so expiries of other plugins' event IDs must be
                    // ignored here.
                    if (e.ScheduledEvent.EventID != (EventID)_SchedulerEventID)
                    {
                        return;
                    }
                        // The event is one-time, so it is re-registered before polling; skipping
                        // this would stop all later checks, including when State is false.
                        InitializeScheduler();

                        // if the update state has been set to false from local dal, DO NOT start polling.
                        if (Settings.State.Value == false)
                        {
                            _Logger.Info($"Start polling skip: State value={Settings.State.Value}");
                            return;
                        }

                        StartPolling();
                }
                catch (Exception ex)
                {
                    _Logger.Error("SchedulerTimerExpired:Failed to Poll/Check for updates when triggered.", ex);
                }
            });
            
        }

        //Start polling for update if DO is on AC or battery left is greater than initial limit , else start the watcher
        private void StartPolling()
        {
            try
            {
                // Reset the UpdateAvailable setting is set while plugin is disable and then re-enabled.
                if (Settings.UpdateAvailable.Value)
                {
                    Settings.UpdateAvailable.Value = false;
                }

                // Reset the DeferredInstallation , if updatenow is not selected and then polled again
                if (Settings.DeferredInstallation.Value)
                {
                    Settings.DeferredInstallation.Value = false;
                }

                // Reset the UpdateInProgress Setting if DU crashes. ( installer is in progress)
                if (Settings.UpdateInProgress.Value)
                {
                    Settings.UpdateInProgress.Value = false;
                }

                if (!Settings.UpdateFromUi.Value)
                {
                    // Scheduled polls count as UI-initiated; only the toast Update Now action sets
                    // this to false, which enables the Launch button on the Completed toast.
                    Settings.UpdateFromUi.Value = true;
                }

                if (StartPowerValidationRule())
                {
                    _Updater.StartPollRequest(false);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("SchedulerTimerExpired:Failed to Poll/Check for updates when triggered.", ex);
            }
        }

        /// <summary>
        /// Create the settings request handler for non-persisted settings.
        /// </summary>
        /// <returns></returns>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[] { new StaticSettingsHandler<Settings>(true) };
        }

        /// <summary>
        /// Event to notify when Settings has been changed.
        /// </summary>
        /// <param name="sender">Pointer to the object that raised the event.</param>
        /// <param name="e">Pointer to the object containing the event parameters.</param>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            switch (e.Name.LastPart)
            {
                case "TimeInterval":
                    // The scheduler is reset only when the new value parses as an integer; the
                    // interval itself comes from UpdateConfig, not from this value.
                    if (e.ValueTo != null && Int32.TryParse(e.ValueTo.ToString(), out _))
                    {
                        InitializeScheduler();
                    }
                    break;
            }
        }

        /// <summary>
        /// Get the Update process started to download and install the updates
        /// Download and Install it only when UpdatesAvailable is True and DefferedInstall is False.
        /// </summary>
        /// <returns>True, if one update is available, and request the users to call IUpdate interface</returns>
        public bool StartDownloadAndInstallUpdate()
        {
            if (!Settings.State.Value)
            {
                _Logger.Info("Update plugin state is disabled. Not creating a new request for install and update.");
                return false;
            }
            if (Settings.UpdateInProgress.Value)
            {
                _Logger.Info("Update is already in progress. Not creating a new request for install and update.");
                return false;
            }
            if (Settings.AutoApply.Value)
            {
                _Logger.Info("Auto apply is set. Not creating a new request for install and update.");
                return false;
            }

            if (!Settings.UpdateAvailable.Value)
            {
                _Logger.Info("No update is available");
                return false;
            }

            try
            {
                // A download that was already validated is resumed through a poll request with
                // true; otherwise a fresh download and install is requested.
                if (Settings.DcfAutoUpdateStatus.Value == AutoUpdateStatus.DownValidated)
                { 
                    return _Updater.StartPollRequest(true);
                } 
                else
                { 
                    return _Updater.StartDownloadAndInstallRequest();
                }
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to Download And Install Update", e);
                return false;
            }
        }

        /// <summary>
        /// Is the Update is already available and ready to download and install it.
        /// </summary>
        /// <returns>True, if Update available is true and defer isntallation is false and pending update in progress is false </returns>
        public bool IsUpdateAvailable()
        {
            return Settings.UpdateAvailable.Value && !Settings.DeferredInstallation.Value && !Settings.UpdateInProgress.Value;
        }

        /// <summary>
        /// Set the Deferred Installation to get the update in deferred manner.
        /// </summary>
        /// <param name="value">True when we want defer the installation, False when you want to restart the installation</param>
        public void SetDeferredInstallation(bool value)
        {
            Settings.DeferredInstallation.Value = value;
        }

        /// <summary>
        /// Invoked to pass actions to the plugin from actions on contract notifications.
        /// </summary>
        /// <param name="actionInfo">Properties identifying the action and its contract</param>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            _Logger.Info("Update plugin: User has sent action information" + actionInfo.Action + " from toast");
            // Enum.Parse throws on an action name that is not a ToastAction member, and this
            // handler does not catch it.
            ToastAction toastAction = (ToastAction)Enum.Parse(typeof(ToastAction), actionInfo.Action);
            if (toastAction == ToastAction.UpdateNow && actionInfo.FriendlyName == friendlyName)
            {
                Settings.UpdateFromUi.Value = false;
                StartDownloadAndInstallUpdate();
            }
        }

        /// <summary>
        /// Clean up resources that the plugin created during its lifespan.
        /// </summary>
        protected override void OnDeactivate()
        {
            //unsubscribing the toast events raised by updater class
            if (_Updater?.DcfUpdaterToastEventHandler != null)
            {
                _Updater.DcfUpdaterToastEventHandler -= RaiseUpdaterToastEvent;
            }
        }

        /// <summary>
        /// Raise Action Center Notifications
        /// </summary>
        /// <param name="e">Update toast event type</param>
        private void RaiseUpdaterToastEvent(UpdateToastEvents e)
        {
            // The toast text key is built from the event name, for example
            // "Toast_Updates_Available"; InProgress adds no button.
            var toastEvent = new GenericActionCenterTemplate(friendlyName, contract, "Toast_Updates_" + e, string.Empty);

            switch (e)
            {
                case UpdateToastEvents.Available:
                    toastEvent.AddButton(updateNowButtonText, ToastAction.UpdateNow.ToString());
                    break;

                case UpdateToastEvents.Completed:
                    if (!Settings.UpdateFromUi.Value)
                    {
                        toastEvent.AddButton(LaunchDOButtonText, ToastAction.UpdateLaunchTorritixOptimizer.ToString());
                    }
                    break;

                case UpdateToastEvents.Failure:
                    // Failure toasts expire after one day.
                    toastEvent.Expiry = TimeSpan.FromDays(1);
                    break;
            }

            var commandRouter = CommandRouter?.Get<IToast>();
            if (commandRouter != null)
            {
                ToastNotificationModel notificationModel = toastEvent.ToToast();
                commandRouter.Add(notificationModel);
            }
        }

        /// <summary>
        /// This method starts a watcher which verifies the power level.
        /// </summary>
        private bool StartPowerValidationRule()
        {
            try
            {
                // On battery at 0.2 or below, polling is deferred: the power callback is
                // registered and the caller must not poll now, CheckPowerLevel polls later
                // instead.
                if (_SystemPowerState.IsSystemOnAC() || _SystemPowerState.GetPowerStatus() > _BatteryInitialLimit)
                {
                    return true;
                }
                else
                {
                    _AddPowerEventArrivedCallback(PowerManagementEventArrived);
                    return false;
                }
             }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(StartPowerValidationRule)}:Failed to start the rule engine which checks for power level to reached  {_BatteryInitialLimit * 100} %", ex);
                return false;
            }
        }

        /// <summary>
        /// Event handler which checks for power event
        /// </summary>
        /// <param name="sender">Retrives sender values</param>
        /// <param name="e">Retrives event arguments like power adapter value</param>
        private void PowerManagementEventArrived(object sender, EventArrivedEventArgs e)
        {
             foreach (PropertyData property in e.NewEvent.Properties)
            { 
                // Only events whose EventType equals 10 lead to a power re-evaluation; all other
                // power events are ignored.
                if (property.Name == "EventType" && Convert.ToInt32(property.Value) == 10)
                {
                    EvalPowerChange();
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the timer if the DO is on AC else stops the timer.
        /// </summary>
        private void EvalPowerChange()
        {
            try
            {
                if (_SystemPowerState.IsSystemOnAC())
                {
                    // A timer that was paused on DC is re-enabled and keeps its tick count;
                    // otherwise StartPowerCheckTimer creates one, or returns if one is already
                    // running.
                    if (_PowerCheckTimer != null && !(_PowerCheckTimer.Enabled))
                    {
                        _PowerCheckTimer.Enabled = true;
                    }
                    else
                    {
                        StartPowerCheckTimer();
                    }
                    _Logger.Info($"{nameof(PowerManagementEventArrived)}:Started waiting for power level to reach  {_BatteryInitialLimit * 100} % with AC event.");
                }
                else
                {
                    // Switching to battery only pauses the timer; the callback stays registered so
                    // the next AC event can resume it.
                    if (_PowerCheckTimer != null && _PowerCheckTimer.Enabled)
                    {
                        _Logger.Info($"{nameof(PowerManagementEventArrived)}:Stopped waiting for power level to reach  {_BatteryInitialLimit * 100} % with DC event.");
                        _PowerCheckTimer.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                 _Logger.Error($"{nameof(PowerManagementEventArrived)}:Failed to check for power level to reached  {_BatteryInitialLimit * 100} % when power adapter has changed", ex);
            }
        }
 
        /// <summary>
        /// Initialise the timer which starts once the DO is plugged in AC.
        /// </summary>
        private void StartPowerCheckTimer()
        {
            if (_PowerCheckTimer != null && _PowerCheckTimer.Enabled)
            {
                return;
            }

            _Logger.Info($"Initializing the timer to wait for power level to reach 22 %.");

            // The timer is only created here; on a battery-only start it is created by the first
            // AC event.
            _PowerCheckTimer = new Timer(300000); // 5 min: 5 * 60 * 1000 ms = 300000 ms
            _PowerCheckTimer.Elapsed += CheckPowerLevel;
            _PowerCheckTimer.AutoReset = true;
            _PowerCheckTimer.Enabled = true;
        }
        
        /// <summary>
        /// This method checks for the power level every 5 mins.
        /// If the battery level has reached 22% it starts the update callback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckPowerLevel(object sender, ElapsedEventArgs e)
        {
            try
            {
                _Counter++;
                // Polls once the charge reaches 0.22 or after six ticks (about 30 minutes on AC),
                // whichever comes first; the 0.02 gap above the 0.2 entry limit avoids polling
                // right at the threshold.
                if (_SystemPowerState.GetPowerStatus() >= _BatteryActualUpdateLimit || _Counter == 6)
                {
                    // Disposing first removes the power callback and resets the counter, so a
                    // later AC event cannot start a second timer for the same wait.
                    DisposePowerCheckTimer();
                    _Logger.Info($"{nameof(CheckPowerLevel)}:Started polling for update as power level has reached to  {_BatteryInitialLimit * 100} % in { _Counter * 5} minutes.");
                    _Updater.StartPollRequest(false);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(CheckPowerLevel)}:Failed to check for power level ( {_BatteryInitialLimit * 100} %) in every 5 minutes.", ex);
             }
        }

        /// <summary>
        /// Stops and disposes the power level check timer and unregisters the power event callback.
        /// </summary>
        private void DisposePowerCheckTimer()
        {
            _RemovePowerEventArrivedCallback?.Invoke(PowerManagementEventArrived);
            _Counter = 0;
            if (_PowerCheckTimer == null)
            {
                return;
            }
            _PowerCheckTimer.Enabled = false;
            _PowerCheckTimer.Stop();
            _PowerCheckTimer.Dispose();
            _PowerCheckTimer = null;
             _Logger.Info($"{nameof(DisposePowerCheckTimer)}:Stopped the timer which was checking for power level ({_BatteryInitialLimit * 100} %).");

        }
    }
}
