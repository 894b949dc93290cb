/*
 * Reports installation and policy telemetry for the agent, and keeps a recurring heartbeat going
 * for one product. OnStart subscribes to the telemetry-enable and proximity-sensor notifications,
 * gets the telemetry service and binds PersistentSetting to a local XML file; these must be in
 * place before OnActivate reads any PersistentSetting flag or sends anything. OnActivate applies
 * the telemetry consent policy on a background task with retries. When the product id matches, it
 * sends a one-time ping and registers the heartbeat; otherwise it removes an earlier heartbeat
 * registration. It then sends the modular-deployment event. Persisted flags keep the ping and
 * heartbeat registration from repeating across restarts, and the scheduler's expiry event drives
 * each heartbeat send.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Scheduler;
using LorveVan;
using LorveVan.ConfigPolicy;
using LorveVan.SelectedFeature;
using Torritix.Optimizer.Environment.Extension;
using Torritix.Optimizer.Plugin.Monitor.TelemetryEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.Optimizer.Plugin.Monitor
{
    [PluginInfo("B1C0FFC3-9B59-4F60-9C5E-37E25DD28196", "Monitor", Version = "1.0", Description = "Monitors the state of Torritix Optimizer.")]
    [PluginRequires(Id = "6a396cef-2f8b-43f1-8262-86e237261362", Version = "1.0")]
    [PluginRequires(Id = "229a1bea-ea53-4e74-a513-d5d00fdb4c0c", Version = "1.0")]
    /// <summary>
    /// Monitors for the Torritix Optimizer.
    /// </summary>
    public sealed class Monitor : Plugin<Monitor>, IMonitor
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Monitor));

        /// <summary>
        /// Assigned in OnStart and used by every send method, so none of them may run before
        /// OnStart.
        /// </summary>
        private ITelemetry _Telemetry;
        /// <summary>
        /// In-memory only: it limits the OnActivate call to the first activation of this instance,
        /// while the telemetry-enable notification calls SendModularDeployment without checking it.
        /// </summary>
        private bool _SendModularDeploymentOnce = false;
        /// <summary>
        /// Passed to the scheduler as both the event id and the day interval, as the debug log in
        /// ScheduleHeartbeat states, so changing it changes both.
        /// </summary>
        private const int HeartBeatEventId = 30;

        /// <summary>
        /// Compared case-insensitively with ConfigurationManager.ProductId to decide whether the
        /// heartbeat is kept or removed.
        /// </summary>
        private static readonly string _DOProductId = "TorritixOptimizer";

        /// <summary>
        /// Initializes a new instance of Monitor.
        /// </summary>
        /// <param name="agent">The reference to the agent.</param>
        public Monitor(IAgent agent) : base(agent)
        {
        }

        /// <summary>
        /// Timing: Safe. Attached Once during initialization. Executed after plugin processes contract selection.
        /// Expensive operations should be done in the OnActivate() method for safe start up of the Agent and other plugins.
        /// </summary>
        protected override void OnStart()
        {
            // These are the two event ids that OnNotification branches on.
            var eventsToSubscribe = new NotifyIncluding(Torritix.Enterprise.Client.Framework.Contract.Telemetry.TelemetryEvent.OnEnable, ProximitySensorEvent.OnActivity);
            EnableNotifying(NotifyingActivationMode.Toggle, eventsToSubscribe);

            _Telemetry = CommandRouter.Get<ITelemetry>();

            // Must run before OnActivate, which reads and writes PersistentSetting flags that are
            // stored in this file.
            ConfigurePersistentSettings();
        }

        private void ConfigurePersistentSettings()
        {
            // The single XmlFileStorage holds Monitor.cfg under the local application data path,
            // so every PersistentSetting value is read from and written to that one file.
            ConfigManager.Configure(typeof(PersistentSetting),
                new FirstReadLastWriteSelector(new XmlFileStorage(ApplicationData.GetLocalPathName($"{nameof(Monitor)}.cfg"))), true);

            _Logger.Debug("Configured persistent settings.");
        }

        /// <summary>
        /// Applies the IT admin telemetry consent policy to the telemetry state setting and locks it.
        /// </summary>
        /// <returns>True when the policy was handled, false when it should be tried again.</returns>
        private bool ConfigureTelemetryPolicy()
        {
            try
            {
                // Undefined means no policy is set, and returning true stops the retry loop in
                // OnActivate.
                ConfigPolicyValue telemetryConsent = ConfigurationManager.GetConfigPolicy(ConfigPolicyType.TelemetryConsent);
                if (telemetryConsent == ConfigPolicyValue.Undefined)
                {
                    _Logger.Debug("Telemetry Consent policy not found.");
                    return true;
                }

                // Kept so that SendConfigPolicyEvent can still report the consent after the policy
                // is deleted below.
                PersistentSetting.TelemetryConsent = telemetryConsent;

                ISettings settings = CommandRouter.Get<ISettings>();
                SettingsName telemetryState = (SettingsName)"ITelemetry.State";

                // A locked item is unlocked first (last argument false) so the value can be
                // written; the SetMetadata after the write locks it again (last argument true).
                if (settings.GetItem(telemetryState).Metadata.IsLocked)
                {
                    settings.SetMetadata(telemetryState, new SettingsBaseItemMetadata(default(Optional<string>), default(Optional<string[]>),
                        default(Optional<bool>), default(Optional<bool>), false));
                }

                // Only Enabled turns telemetry on; any other defined policy value writes false.
                settings.SetValue(telemetryState, telemetryConsent == ConfigPolicyValue.Enabled);
                settings.SetMetadata(telemetryState, new SettingsBaseItemMetadata(default(Optional<string>), default(Optional<string[]>),
                    default(Optional<bool>), default(Optional<bool>), true));

                _Logger.Info($"Applying initial policy setting. ITelemetry.State={telemetryConsent}");
                // After deletion, later activations find Undefined and return early, so the policy
                // is applied to the setting only once.
                ConfigurationManager.DeleteConfigPoligy(ConfigPolicyType.TelemetryConsent);
                return true;
            }
            catch (Exception ex)
            {
                // Returning false makes the OnActivate loop try again.
                _Logger.Warn("Config telemetry policy failed", ex);
                return false;
            }
        }

        /// <summary>
        /// Timing: Safe. Attached Once during initialization. Executed after plugin processes contract selection.
        /// Expensive operations should be done in the OnInitialize method for safe start up of the Agent and other plugins.
        /// </summary>
        protected override void OnActivate()
        {
            // Not awaited, so activation goes on at once. The loop makes up to three attempts with
            // a one-second wait after each failure; for example, fail, fail, succeed means two
            // waits. After three failures it stops until the next activation.
            Task.Run(async () =>
            {
                for (int i = 0; i < 3; i++)
                {
                    if (ConfigureTelemetryPolicy())
                    {
                        break;
                    }
                    await Task.Delay(1000);
                }
            });

            try
            {
                // For example, a ProductId of "torritixoptimizer" matches under OrdinalIgnoreCase.
                if (string.Equals(ConfigurationManager.ProductId, _DOProductId, StringComparison.OrdinalIgnoreCase))
                {
                    SendOneTimePing();

                    ScheduleHeartbeat();
                }
                else
                {
                    // For any other product, a heartbeat registered earlier is removed and its
                    // flag is cleared, so ScheduleHeartbeat registers it again if the product id
                    // later matches.
                    if (Scheduler.GetEvents().Select(x => x.EventID).Contains(HeartBeatEventId))
                    {
                        Scheduler.UnregisterEvent(HeartBeatEventId);
                        PersistentSetting.IsHeartbeatScheduled = false;
                    }
                }

                if (!_SendModularDeploymentOnce)
                {
                    SendModularDeployment();
                    _SendModularDeploymentOnce = true;
                }
            }
            catch (Exception ex)
            {
                // An exception here also skips every later step in the try block; for example, a
                // failing ping means no heartbeat registration and no modular-deployment event on
                // this activation.
                _Logger.Warn("Send telemetry event failed", ex);
            }

            if (Scheduler != null)
            {
                // Removing the handler before adding it keeps repeated activations from attaching
                // it twice, which would send two heartbeats per expiry.
                Scheduler.EventExpired -= SchedulerOnEventExpired;
                Scheduler.EventExpired += SchedulerOnEventExpired;
            }

            _Logger.Info("Torritix Optimizer Monitor Activated.");
        }

        /// <summary>
        /// Send telemetry event for one time ping.
        /// </summary>
        private void SendOneTimePing()
        {
            // The flag is persisted, so the ping is sent once per settings file rather than once
            // per process.
            if (PersistentSetting.IsOneTimePingSent)
            {
                return;
            }

            _Telemetry.SendOneTimePingEvent();
            _Logger.Debug("Sent one time ping.  Never sending it again.");

            // Set only after the send call returns; if the call throws, the flag stays false and
            // the ping is tried again on the next activation.
            PersistentSetting.IsOneTimePingSent = true;
        }

        /// <summary>
        /// Send telemetry event for IT admin config policies.
        /// </summary>
        private void SendConfigPolicyEvent()
        {
            if (PersistentSetting.IsSentConfigPolicy)
            {
                return;
            }

            // Consent is read from PersistentSetting because ConfigureTelemetryPolicy deletes the
            // policy, while headless mode is read live.
            ConfigPolicyValue telemetryConsent = PersistentSetting.TelemetryConsent;
            ConfigPolicyValue headlessMode = ConfigurationManager.GetConfigPolicy(ConfigPolicyType.HeadlessMode);

            if (headlessMode == ConfigPolicyValue.Undefined && telemetryConsent == ConfigPolicyValue.Undefined)
            {
                _Logger.Debug("No config policy to send.");
            }
            else
            {
                _Logger.Debug($"Send config policy event. HeadlessMode ({headlessMode}) " +
                                      $"telemetryConsent ({telemetryConsent})");
                _Telemetry.Send(new ConfigPolicyEvent(headlessMode, telemetryConsent));
            }

            // Set whether or not an event was sent, and the result of Send is not checked, so the
            // event is considered only once.
            PersistentSetting.IsSentConfigPolicy = true;
        }

        /// <summary>
        /// Collects feature selection and send telemetry event for installer modular deployment.
        /// </summary>
        private void SendModularDeployment()
        {
            string installerUpdateDateTimeInRegistry = ConfigurationManager.GetUpdateDateTime();
            _Logger.Debug($"UpdateDateTime in registry: {installerUpdateDateTimeInRegistry}");
            _Logger.Debug($"UpdateDateTime in PersistentSetting: {PersistentSetting.InstallerUpdateDateTime}");

            // Send telemetry event when UpdateDateTime is updated.
            if (installerUpdateDateTimeInRegistry == (string)PersistentSetting.InstallerUpdateDateTime)
            {
                return;
            }

            HashSet<string> featuresSelected = new HashSet<string>();
            foreach (FeatureName featureName in Enum.GetValues(typeof(FeatureName)))
            {
                if (ConfigurationManager.GetSelectedFeature(featureName) == FeatureValue.Selected)
                {
                    featuresSelected.Add(Enum.GetName(typeof(FeatureName),featureName));
                }
            }

            string installationType = ConfigurationManager.IsDefaultInstallType() ? "Default" : "Advanced";
            // Equal install and update times mean no change since installation; for example, both
            // equal to the same value gives "Install", and a later update time gives
            // "Modify/Upgrade".
            string installationMode = (ConfigurationManager.GetInstallDateTime() == installerUpdateDateTimeInRegistry) ? "Install" : "Modify/Upgrade";
            // Features are joined with commas; when none is selected the value is an empty string.
            string featuresSelectedString = string.Join(",", featuresSelected.ToArray());

            _Logger.Debug($"Trying to send Telemetry Event with event detail " + 
                $"InstallationType: {installationType}, InstallationMode: {installationMode}, FeaturesSelected: {featuresSelectedString}");

            // The stored timestamp is updated only when Send returns true, so a failed send is
            // retried on the next activation or telemetry-enable notification.
            if (_Telemetry.Send(new ComplexEvent(new EventTag("ModularDep"),      
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("InstallationType", installationType),
                    new KeyValuePair<string, string>("InstallationMode", installationMode),
                    new KeyValuePair<string, string>("FeaturesSelected", featuresSelectedString)
                })))
            {
                _Logger.Debug($"Updating InstallerUpdateDateTime in PersistentSetting : {installerUpdateDateTimeInRegistry}");
                PersistentSetting.InstallerUpdateDateTime = installerUpdateDateTimeInRegistry;
            }
        }

        private void ScheduleHeartbeat()
        {
            //only schedule heartbeat once for Torritix Optimizer
            if (PersistentSetting.IsHeartbeatScheduled)
            {
                return;
            }

            // A zero TimeSpan sets the time of day to 00:00:00.
            TimeSpan scheduledTime = new TimeSpan(0, 0, 0);
            Scheduler.RegisterEveryNumberOfDaysEvent(HeartBeatEventId, HeartBeatEventId, scheduledTime);
            PersistentSetting.IsHeartbeatScheduled = true;
            _Logger.Debug($"Heartbeat scheduled for every {HeartBeatEventId} days at {scheduledTime}.");
        }

        private Task SendScheduledHeartbeat()
        {
            // Runs on the thread pool. The event handler does not await the returned task, so it
            // returns before the send finishes.
            return Task.Run(() =>
            {
                _Logger.Debug("Sending heartbeat.");
                if (_Telemetry.SendHeartbeatEvent())
                {
                    _Logger.Info("Sent heartbeat.");
                }
                else
                {
                    _Logger.Warn("Not able to send heartbeat.");
                }
            });
        }

        private void SchedulerOnEventExpired(object source, PluginSchedulerEventArgs e)
        {
            try
            {
                // EventID is converted through its string form, so an id that is not numeric
                // throws and reaches the catch below.
                var eventId = Convert.ToInt32(e.ScheduledEvent.EventID.ToString());

                if (eventId == HeartBeatEventId)
                {
                    SendScheduledHeartbeat();
                }
            }
            catch(Exception ex)
            {
                _Logger.Error($"{nameof(SchedulerOnEventExpired)}. throw the exception {ex.Message}");
            }
        }

        /// <summary>
        /// Receives notifications from the agent.
        /// </summary>
        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<Torritix.Enterprise.Client.Framework.Contract.Notification.NotificationArgument> args)
        {
            _Logger.Info($"Received notification {eventId}");

            if (eventId == Torritix.Enterprise.Client.Framework.Contract.Telemetry.TelemetryEvent.OnEnable)
            {
                // The config policy event is limited by its persisted flag, and the modular
                // deployment by the timestamp comparison, not by _SendModularDeploymentOnce.
                SendConfigPolicyEvent();
                SendModularDeployment();
            }
            else if (eventId == ProximitySensorEvent.OnActivity && string.Equals(eventType, "ProximitySensorDisabledTemporarily"))
            {
                // Only the exact, case-sensitive event type ProximitySensorDisabledTemporarily
                // produces this warning entry; other proximity activity is only logged above.
                _Logger.ActivityNormal(PerformanceFeedStatus.Warning, "PerfFeed_Feature_Title_ProximitySensor", "PROXIMITY SENSOR", 
                                       "PerfFeed_ProximitySensor_Disabled", "Sensor disabled temporarily while connected to external monitor");
            }
        }
    }
}
