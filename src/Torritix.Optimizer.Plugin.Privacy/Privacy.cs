/*
 * Advertises the camera, microphone and safe-screen privacy features through scheduled
 * "discoverability" toasts, shows a status toast for each privacy status notification, and turns
 * toast categories on or off when the notification settings change. OnStart checks hardware
 * support and wires the scheduler and notification feeds. OnActivate queues the first toasts seven
 * days out on the first launch. A status notification marks that feature as used and pulls its
 * toast forward. Each scheduler expiry shows at most two toasts per feature, and the display
 * counts and flags kept in PersistentSettings decide what comes next. Clicking "find out more"
 * sets the count to its maximum, which stops further toasts for that feature.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// Plugin to work with Barricade and do some privacy toasts
    /// </summary>
    [PluginInfo("E38C30D4-9E99-4958-B53F-88E0E35C6169", "PrivacyPlugin", Version = "1.0", Description = "Privacy plugin that integrates with Torritix Optimizer.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Performance and privacy")]
    public sealed class Privacy : Plugin<Privacy>, IPrivacy
    {
        /// <summary>
        /// Worked timeline if the user never touches a feature: the first toast comes 7 days after
        /// the first activation and the second 7 days after that. If a lock/unlock notification
        /// arrives before the first toast, an event is registered 15 minutes out, and the second
        /// toast follows 1 day after the first.
        /// </summary>
        private static readonly TimeSpan KeyPressedFirstSpan   = TimeSpan.FromMinutes(15.0); //first toast will appcear 15 minutes later after receving barriade events
        private static readonly TimeSpan NoActionFirstSpan     = TimeSpan.FromDays(7.0); //first toast will appcear 7 days later after instalation
        private static readonly TimeSpan KeyPressedAgainSpan = TimeSpan.FromDays(1.0);  //1 day later
        private static readonly TimeSpan NoActionAgainSpan   = TimeSpan.FromDays(7.0);   //7 days later
        /// <summary>
        /// Logger object for logging errors
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Privacy));

        /// <summary>
        /// Task for calling ShowDiscoverabilityToast().  This was needed for the Unit Test.
        /// </summary>
        private Task _DiscoverabilityEventTask;

        /// <summary>
        /// When this is false, OnStart reports a hard dependency failure and never subscribes to
        /// the scheduler or to notifications.
        /// </summary>
        private bool IsPrivacyFeatureSupported => (PrivacyManager.IsCameraPrivacySupported || 
            PrivacyManager.IsMicrophonePrivacySupported || 
            PrivacyManager.IsSafeScreenSupported);

        /// <summary>
        /// Gets a value indicating whether or not the privacy notificataion to show is UPD
        /// </summary>
        private bool IsUpdEnabled
        {
            get
            {
                // Reads the proximity-sensor state setting through the command router and casts
                // its invariant value to bool. Any exception, such as a missing item or a value
                // that is not a bool, is logged and returns false, so the plain camera-locked
                // message is used instead of the hint.
                try
                {
                    return (bool)CommandRouter.Get<ISettings>().GetItem("IProximitySensor.State").Value.Invariant;
                }
                catch (Exception ex)
                {
                    _Logger.Warn("{IProximitySensor.State failed", ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this SensorType is either Vision or Camera
        /// </summary>
        private bool IsVisionOrCameraSensor
        {
            get
            {
                try
                {
                    // Only the Vision and Camera sensor types count. A failed lookup is logged and
                    // treated as false, like IsUpdEnabled.
                    var sensorType = CommandRouter.Get<IProximitySensor>().GetSensorType();

                    return ((sensorType == SensorType.Vision) || (sensorType == SensorType.Camera));
                }
                catch (Exception ex)
                {
                    _Logger.Warn("IProximitySensor.GetSensorType failed", ex);
                }
                return false;
            }
        }


        /// <summary>
        /// Maximum number of times toast should be displayed.
        /// </summary>
        internal const int MaxDiscoverabilityDisplayCount = 2;

        /// <summary>
        /// Maximum number of times the UPD hint should be displayed.
        /// </summary>
        internal const int MAX_UPD_HINT_COUNT = 3;

        /// <summary>
        /// Initializes a new instance of the <see cref="Privacy">privacy plugin</see> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        public Privacy(Torritix.Client.Framework.Interfaces.IAgent agent) : base(agent) { }

        /// <summary>
        /// Create settings handlers for this plugin
        /// </summary>
        /// <returns></returns>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            // Exposes PersistentSettings through a static handler and the shared proxy items
            // through a proxy handler.
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<PersistentSettings>(true),
                new ProxySettingsHandler(ProxySettings.ProxySettingsItems, null)
            };
        }

        /// <inheritdoc/>
        protected override void OnStart()
        {
            // Returning here leaves the plugin in the failure state set below, and skips both the
            // scheduler subscription and the notification activation.
            if (!IsPrivacyFeatureSupported)
            {
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.PrivacyFeatureNotSupported);
                _Logger.Warn("OnStart " + PluginStateInfo.Reason);
                return;
            }

            // Register for scheduler events
            Scheduler.EventExpired += Scheduler_EventExpiredAsync;

            // Enable/Disable plugin offline notifications
            EnableNotifying(NotifyingActivationMode.RuleOn, new NotifyIncluding(BiosAlertEvent.OnEvent));
        }
        /// <inheritdoc/>
        protected override void OnActivate()
        {
            // The subscription lasts only while the plugin is active, because OnDeactivate removes
            // it. Toggling a notification setting while the plugin is inactive does not change the
            // toast categories.
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;

            // The scheduling runs on a background task, but the flag is cleared right away on this
            // thread. The flag is therefore false even if the task has not run yet or throws.
            if (PersistentSettings.IsFirstLaunch.Value)
            {
                Task.Run(() =>
                {
                    if (PrivacyManager.IsCameraPrivacySupported ||
                        PrivacyManager.IsMicrophonePrivacySupported)
                    {
                        // Each supported feature gets its own event ID, so the mic/camera and
                        // safe-screen toasts are counted and rescheduled independently.
                        Scheduler.RegisterOneTimeEvent((EventID)Events.PrivacyDicoverabilityMicCamera, DateTime.Now.Add(NoActionFirstSpan));
                    }

                    if (PrivacyManager.IsSafeScreenSupported)
                    {
                        Scheduler.RegisterOneTimeEvent((EventID)Events.PrivacyDicoverabilitySafeScreen, DateTime.Now.Add(NoActionFirstSpan));
                    }
                });

                PersistentSettings.IsFirstLaunch.Value = false;
            }
        }
        /// <inheritdoc/>
        protected override void OnDeactivate()
        {
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
        }

        /// <inheritdoc />
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            // The action string comes from the toast button added in ShowDiscoverabilityToast.
            // Strings that do not name a PrivacyToastAction are logged and ignored.
            if (!Enum.TryParse(actionInfo.Action, out PrivacyToastAction privacyAction))
            {
                _Logger.Error("OnUserAction: Invalid action '" + actionInfo.Action + "'");
                return;
            }

            switch (privacyAction)
            {
                case PrivacyToastAction.PrivacyMicCameraDiscoverabilityFindOutMore:
                    _Logger.Info("OnUserAction: User Click FindOutMore in mic/camera toast");
                    // Raising the count to the maximum makes ProcessDiscoverabilityEvent and
                    // ScheduleDiscoverabilityToastOnlyOneTime skip this feature from now on.
                    // Unregistering removes any pending event.
                    PersistentSettings.MicCameraDiscoverabilityDisplayCount.Value = MaxDiscoverabilityDisplayCount;
                    Scheduler.UnregisterEvent((EventID)Events.PrivacyDicoverabilityMicCamera);
                    break;

                case PrivacyToastAction.PrivacySafeScreenDiscoverabilityFindOutMore:
                    _Logger.Info("OnUserAction: User Click FindOutMore in safe screen toast");
                    PersistentSettings.SafeScreenDiscoverabilityDisplayCount.Value = MaxDiscoverabilityDisplayCount;
                    Scheduler.UnregisterEvent((EventID)Events.PrivacyDicoverabilitySafeScreen);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Is camera or microphone privacy supported
        /// </summary>
        /// <returns></returns>
        public bool IsCameraOrMicrophonePrivacySupported() => PrivacyManager.IsCameraPrivacySupported || PrivacyManager.IsMicrophonePrivacySupported;

        /// <summary>
        /// Is Prviacy supporting Safe Screen model
        /// </summary>
        /// <returns></returns>
        public bool IsSafeScreenSupported() => PrivacyManager.IsSafeScreenSupported;

        /// <summary>
        /// Determine if the user has the ability to set the Safe Screen features
        /// </summary>
        /// <returns></returns>
        public bool IsSetSafeScreenSupported() => PrivacyManager.CanSetSafeScreen;

        /// <inheritdoc/>
        public List<PrivacyCapabilities> GetCapabilities()
        {
            // Entries are added in a fixed order: Camera, Microphone, SafeScreen,
            // SafeScreenSettable. The list is empty when none is supported.
            List<PrivacyCapabilities> capabilities = new List<PrivacyCapabilities>();

            if (PrivacyManager.IsCameraPrivacySupported)
            {
                capabilities.Add(PrivacyCapabilities.Camera);
            }

            if (PrivacyManager.IsMicrophonePrivacySupported)
            {
                capabilities.Add(PrivacyCapabilities.Microphone);
            }

            if (PrivacyManager.IsSafeScreenSupported)
            {
                capabilities.Add(PrivacyCapabilities.SafeScreen);
            }

            if (PrivacyManager.CanSetSafeScreen)
            {
                capabilities.Add(PrivacyCapabilities.SafeScreenSettable);
            }

            return capabilities;
        }

        /// <summary>
        /// Scheduler Expires when scheduled time arrives.  The delegate method is normally called on another thread.  
        /// Synchronization should be used.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="e">The <see cref="PluginSchedulerEventArgs">plugin scheduler event args</see> instance containing the event data.</param>
        private async void Scheduler_EventExpiredAsync(object source, PluginSchedulerEventArgs e)
        {
            //see OnActivate() to see how we will register scheduler events
            switch (e.ScheduledEvent.EventID)
            {
                //toast for mic/camera and safe screen privacy features discoverability 
                case (EventID)Events.PrivacyDicoverabilityMicCamera:
                // Both discoverability IDs share one path, and any other scheduler event ID is
                // ignored.
                case (EventID)Events.PrivacyDicoverabilitySafeScreen:
                    _Logger.Info($"Event {e.ScheduledEvent.EventID} triggered for {e.ScheduledFor}");

                    //_DiscoverabilityEventTask allows for async tasking for use with Unit Testing.
                    _DiscoverabilityEventTask = ProcessDiscoverabilityEvent(e.ScheduledEvent.EventID);
                    // The task is stored in a field before it is awaited, so a caller can await
                    // the same work.
                    await _DiscoverabilityEventTask;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on the thread pool and does nothing once the feature's count reaches 2. On count 0
        /// it schedules the next toast and then shows the first. On count 1 it unregisters the
        /// event and shows the last one. For example, with count 0 and the triggered flag false, it
        /// registers now+7 days and then shows the toast, and the count becomes 1.
        /// </summary>
        private Task ProcessDiscoverabilityEvent(EventID eventId)
        {
            return Task.Run(() =>
            {
                if (eventId == (EventID)Events.PrivacyDicoverabilityMicCamera)
                {
                    if (PersistentSettings.MicCameraDiscoverabilityDisplayCount.Value < MaxDiscoverabilityDisplayCount)
                    {
                        // A count below 1 means this is the first display, so a follow-up is
                        // needed. The delay is 1 day if the feature has been used and 7 days if
                        // not.
                        if (PersistentSettings.MicCameraDiscoverabilityDisplayCount.Value < 1)
                        {
                            //re-register on last display count (for 2 displays)
                            var timeSpan = PersistentSettings.HadMicCameraPrivacyFeatureTriggered.Value ?
                                KeyPressedAgainSpan : NoActionAgainSpan;
                            ScheduleDiscoverabilityToast((int)eventId, DateTime.Now.Add(timeSpan));
                        }
                        else
                        {
                            // This is the second and final display, so the remaining event for
                            // this ID is dropped.
                            Scheduler.UnregisterEvent((EventID)Events.PrivacyDicoverabilityMicCamera);
                        }

                        // The count increments inside ShowDiscoverabilityToast, after the
                        // scheduling decision above has read it.
                        ShowDiscoverabilityToast((int)eventId);
                    }

                }
                else if (eventId == (EventID)Events.PrivacyDicoverabilitySafeScreen)
                {
                    // The safe-screen branch mirrors the mic/camera one above but uses its own
                    // count and triggered flag.
                    if (PersistentSettings.SafeScreenDiscoverabilityDisplayCount.Value < MaxDiscoverabilityDisplayCount)
                    {
                        if (PersistentSettings.SafeScreenDiscoverabilityDisplayCount.Value < 1)
                        {
                            var timeSpan = PersistentSettings.HadSafeScreenPrivacyFeatureTriggered.Value ?
                                KeyPressedAgainSpan : NoActionAgainSpan;
                            ScheduleDiscoverabilityToast((int)eventId, DateTime.Now.Add(timeSpan));
                        }
                        else
                        {
                            Scheduler.UnregisterEvent((EventID)Events.PrivacyDicoverabilitySafeScreen);
                        }

                        ShowDiscoverabilityToast((int)eventId);
                    }
                }

            });
        }

        /// <inheritdoc/>
        protected override void OnNotification(
            Guid eventId,
            string source,
            string eventType,
            IReadOnlyList<NotificationArgument> args)
        {
            // Only event types that parse as PrivacyStatusAlertType are acted on. Any other type
            // is logged here and otherwise ignored.
            _Logger.Info($"OnNotification: {eventType}");

            if (Enum.TryParse(eventType, out PrivacyStatusAlertType alertType))
            {
                //re-register toast.
                switch (alertType)
                {
                    // Any mic or camera lock or unlock counts as use of the mic/camera feature.
                    // Only the first such notification changes the schedule, because the helper
                    // checks the persisted triggered flag.
                    case PrivacyStatusAlertType.Privacy_MicUnlocked:
                    case PrivacyStatusAlertType.Privacy_MicLocked:
                    case PrivacyStatusAlertType.Privacy_CameraLocked:
                    case PrivacyStatusAlertType.Privacy_CameraUnlocked:
                        ScheduleDiscoverabilityToastOnlyOneTime((int)Events.PrivacyDicoverabilityMicCamera);
                        break;
                    case PrivacyStatusAlertType.Privacy_SafeScreenOn:
                    case PrivacyStatusAlertType.Privacy_SafeScreenOff:
                        ScheduleDiscoverabilityToastOnlyOneTime((int)Events.PrivacyDicoverabilitySafeScreen);
                        break;

                }

                // The status toast is shown for every parsed alert, whether or not discoverability
                // toasts are finished.
                ShowPrivacyStatusOSD(alertType);
            }
        }

        /// <summary>
        /// Enabling passes the friendly names as they are. Disabling pairs each name with
        /// "IPrivacy". A false result from the toast service is logged, and exceptions are caught
        /// and logged, so a settings change never throws from here.
        /// </summary>
        private void EnablePrivacyNotifications(List<string> friendlyNames, bool isEnabled)
        {
            try
            {
                var toast = CommandRouter.Get<IToast>();

                // Enables privacy notifications
                if (isEnabled)
                {
                    if (!toast.EnableByFriendlyNames(friendlyNames))
                    {
                        _Logger.Error("Privacy: Failed to EnableByFriendlyNames by Toast.");
                    }
                }
                else
                {
                    // Disable notifications
                    var settingNames = friendlyNames.Select(x => new System.Tuple<string, string>(x, "IPrivacy")).ToList();
                    if (!toast.DisableByFriendlyNames(settingNames))
                    {
                        _Logger.Error("Privacy: Failed to DisableByFriendlyNames by Toast.");
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(" Exception happened in IToast Enable/DisableByFriendlyName", ex);
            }
        }

        /// <summary>
        /// Parses the changed setting values; returns true if the new value is valid and differs from the old one.
        /// </summary>
        private bool ParseChangedSettings(ValueChangedEventArgs e, out bool valueTo)
        {
            // Example cases: "False"→"True" returns true with valueTo true. "True"→"True" returns
            // false. An unparseable old value with "False" as the new value returns true, because
            // the change cannot be ruled out.
            bool isFromByException = false;
            _Logger.Info($"{nameof(PluginSettings_ValueChanged)}: {e.Name}: {e.ValueFrom} => {e.ValueTo}");

            // Parse from value if from value is invalid then mark it (isFromByException) as true.
            if (!bool.TryParse(e.ValueFrom.ToString(), out bool valueFrom))
            {
                isFromByException = true;
            }

            // Parse to value, if this value is invalid then return false
            if (!bool.TryParse(e.ValueTo.ToString(), out valueTo))
            {
                return false;
            }

            // Unchanged value then return false.
            if (!isFromByException && valueFrom == valueTo) return false;

            return true;
        }

        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Matches on the last part of the setting name against the property names in
            // PersistentSettings. Each switch enables or disables a pair of notification codes
            // together.
            switch (e.Name.LastPart)
            {
                case nameof(PersistentSettings.CameraPrivacyNotifications):
                    if (ParseChangedSettings(e, out bool isCameraEnabled))
                    {
                        EnablePrivacyNotifications(new List<string> { nameof(NotificationCode.Privacy_CameraUnlocked), nameof(NotificationCode.Privacy_CameraLocked) }, isCameraEnabled);
                    }
                    break;
                case nameof(PersistentSettings.MicPrivacyNotifications):
                    if (ParseChangedSettings(e, out bool isMicEnabled))
                    {
                        EnablePrivacyNotifications(new List<string> { nameof(NotificationCode.Privacy_MicUnlocked), nameof(NotificationCode.Privacy_MicLocked) }, isMicEnabled);
                    }
                    break;
                case nameof(PersistentSettings.SafeScreenPrivacyNotifications):
                    if (ParseChangedSettings(e, out bool isSafeScreenEnabled))
                    {
                        EnablePrivacyNotifications(new List<string> { nameof(NotificationCode.Privacy_SafeScreenOn), nameof(NotificationCode.Privacy_SafeScreenOff) }, isSafeScreenEnabled);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Registers only when no pending event with this ID is already due before the requested
        /// time. An event counts as pending if it has never fired or last fired before its exact
        /// time. For example, with a pending event at now+15 minutes, a request for now+1 day is
        /// skipped. With a pending event at now+7 days, a request for now+15 minutes is registered.
        /// </summary>
        private void ScheduleDiscoverabilityToast(int eventId, DateTime time)
        {
            // Register an event to schedule the toast discoverability
            if (!Scheduler.GetEvents().Any(
                evt => evt.EventID == (EventID)eventId
                       && (!evt.LastTriggeredTime.HasValue || evt.LastTriggeredTime < evt.ExactTime)
                       && evt.ExactTime < time))
            {
                Scheduler.RegisterOneTimeEvent((EventID)eventId, time);
            }
        }

        /// <summary>
        /// Show discoverability to be triggered only one time.
        /// </summary>
        /// <param name="eventId"></param>
        private void ScheduleDiscoverabilityToastOnlyOneTime(int eventId)
        {
            // Reacts only to the first status notification per feature. Count 0 schedules a toast
            // 15 minutes out, count 1 schedules one a day out, and count 2 schedules nothing, but
            // the flag is still set.
            if (eventId == (int)Events.PrivacyDicoverabilityMicCamera)
            {
                if (!PersistentSettings.HadMicCameraPrivacyFeatureTriggered.Value)
                {
                    // The flag is set before scheduling. It also decides the 1-day instead of
                    // 7-day follow-up delay in ProcessDiscoverabilityEvent.
                    PersistentSettings.HadMicCameraPrivacyFeatureTriggered.Value = true;

                    if (PersistentSettings.MicCameraDiscoverabilityDisplayCount.Value == 0)
                    {
                        ScheduleDiscoverabilityToast(eventId, DateTime.Now.Add(KeyPressedFirstSpan));
                    }
                    else if (PersistentSettings.MicCameraDiscoverabilityDisplayCount.Value < MaxDiscoverabilityDisplayCount)
                    {
                        ScheduleDiscoverabilityToast(eventId, DateTime.Now.Add(KeyPressedAgainSpan));
                    }
                }
            }
            else if (eventId == (int)Events.PrivacyDicoverabilitySafeScreen)
            {
                if (!PersistentSettings.HadSafeScreenPrivacyFeatureTriggered.Value)
                {
                    PersistentSettings.HadSafeScreenPrivacyFeatureTriggered.Value = true;

                    if (PersistentSettings.SafeScreenDiscoverabilityDisplayCount.Value == 0)
                    {
                        ScheduleDiscoverabilityToast(eventId, DateTime.Now.Add(KeyPressedFirstSpan));
                    }
                    else if (PersistentSettings.SafeScreenDiscoverabilityDisplayCount.Value < MaxDiscoverabilityDisplayCount)
                    {
                        ScheduleDiscoverabilityToast(eventId, DateTime.Now.Add(KeyPressedAgainSpan));
                    }
                }
            }
        }

        /// <summary>
        /// GetToastPrivacyDiscoverabilityDescriptionKey
        /// </summary>
        /// <returns></returns>
        private string GetToastPrivacyDiscoverabilityDescriptionKey()
        {
            // Uses the combined key when both mic and camera are supported, or when neither is. It
            // uses a single-device key when only one is supported.
            if (PrivacyManager.IsCameraPrivacySupported && PrivacyManager.IsMicrophonePrivacySupported)
            {
                return "Toast_Privacy_Discoverability_Description";
            }
            else if (PrivacyManager.IsCameraPrivacySupported)
            {
                return "Toast_PrivacyCamera_Discoverability_Description";
            }
            else if (PrivacyManager.IsMicrophonePrivacySupported)
            {
                return "Toast_PrivacyMicrophone_Discoverability_Description";
            }
            return "Toast_Privacy_Discoverability_Description";
        }

        /// <summary>
        /// Show Toast to tell user that Cla/Mla are supported on this system and they can be cintrolled by drop and press.
        /// </summary>
        private void ShowDiscoverabilityToast(int eventId)
        {
            // The count increments before the toast is added, so it advances even when Add does
            // not return Success.
            string descriptionId = null;
            string action = null;
            string subject = null;

            // Ready to show toast.
            if (eventId == (int)Events.PrivacyDicoverabilityMicCamera)
            {
                ++PersistentSettings.MicCameraDiscoverabilityDisplayCount.Value;
                descriptionId = GetToastPrivacyDiscoverabilityDescriptionKey();
                action = PrivacyToastAction.PrivacyMicCameraDiscoverabilityFindOutMore.ToString();
                subject = "PrivacyMicCameraDiscoverabilityToast";
            }
            else if (eventId == (int)Events.PrivacyDicoverabilitySafeScreen)
            {
                ++PersistentSettings.SafeScreenDiscoverabilityDisplayCount.Value;
                descriptionId = "Toast_PrivacySafeScreen_Discoverability_Description";
                action = PrivacyToastAction.PrivacySafeScreenDiscoverabilityFindOutMore.ToString();
                subject = "PrivacSafeScreenDiscoverabilityToast";
            }

            var data = new Torritix.Enterprise.Client.Framework.Contract.Toast.GenericActionCenterTemplate(subject, "IPrivacy", string.Empty, descriptionId);
            // The action string given to the button is what OnUserAction later parses back into a
            // PrivacyToastAction.
            data.AddButton("Toast_Privacy_Discoverability_Button1", action);
            var result = CommandRouter.Get<IToast>().Add(data.ToToast());
            if (result != ToastAddRemoveResult.Success)
            {
                _Logger.Error($"{nameof(Privacy)}: Failed to send Toast notification for {data.ToToast().FriendlyName}.");
            }
        }

        private void ShowPrivacyStatusOSD(PrivacyStatusAlertType privacyStatusType)
        {
            string descriptionId = null;

            // Maps each alert to a description key. CameraLocked is replaced by the "press again"
            // hint while fewer than 3 hints have been shown and both checks pass. Because of the
            // short-circuit, neither check is queried once the limit is reached.
            switch (privacyStatusType)
            {
                case PrivacyStatusAlertType.Privacy_MicUnlocked:
                    descriptionId = "MicUnlocked";
                    break;
                case PrivacyStatusAlertType.Privacy_MicLocked:
                    descriptionId = "MicLocked";
                    break;
                case PrivacyStatusAlertType.Privacy_CameraLocked:
                    descriptionId = "CameraLocked";
                    // display hint toast by press again.
                    if ((PersistentSettings.CameraLockedPressAgainDisplayCount.Value < MAX_UPD_HINT_COUNT) && IsUpdEnabled && IsVisionOrCameraSensor)
                    {
                        descriptionId = "CameraLocked_Hint_Press_Again_For_UPD";
                        ++PersistentSettings.CameraLockedPressAgainDisplayCount.Value;
                    }
                    break;
                case PrivacyStatusAlertType.Privacy_CameraUnlocked:
                    descriptionId = "CameraUnlocked";
                    break;
                case PrivacyStatusAlertType.Privacy_SafeScreenOn:
                    descriptionId = "SafeScreenOn";
                    break;
                case PrivacyStatusAlertType.Privacy_SafeScreenOff:
                    descriptionId = "SafeScreenOff";
                    break;
            }
            // Telemetry is sent only when the toast service accepts the status toast, and it is
            // tagged with the alert's enum name.
            if (ShowOSD(privacyStatusType.ToString(), descriptionId))
            {
                SendToastTriggeredTelemetry(privacyStatusType.ToString());
            }
        }

        private bool ShowOSD(string friendName, string descriptionId)
        {
            // Status messages use a dialog template, while discoverability toasts use an action
            // center template with a button.
            var oldToast = new GenericDialogTemplate(friendName, "IPrivacy", string.Empty, descriptionId);

            var addRemoveResult = CommandRouter.Get<IToast>().Add(oldToast.ToToast());
            if (addRemoveResult != ToastAddRemoveResult.Success)
            {
                _Logger.Error($"{nameof(Privacy)}: Failed to send Toast notification for {oldToast.ToToast().FriendlyName} result: {addRemoveResult}.");
            }

            // The result is returned as a bool, so the caller can send telemetry only for toasts
            // that were accepted.
            return addRemoveResult == ToastAddRemoveResult.Success;
        }

        private void SendToastTriggeredTelemetry(string friendlyName)
        {
            try
            {
                // Sends a "DO-Toast-" tag plus the friendly name, with State set to Triggered.
                // Failures are logged and not rethrown.
                CommandRouter.Get<ITelemetry>()
                    .Send(new ComplexEvent(new EventTag($"DO-Toast-{friendlyName}"), new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("State", "Triggered")
                        }));
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(SendToastTriggeredTelemetry)}() Unable to send telemetry", ex);
            }

        }
    }
}
