/*
 * Drives a collaboration touchpad through an agent wrapper as a framework plugin. The lifecycle
 * overrides first check an exclusion list and read a BIOS attribute. They open the device only
 * when that attribute reads Enabled, push the stored button, click-mode and brightness preferences
 * to it, and then initialize the VoIP apps service. VoIP and BIOS alert notifications,
 * device-change and sleep/resume events, hibernate events and device callbacks all reach the
 * wrapper under the instance lock _Lock, while the reported touchpad state is guarded by the
 * separate static _StateLock. BIOS alert events are debounced through a one-shot timer before a
 * brightness level is chosen, and tap counts gathered during a meeting are flushed to the gains
 * service when the meeting state drops to a no-meeting state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Privacy;
using Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin.CollaborationTouchpadAgent;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using min = Torritix.Obviria.Configuration;
using System.Timers;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Message.StatusChange;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Client.Framework.Interfaces;
using System.Diagnostics.CodeAnalysis;
using LorveVan;
using System.Management;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using LorveVan.Market;

namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// Two locks are used: _Lock serializes calls into the agent wrapper together with the
    /// initialize state, and _StateLock guards only _State, so GetCurrentState does not wait on
    /// _Lock.
    /// </summary>
    [PluginInfo(
        "B0392615-299D-4945-A250-9CBA0F43ECD9",
        "CollaborationTouchpad",
        Version = "1.0",
        Description = "Collaboration Touchpad Plugin.")]
    [PluginRequires(Id = "FD5463B3-0A94-440E-A7B0-B4105504FBBA", Version = "1.0")]
    public sealed class CollaborationTouchpad : Plugin<CollaborationTouchpad>, Contract.CollaborationTouchpad.ICollaborationTouchpad
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static readonly Obviria.Logger.ILog _Logger = Obviria.Logger.LogManager.GetLogger(typeof(CollaborationTouchpad));

        /// <summary>
        /// StateLock
        /// </summary>
        private static readonly object _StateLock = new object();

        /// <summary>
        /// ClickModeDoubleRecognitionInterval
        /// Any two clicks made within this time period or less than this time period will be treated as one double click
        /// </summary>
        private const ushort DoubleTapInterval = 500;

        /// <summary>
        /// The discoverability time span
        /// </summary>
        private static readonly TimeSpan DiscoverabilityTimeSpan = TimeSpan.FromDays(14);

        /// <summary>
        /// Wrapper object to CTPAgent
        /// </summary>
        private CollaborationTouchpadAgent.ICTPAgentWrapper _CTPAgentWrapperInstance = null;

        /// <summary>
        /// The wrapper is created on first access and reused afterwards; CreateSettingsHandler,
        /// OnStart and every device call go through this property, so whichever of them runs first
        /// creates the instance.
        /// </summary>
        private CollaborationTouchpadAgent.ICTPAgentWrapper _CTPAgentWrapper
        {
            get => _CTPAgentWrapperInstance ?? (_CTPAgentWrapperInstance = new CollaborationTouchpadAgent.CTPAgentWrapper());
        }

        /// <summary>
        /// Flag that represents if _CTPAgentWrapper is initialized.
        /// </summary>
        private Contract.CollaborationTouchpad.InitializeResult _InitializeResult = Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_NONE;

        /// <summary>
        /// These delegates are bound in the constructor and handed to the wrapper during a
        /// successful Initialize; keeping them in fields keeps the same instances referenced for as
        /// long as the plugin lives.
        /// </summary>
        private CollaborationTouchpadAgent.CTPAgentWrapper.CTPButtonPressCallback _CTPButtonPressCallback;
        private CollaborationTouchpadAgent.CTPAgentWrapper.CTPStatusChangeCallback _CTPStatusChangeCallback;

        /// <summary>
        /// _Lock
        /// </summary>
        private readonly object _Lock = new object();

        /// <summary>
        /// _State of the plugin
        /// </summary>
        private Contract.CollaborationTouchpad.State _State;

        /// <summary>
        /// BIOS attribute name for CollaborationTouchpad
        /// </summary>
        private const string BIOSATTRIBUTE_COLLABORATION_TOUCHPAD = "CollaborationTouchpad";

        /// <summary>
        /// BIOS attribute value name enabled
        /// </summary>
        private const string BIOSATTRIBUTE_ENABLED = "Enabled";

        /// <summary>
        /// BIOS attribute value name at invalid
        /// </summary>
        private const string BIOSATTRIBUTE_INVALID = "Invalid";

        /// <summary>
        /// The current ALS status
        /// </summary>
        private string _CurrentAlsStatus = AlsStatusChangeNormal;

        /// <summary>
        /// ALS status change bright
        /// </summary>
        private const string AlsStatusChangeBright = "AlsStatusChange_Bright";

        /// <summary>
        /// ALS status change normal
        /// </summary>
        private const string AlsStatusChangeNormal = "AlsStatusChange_Normal";

        /// <summary>
        /// ALS status change dark
        /// </summary>
        private const string AlsStatusChangeDark = "AlsStatusChange_Dark";

        /// <summary>
        /// _DelayALSTimer
        /// </summary>
        private Timer _DelayALSTimer;

        /// <summary>
        /// The ALS event type
        /// </summary>
        private string _ALSEventType = "";

        /// <summary>
        /// IVoipApps
        /// </summary>
        private IVoipApps _IVoipApps;

        /// <summary>
        /// The meeting state
        /// </summary>
        private Contract.VoipApps.MeetingState _MeetingState = Contract.VoipApps.MeetingState.NoApp;

        /// <summary>
        /// Gets or sets the collaboration entry.
        /// </summary>
        private CollaborationEntry _CollaborationEntry = new CollaborationEntry();

        /// <summary>
        /// _DeviceChangeWatcher
        /// </summary>
        private ManagementEventWatcher _DeviceChangeWatcher;

        /// <summary>
        /// Bios Attribute Result
        /// </summary>
        private string _BiosAttributeResult;

        /// <summary>
        /// Indicate if VoipApps is initilized
        /// </summary>
        private bool _VoipAppsInitialized = false;

        /// <summary>
        /// Checks if the Collaboration feature is excluded from the installation
        /// </summary>
        private Func<bool> _IsCollaborationFeatureNotInstalled = () =>
            LorveVan.ConfigurationManager.GetExclusionList().Contains("ICollaboration");

        /// <summary>
        /// Reads a BIOS attribute, returns "Invalid" if it can't be read
        /// </summary>
        private Func<string, string> _GetBiosAttribute = (attributeName) =>
        {
            // BiosIntfAgent reports a status and an out value; the value is only returned when the
            // status is Success.
            BiosIntfStatus status = BiosIntfAgent.GetAttribute(attributeName, out string attributeValue);
            _Logger.Info("GetBiosAttribute for " + attributeName + ". Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ".");
            if (status != BiosIntfStatus.Success)
            {
                _Logger.Info("Not Support GetBiosAttribute for " + attributeName + ". Status: " + Enum.GetName(typeof(BiosIntfStatus), status) + ".");
                // Any non-success status collapses to "Invalid", which Initialize treats the same
                // as a disabled attribute, because it accepts only a case-insensitive "Enabled".
                return BIOSATTRIBUTE_INVALID;
            }
            return attributeValue;
        };

        /// <summary>
        /// The callbacks are bound once here, so each later Initialize, including one after a
        /// disconnect or a failed open, registers the same delegate instances.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public CollaborationTouchpad(IAgent agent) : base(agent)
        {
            _CTPButtonPressCallback = CTPButtonPressCallback;
            _CTPStatusChangeCallback = CTPStatusChangeCallback;
        }

        [ExcludeFromCodeCoverage]
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            // Combines the static Settings handler with a proxy handler built from the agent
            // wrapper; reading _CTPAgentWrapper here creates the wrapper if nothing has done so
            // yet.
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true),
                new ProxySettingsHandler(ProxySettings.Create(_CTPAgentWrapper))
            };
        }

        /// <summary>
        /// Runs the setup that does not need the device: it resolves the VoIP service, starts the
        /// wrapper's logger in the local data folder, binds the persistent settings, hooks
        /// hibernate events and caches the BIOS attribute that Initialize checks later.
        /// </summary>
        protected override void OnStart()
        {
            // When the exclusion list contains ICollaboration, each lifecycle method returns here,
            // so none of the fields below are assigned and no listeners are hooked.
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                return;
            }
            _IVoipApps = CommandRouter.Get<IVoipApps>();
            _CTPAgentWrapper.InitializeLogger(ApplicationData.LocalFolder);
            PreparePersistentSettingsFile();
            // This is hooked in OnStart rather than OnActivate, so hibernate events still arrive
            // while the plugin is deactivated; the handler acts only while the device is open.
            Hibernate.EventOccurred += Hibernate_EventOccurred;
            // The attribute is read once per start, so a change to the BIOS setting is seen only
            // after the plugin is stopped and started again.
            _BiosAttributeResult = _GetBiosAttribute(BIOSATTRIBUTE_COLLABORATION_TOUCHPAD);
        }

        /// <summary>
        /// Tears down in the reverse order of setup: listeners first, then the device, then the
        /// VoIP service, and last the wrapper's logger that OnStart started.
        /// </summary>
        protected override void OnStop()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                return;
            }
            // The sleep/resume and hibernate listeners are unhooked before Uninitialize, so no new
            // event reaches the handlers that reopen or activate the device while it is being
            // closed.
            SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
            SystemEventsListener.CloseSleepResumeEventListener();
            Hibernate.EventOccurred -= Hibernate_EventOccurred;

            Uninitialize();

            // The VoIP service is uninitialized only if this plugin initialized it. The flag is
            // then cleared so that a later activation or device reconnect initializes the service
            // again.
            if (_VoipAppsInitialized)
            {
                _IVoipApps.UnInitialize();
                _VoipAppsInitialized = false;
            }

            _CTPAgentWrapper.UnInitializeLogger();
        }

        protected override void OnActivate()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                // Marks the plugin as failing a hard dependency and skips every subscription and
                // device step below.
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.CollaborationKLTrialNotStated);
                return;
            }
            // Removing the handler before adding it keeps exactly one subscription if OnActivate
            // runs more than once. Delegates built from the same method and target compare equal,
            // so the removal matches an earlier addition.
            PluginSettings.ValueChanged -= new ValueChangedEventHandler(PluginSettings_ValueChanged);
            PluginSettings.ValueChanged += new ValueChangedEventHandler(PluginSettings_ValueChanged);

            // Clearing first leaves the notification set as exactly the five events listed below,
            // whatever was enabled before.
            DisableNotifying();
            EnableNotifying(Torritix.Enterprise.Client.Framework.Notification.NotifyingActivationMode.Always,
                new Torritix.Enterprise.Client.Framework.Notification.NotifyIncluding(
                    Contract.VoipApps.VoipAppsEvent.OnMeetingStateChanged,
                    Contract.VoipApps.VoipAppsEvent.OnButtonPressed,
                    Contract.VoipApps.VoipAppsEvent.OnButtonVisibilityChanged,
                    Contract.VoipApps.VoipAppsEvent.OnChatMessageStateChanged,
                    Contract.BiosAlert.BiosAlertEvent.OnEvent));

            // The VoIP service is initialized only when the device opened. For any other result,
            // on a detachable touchpad, RefreshCTPState retries both steps when a device change
            // arrives.
            if (Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN == Initialize())
            {
                _VoipAppsInitialized = _IVoipApps.Initialize();
            }

            // Only a detachable touchpad gets the device-change watcher and the sleep/resume
            // listener. A fixed one is opened only here and afterwards reacts only to hibernate
            // exit.
            if (_CTPAgentWrapper.IsDetachable())
            {
                // OnDeactivate and OnStop neither stop nor clear the watcher, so this null check
                // keeps a single watcher and a single subscription across repeated activations.
                if (_DeviceChangeWatcher == null)
                {
                    // Win32_DeviceChangeEvent fires when any device arrives or is removed, not
                    // only the touchpad, so the handler checks touchpad presence again each time.
                    _DeviceChangeWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent"));
                    _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
                    _DeviceChangeWatcher.EventArrived += DeviceChange_EventArrived;
                    _DeviceChangeWatcher.Start();
                    _Logger.Info("DeviceChangeWatcher RegestryEvent watcher started");
                }

                // Uses the same remove-then-add pattern as the settings handler, which avoids a
                // second subscription when activation repeats.
                SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
                SystemEventsListener.SystemEvent += OnSystemEventTriggered;
                SystemEventsListener.StartSleepResumeEventListener();
            }
        }

        /// <summary>
        /// Mirrors OnActivate, but unlike OnStop it leaves the hibernate hook and the wrapper's
        /// logger in place, so a later OnActivate can reopen the device without a restart.
        /// </summary>
        protected override void OnDeactivate()
        {
            if (_IsCollaborationFeatureNotInstalled())
            {
                _Logger.Warn("User doesn't install Collaboration feature.");
                return;
            }
            PluginSettings.ValueChanged -= new ValueChangedEventHandler(PluginSettings_ValueChanged);

            SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
            SystemEventsListener.CloseSleepResumeEventListener();

            DisableNotifying();

            Uninitialize();

            if (_VoipAppsInitialized)
            {
                _IVoipApps.UnInitialize();
                _VoipAppsInitialized = false;
            }
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <returns>Result of initialize</returns>
        private Contract.CollaborationTouchpad.InitializeResult Initialize()
        {
            // Holds _Lock for the whole sequence. C# locks are re-entrant on the same thread, so
            // the nested SetCTPBrightnessLevel call below, which takes the same lock, does not
            // block.
            lock (_Lock)
            {
                // OPEN and BIOS_NOT_ENABLED are returned unchanged on repeated calls from
                // OnActivate or RefreshCTPState. NONE, NO_CTP and OPEN_CTP_EXCLUSIVE_FAILED fall
                // through and try the wrapper again. OPEN becomes NONE again only after a
                // successful Uninitialize.
                if (Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN == _InitializeResult ||
                    Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_BIOS_NOT_ENABLED == _InitializeResult)
                {
                    _Logger.Warn(string.Format($"Initialize: _InitializeResult is {_InitializeResult}, return immediately."));


                    return _InitializeResult;
                }

                // Check if the BIOS settings is enabled
                if (!string.Equals(_BiosAttributeResult, BIOSATTRIBUTE_ENABLED, StringComparison.OrdinalIgnoreCase))
                {
                    // A null attribute (when OnStart returned early) or "Invalid" fails this check
                    // just like a real disabled value. Nothing here resets BIOS_NOT_ENABLED, so
                    // every later call returns it immediately.
                    _Logger.Warn("Bios setting for CTP is not enabled or doesn't have attribute.");
                    PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.CollaborationKLTrialNotStated);
                    DisableNotifying();
                    _InitializeResult = Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_BIOS_NOT_ENABLED;
                    return _InitializeResult;
                }

                // Preferences are pushed only after a successful open. Because Uninitialize sets
                // the result back to NONE, a reconnected device receives all of them again here.
                CollaborationTouchpadAgent.InitResult initializeRet = _CTPAgentWrapper.Initialize();

                switch (initializeRet)
                {
                    case CollaborationTouchpadAgent.InitResult.OK:
                        // The feature switch comes from the framework Settings, while the button,
                        // click-mode and brightness choices come from the file-backed
                        // PersistentSettings.
                        _CTPAgentWrapper.EnableFeature(Settings.State.Value);
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Share, Convert.ToBoolean(PersistentSettings.ShareButton));
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Microphone, Convert.ToBoolean(PersistentSettings.MicrophoneButton));
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Camera, Convert.ToBoolean(PersistentSettings.CameraButton));
                        _CTPAgentWrapper.EnableSingleButton(ButtonID.Chat, Convert.ToBoolean(PersistentSettings.ChatButton));
                        // DOUBLE_CLICK is chosen when ButtonDoubleTap converts to true. The
                        // interval constant is passed in both modes, and the same expression is
                        // repeated after hibernate exit and after a reconnect.
                        _CTPAgentWrapper.SetClickMode(Convert.ToBoolean(PersistentSettings.ButtonDoubleTap) ? CollaborationTouchpadAgent.ClickMode.DOUBLE_CLICK : CollaborationTouchpadAgent.ClickMode.SINGLE_CLICK, DoubleTapInterval);
                        _CTPAgentWrapper.EnableChatBreathing(Convert.ToBoolean(PersistentSettings.ChatIndication));
                        // The callbacks are registered after every configuration call above, so
                        // button and status events from the device reach this plugin only from
                        // this point on.
                        _CTPAgentWrapper.SetCTPButtonPressCallback(_CTPButtonPressCallback);
                        _CTPAgentWrapper.SetCTPStatusChangeCallback(_CTPStatusChangeCallback);
                        //if ALS is off(false), light needs to be set based on user's preference

                        if (!PersistentSettings.AutoBrightness)
                        {
                            // With manual brightness the stored level is applied again.
                            // SetCTPBrightnessLevel itself returns false straight away when
                            // AutoBrightness is on, so this guard matches that one.
                            SetCTPBrightnessLevel(PersistentSettings.BrightnessLLevel);
                        }

                        PluginStateInfo = PluginStateInfo.Busy;
                        _InitializeResult = Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN;
                        break;
                    // A missing touchpad also reports Busy, as a successful open does, so an
                    // absent detachable touchpad is not reported as a failure. Only the
                    // exclusive-open failure is reported as a hard dependency failure.
                    case CollaborationTouchpadAgent.InitResult.NO_CTP:
                        PluginStateInfo = PluginStateInfo.Busy;
                        _InitializeResult = Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_NO_CTP;
                        _Logger.Info("The CTP device is absent");
                        break;
                    // This is the only wrapper result that also disables notifications. Because
                    // the result is not one of the two that return early, a later Initialize call
                    // still tries the wrapper again.
                    case CollaborationTouchpadAgent.InitResult.OPEN_CTP_EXCLUSIVE_FAILED:
                        PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.CtpOpenTouchpadExclusiveFailed);
                        _InitializeResult = Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN_CTP_EXCLUSIVE_FAILED;
                        DisableNotifying();
                        break;
                }

                // An InitResult that is not listed above leaves _InitializeResult and
                // PluginStateInfo as they were, and that earlier value is the one returned.
                _Logger.Info($"initializeRet = {initializeRet}");
                return _InitializeResult;
            }
        }

        /// <summary>
        /// Unintialize
        /// </summary>
        /// <returns>Result</returns>  
        private bool Uninitialize()
        {
            lock (_Lock)
            {
                // Only an open device is closed. Every other state, including NO_CTP and
                // BIOS_NOT_ENABLED, reports true without calling the wrapper.
                if (_InitializeResult != Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN)
                {
                    _Logger.Warn(string.Format($"Uninitialize: _InitializeResult is {_InitializeResult}, return immediately."));
                    return true;
                }

                bool ret = _CTPAgentWrapper.UnInitialize();
                _Logger.Info(string.Format($"{nameof(Uninitialize)} UnInitialize result: {ret}"));

                // If the close fails, the state stays OPEN, so a later Uninitialize tries again
                // and RefreshCTPState still treats the device as open.
                if (ret)
                {
                    _InitializeResult = Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_NONE;
                }

                return ret;
            }
        }

        /// <summary>
        /// Hiernate_EventOccurred
        /// </summary>
        /// <param name="sender">An object that represents the object firing the event.</param>
        /// <param name="e">The hibernate status.</param>
        private void Hibernate_EventOccurred(object sender, HibernateStatus e)
        {
            // Runs under _Lock, so a hibernate exit cannot interleave with Initialize, a device
            // refresh or notification handling.
            lock (_Lock)
            {
                _Logger.Info($"Hibernate event occurs, {e}");

                // resume from hiernate
                if (e == HibernateStatus.Exit &&
                    Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN == _InitializeResult)
                {
                    // The touchpad is first set to the no-meeting state and resynced;
                    // SyncUpVoipAppState at the end then brings the VoIP side up to date.
                    _CTPAgentWrapper.Activate(CTPState.DEACTIVATED_NO_ACTIVE_MEETING);
                    _CTPAgentWrapper.UpdateCTPState();
                    _CTPAgentWrapper.SetClickMode(Convert.ToBoolean(PersistentSettings.ButtonDoubleTap) ? CollaborationTouchpadAgent.ClickMode.DOUBLE_CLICK : CollaborationTouchpadAgent.ClickMode.SINGLE_CLICK, DoubleTapInterval);

                    //if ALS is off(false), light needs to be set based on user's preference
                    if (!PersistentSettings.AutoBrightness)
                    {
                        SetCTPBrightnessLevel(PersistentSettings.BrightnessLLevel);
                    }

                    _IVoipApps?.SyncUpVoipAppState();
                }
            }
        }

        /// <summary>
        /// PluginSettings_ValueChanged
        /// </summary>
        /// <param name="sender">The settings manager.</param>
        /// <param name="e">An Torritix.Enterprise.Client.Framework.Settings.ValueChangedEventArgs 
        /// object that contains the event data.</param>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Only the last part of the setting name is matched, so a change whose name ends in
            // State switches the device feature on or off. Every other name is ignored.
            lock (_Lock)
            {
                _Logger.Info($"{nameof(PluginSettings_ValueChanged)}: LastPart {e.Name.LastPart}, ValueFrom {e.ValueFrom}, ValueTo {e.ValueTo}");

                switch (e.Name.LastPart)
                {
                    case "State":
                        bool state;
                        // ValueTo is turned into text and parsed. A value other than "True" or
                        // "False" (in any case) leaves the device unchanged.
                        if (Boolean.TryParse(e.ValueTo.ToString(), out state))
                        {
                            _CTPAgentWrapper.EnableFeature(state);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// PreparePersistentSettingsFile
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void PreparePersistentSettingsFile()
        {
            // Failures are logged and swallowed, so OnStart goes on to hook hibernate events and
            // read the BIOS attribute even when the file cannot be bound.
            try
            {
                // First one is read/write one
                string collaborationSettingsFile = ApplicationData.GetLocalPathName("CollaborationTouchpad.cfg");
                min.ConfigManager.Configure(typeof(PersistentSettings),
                    new min.Selector.FirstReadLastWriteSelector(
                        new min.Storage.XmlFileStorage(collaborationSettingsFile)),
                    true);
                _Logger.Info("CollaborationTouchpad Persistent settings file configured.");
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(PreparePersistentSettingsFile)}: Exception: ", e);
            }
        }

        /// <summary>
        /// CTPButtonPressCallback
        /// 
        /// CTP button pressed callback function, for the buttons except for power button
        /// </summary>
        /// <param name="button">Pressed button ID defined in ButtonID/param>
        /// <param name="on">Button state</param>
        [ExcludeFromCodeCoverage]
        private void CTPButtonPressCallback(ButtonID button, bool on)
        {
            try
            {
                // Exceptions thrown before CTPButtonPressCallbackIInternal returns its task are
                // caught here. Anything thrown inside its Task.Run body is held in the returned
                // task, which this method discards.
                CTPButtonPressCallbackIInternal(button, on);
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(CTPButtonPressCallback)}: Exception", e);
            }
        }

        /// <summary>
        /// Forwards a touchpad tap to the VoIP service and counts it during a meeting. It then
        /// sends telemetry and, when enabled, a privacy hint toast on a background task whose Task
        /// is returned.
        /// </summary>
        private Task CTPButtonPressCallbackIInternal(ButtonID button, bool on)
        {
            _IVoipApps.SetButtonOn(button, on, true);
            // Update CollaborationEntry
            if (_IVoipApps.GetMeetingState() == MeetingState.InMeeting)
            {
                // Taps count toward the gains entry only while the VoIP service reports InMeeting.
                // Taps made while Paired are not counted.
                UpdateGainsData(button);
            }
            return Task.Run(() =>
            {
                // Maps each meeting button to the telemetry key sent with its state. For example,
                // a camera tap that turns the camera on sends CameraTap=ON under the CTP-TapStatus
                // tag.
                Dictionary<ButtonID, string> ButtonTypes = new Dictionary<ButtonID, string>
                {
                    { ButtonID.Microphone, "MicrophoneTap"},
                    { ButtonID.Camera, "CameraTap"},
                    { ButtonID.Chat, "ChatTap"},
                    { ButtonID.Share, "ScreenshareTap"},
                };
                var data = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>(ButtonTypes[button], on ? "ON" : "OFF"),
                };

                CommandRouter?.Get<ITelemetry>()?.Send(new ComplexEvent(new EventTag("CTP-TapStatus"), data));

                // Toasts are considered only when a button was switched on and the
                // TouchpadHWMuteNotification setting is enabled. Switching a button off sends
                // telemetry only.
                if (!on || !Settings.TouchpadHWMuteNotification.Value)
                {
                    return;
                }

                // Notify the user when the hardware privacy state blocks the tapped button
                var privacyProvider = CommandRouter?.Get<IPrivacy>();
                // No toast is shown unless the privacy plugin is present, is not stopped and
                // supports camera or microphone privacy.
                if (privacyProvider == null || privacyProvider.GetPluginState().State == PluginState.Stopped || !privacyProvider.IsCameraOrMicrophonePrivacySupported())
                {
                    return;
                }

                if (button == ButtonID.Microphone)
                {
                    // A true IPrivacy.MicrophoneStatus value ends the task here without a toast;
                    // only a false value leads to the microphone overlay.
                    if ((bool)CommandRouter?.Get<Contract.Settings.ISettings>()?.GetValue(new Contract.Settings.SettingsName("IPrivacy.MicrophoneStatus")))
                    {
                        return;
                    }

                    // The overlay toast has a single Esc key as its main key. A failed add is
                    // logged and not retried.
                    var microphoneNotification = new Contract.Toast.GenericDialogTemplate("CollaborationTouchPadF4UnmuteMicrophoneOverlayNotification", "ICollaboration", "Overlay_Collaboration_F4_Unmute_Microphone_Title", string.Empty);
                    microphoneNotification.AddKey("Overlay_Esc", "Esc", PressKey.Main);
                    ToastAddRemoveResult addStatus = (CommandRouter?.Get<IToast>()).Add(microphoneNotification.ToToast());
                    if (addStatus != ToastAddRemoveResult.Success)
                    {
                        _Logger.Error($"sent f4 umnute microphone notification failed with code {addStatus}");
                        return;
                    }
                }
                else if (button == ButtonID.Camera)
                {
                    // The camera check is the inverse of the microphone one: the toast is shown
                    // only when IPrivacy.CameraShutter reads true.
                    if (!(bool)CommandRouter?.Get<Contract.Settings.ISettings>()?.GetValue(new Contract.Settings.SettingsName("IPrivacy.CameraShutter")))
                    {
                        return;
                    }

                    var cameraNotification = new Contract.Toast.GenericDialogTemplate("CollaborationTouchPadF9UnlockCameraOverlayNotification", "ICollaboration", "Overlay_Collaboration_F9_Unlock_Camera_Title", string.Empty);
                    cameraNotification.AddKey("Overlay_Esc", "Esc", PressKey.Main);
                    ToastAddRemoveResult addStatus = (CommandRouter?.Get<IToast>()).Add(cameraNotification.ToToast());
                    if (addStatus != ToastAddRemoveResult.Success)
                    {
                        _Logger.Error($"sent f9 unlock camera notification failed with code {addStatus}");
                    }
                }
            });
        }

        /// <summary>
        /// Updates gains data.
        /// </summary>
        /// <param name="buttonID">The button identifier.</param>
        private void UpdateGainsData(ButtonID buttonID)
        {
            // Each meeting button increments its own counter in the current entry, and any other
            // button is ignored. The counters keep growing until SendGainsData swaps in a fresh
            // entry.
            switch (buttonID)
            {
                case ButtonID.Camera:
                    _CollaborationEntry.CameraTapCount++;
                    break;
                case ButtonID.Microphone:
                    _CollaborationEntry.MicphoneTapCount++;
                    break;
                case ButtonID.Chat:
                    _CollaborationEntry.ChatTapCount++;
                    break;
                case ButtonID.Share:
                    _CollaborationEntry.ScreenShareTapCount++;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends the gains data.
        /// </summary>
        private Task SendGainsData()
        {
            return Task.Run(() =>
            {
                CommandRouter?.Get<IGains>()?.SendGainsData(_CollaborationEntry);
                // Replacing the entry after sending starts the next meeting's counts from zero.
                // For example, three camera taps in one meeting are sent as CameraTapCount 3, and
                // the next meeting starts again at 0.
                _CollaborationEntry = new CollaborationEntry();
            });
        }

        /// <summary>
        /// CTPStatusChangeCallback
        /// 
        /// CTP status change callback function
        /// </summary>
        /// <param name="state">CTP's new status defined in CTPAgentWrapper.CTPState</param> 
        [ExcludeFromCodeCoverage]
        private void CTPStatusChangeCallback(CTPState state)
        {
            try
            {
                // The state update is guarded by _StateLock, not _Lock, so this device callback
                // does not wait for a thread that holds _Lock during a wrapper call.
                lock (_StateLock)
                {
                    _Logger.Info("CTPStatusChangeCallback: Status: " + Enum.GetName(typeof(CollaborationTouchpadAgent.CTPState), state));
                    // ACTIVATED and ACTIVATED_TEMPORARY both report Activated. A state that is not
                    // listed, such as DEACTIVATED_SYSTEM_SUSPEND, leaves _State as it was but
                    // still triggers the client refresh below.
                    switch (state)
                    {
                        case CollaborationTouchpadAgent.CTPState.ACTIVATED:
                        case CollaborationTouchpadAgent.CTPState.ACTIVATED_TEMPORARY:
                            // EnableDKLEvents(true) takes effect only when AutoBrightness is on,
                            // while the deactivated cases below pass false straight through to
                            // BiosIntfWrapper.
                            EnableDKLEvents(true);
                            _State = Contract.CollaborationTouchpad.State.Activated;
                            break;
                        case CollaborationTouchpadAgent.CTPState.DEACTIVATED_NO_ACTIVE_MEETING:
                            EnableDKLEvents(false);
                            _State = Contract.CollaborationTouchpad.State.DeactivatedNoActiveMeeting;
                            break;
                        case CollaborationTouchpadAgent.CTPState.DEACTIVATED_SWIPE_OFF_TEMPORARILY:
                            EnableDKLEvents(false);
                            _State = Contract.CollaborationTouchpad.State.DeactivatedSwipeOffTemporarily;
                            break;
                        case CollaborationTouchpadAgent.CTPState.DEACTIVATED_TABLETMODE_OFF_TEMPORARILY:
                            EnableDKLEvents(false);
                            _State = Contract.CollaborationTouchpad.State.DeactivatedTabletModeOffTemporarily;
                            break;
                    }
                }
                // The refresh is queued after _StateLock is released, so clients are told to read
                // the state again only after the new value has been stored.
                NotifyClientRefresh();
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(CTPStatusChangeCallback)}: Exception", e);
            }
        }

        /// <summary>
        /// On user action.
        /// </summary>
        /// <param name="actionInfo">Action info</param>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            // Action names are parsed against CollaborationTouchpadToastAction; a name that does
            // not parse is logged and ignored.
            if (!Enum.TryParse(actionInfo.Action, out CollaborationTouchpadToastAction action))
            {
                _Logger.Error($"OnUserAction: Invalid action '{actionInfo.Action}'");
                return;
            }

            switch (action)
            {
                case CollaborationTouchpadToastAction.CollaborationTouchpadDiscoverabilityFindOutMore:
                    _Logger.Info("OnUserAction: User Click FindOutMore");
                    // MaxValue stops the discoverability toast for good: the meeting handler
                    // computes DateTime.Now minus MaxValue, a negative span, and that is never
                    // larger than 14 days.
                    PersistentSettings.DiscoverabilityDisplayTime = DateTime.MaxValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the discoverability toast.
        /// </summary>
        private void ShowDiscoverabilityToast()
        {
            // With no touchpad attached, the toast is skipped and nothing is recorded, so the next
            // qualifying NoApp event tries again.
            if (!IsCTPPresent())
            {
                _Logger.Info("ShowDiscoverabilityToast, CTP doesn't present, ignore pop up toast.");
                return;
            }

            var discoverabilityToast = new GenericActionCenterTemplate("CTPDiscoverabilityToast", "ICollaborationTouchpad", string.Empty, "Toast_CTP_Discoverability_Description");
            discoverabilityToast.AddButton("Toast_CTP_Discoverability_Button1", CollaborationTouchpadToastAction.CollaborationTouchpadDiscoverabilityFindOutMore.ToString(), ToastButtonType.Support);

            // A failed add returns before the display time is recorded, so a toast that failed to
            // show does not count as a showing.
            if (CommandRouter.Get<IToast>().Add(discoverabilityToast.ToToast()) != ToastAddRemoveResult.Success)
            {
                _Logger.Error($"CollaborationTouchpad: Failed to send Toast notification for {discoverabilityToast.ToToast().FriendlyName}.");
                return;
            }

            // The first successful showing stores the current time, and any later showing stores
            // MaxValue. With the 14-day rule this allows two showings: for example, one on day 0,
            // a second on a NoApp event on day 15, and none after that.
            if (PersistentSettings.DiscoverabilityDisplayTime == DateTime.MinValue)
            {
                PersistentSettings.DiscoverabilityDisplayTime = DateTime.Now;
            }
            else
            {
                PersistentSettings.DiscoverabilityDisplayTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Gets the current state
        /// </summary>
        /// <returns>Current state</returns>
        public Contract.CollaborationTouchpad.State GetCurrentState()
        {
            // Returns the last state stored by CTPStatusChangeCallback, or the enum's default
            // value before the first callback arrives.
            lock (_StateLock)
            {
                return _State;
            }
        }

        /// <summary>
        /// Check if CTP supports bidirection swipe
        /// </summary>
        public bool IsSupportBiDirectionSwipe()
        {
            // Holds _Lock, so the query does not interleave with Initialize or Uninitialize on the
            // wrapper.
            lock (_Lock)
            {
                return _CTPAgentWrapper.IsSupportBiDirectionSwipe();
            }
        }

        /// <summary>
        /// Check if CTP exists
        /// </summary>
        /// <returns>CTP exists or not</returns>
        public bool IsCTPPresent()
        {
            // Takes _Lock; callers that already hold it, such as RefreshCTPState and
            // SetCTPBrightnessLevel, re-enter it on the same thread.
            lock (_Lock)
            {
                return _CTPAgentWrapper.IsCTPPresent();
            }
        }

        /// <summary>
        /// Set CTP auto brightness according to ALS (automatic == true) or not
        /// </summary>
        /// <param name="automatic">True to be automatic, or false for external control</param>
        /// <returns>True/false for successful/failed, or no ctp</returns>
        public bool SetCTPAutoBrightness(bool automatic)
        {
            lock (_Lock)
            {
                // The preference is stored first because EnableDKLEvents and SetCTPBrightnessLevel
                // both read AutoBrightness. Storing true lets EnableDKLEvents(true) through, and
                // storing false lets SetCTPBrightnessLevel go ahead instead of returning false.
                PersistentSettings.AutoBrightness = automatic;
                EnableDKLEvents(automatic);
                bool ret = automatic;
                // Automatic mode returns true without touching the light. Manual mode applies the
                // stored level again and returns the result of that call.
                if (!automatic)
                {
                    ret = SetCTPBrightnessLevel(PersistentSettings.BrightnessLLevel);
                }
                // Without a device this still reports success, because the preference has been
                // stored.
                return ret || !IsCTPPresent();
            }
        }

        /// <summary>
        /// Gets the automatic brightness.
        /// </summary>
        public bool GetCTPAutoBrightness()
        {

            // Reads the stored preference without taking _Lock.
            return PersistentSettings.AutoBrightness;
        }
                

        /// <summary>
        /// Set CTP brightness light
        /// </summary>
        /// <param name="brightness">The brightness light to be set</param>
        /// <returns>Ture/False for success/failure, of feature is automatic enabled</returns>
        public bool SetCTPBrightnessLevel(Contract.CollaborationTouchpad.LedBrightnessLevel brightness)
        {
            // In automatic mode the request is rejected before the lock is taken, and no level is
            // stored.
            if (PersistentSettings.AutoBrightness)
                return false;
            lock (_Lock)
            {
                // Presence is read before the write so that, with no device attached, the level is
                // still saved and the call reports true. For example, a level set while undocked
                // is stored and applied on the next successful Initialize when brightness is
                // manual.
                bool isCTPPresent = IsCTPPresent();
                var ret = _CTPAgentWrapper.SetCTPBrightness(brightness);
                if (ret || !isCTPPresent)
                {
                    PersistentSettings.BrightnessLLevel = brightness;
                }
                return (ret || !isCTPPresent);
            }
        }

        /// <summary>
        /// Get CTP brightness light
        /// </summary>
        /// <returns>Brightness light</returns>
        public Contract.CollaborationTouchpad.LedBrightnessLevel GetCTPBrightnessLevel()
        {
            // Without a device the stored level is returned; with one, the level is read back from
            // the hardware.
            if (!IsCTPPresent())
            {
                return PersistentSettings.BrightnessLLevel;
            }
            return _CTPAgentWrapper.GetCTPBrightness();
        }

        /// <summary>
        /// When disable ALS, also need to disable Torritix KL
        /// </summary>
        /// <param name="enable"> ALS </param>
        private void EnableDKLEvents(bool enable)
        {
            // Enabling is ignored while AutoBrightness is off, but disabling always reaches
            // BiosIntfWrapper.
            if (PersistentSettings.AutoBrightness == false && enable == true)
            {
                /*if the ALS is present or not, in default, set to false to not read ALS if ALS exists
                If user doesn't want to controll by ALS, set this to false. */
                return;
            }
            BiosIntfWrapper.EnableDKLEvents(enable);
        }

        /// <summary>
        /// Send Refresh message to clients
        /// </summary>
        private void NotifyClientRefresh()
        {
            Task.Run(() =>
            {
                // Runs on a pool thread and attaches the client info only when RequestContext
                // reports an external context; otherwise null is passed.
                RequestContext.IsExternal(out ExternalRequestContext extReqCtx);
                CommandRouter.Get<IClientAnnunciator>()?.SendMessage(new Contract.ClientAnnunciator.RefreshMessage(ContractManager.GetImplementedContract(this), extReqCtx?.ClientInfo));
            });
        }

        /// <summary>
        /// Send to clients the changed settings
        /// </summary>
        /// <param name="name">setting name</param>
        /// <param name="from">previous value</param>
        /// <param name="to">new value</param>
        private void NotifyClientSettings(string name, object from, object to)
        {
            // The setting name is sent with an ICollaborationTouchpad. prefix, so DevicePresent
            // becomes ICollaborationTouchpad.DevicePresent, along with the old and new values as
            // given.
            Task.Run(() =>
            {
                CommandRouter.Get<IClientAnnunciator>()?.SendMessage(new Contract.ClientAnnunciator.SettingsChangedMessage(ContractManager.GetImplementedContract(this), new List<Contract.ClientAnnunciator.ChangedSettings>()
                {
                    new Contract.ClientAnnunciator.ChangedSettings(new Contract.Settings.SettingsName("ICollaborationTouchpad." + name), from, to)
                }));
            });
        }

        /// <summary>
        /// Plugin notification processor.
        /// </summary>
        /// <param name="eventId">The event id.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="args">The notification.</param>
        protected override void OnNotification(
                        Guid eventId,
                        string source,
                        string eventType,
                        IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            // do not block and call methods into Arbitrator as we cannot 
            // guarantee order of subscription.
            Task.Run(() =>
            {
                // Each notification is handled on its own pool thread under _Lock, so the handlers
                // run one at a time. Neither Task.Run nor the lock promises that two notifications
                // queued close together are handled in the order they arrived.
                lock (_Lock)
                {
                    _Logger.Info($"Received notification {eventId}, {eventType}");

                    // Dispatch is by event id. The event type string is passed through and logged,
                    // and for BIOS alerts it becomes the pending alert type.
                    if (eventId == VoipAppsEvent.OnMeetingStateChanged)
                    {
                        HandleVoipMeetingStateChanged(eventType, args);
                    }
                    else if (eventId == VoipAppsEvent.OnButtonPressed)
                    {
                        HandleVoipButtonPressed(eventType, args);
                    }
                    else if (eventId == VoipAppsEvent.OnChatMessageStateChanged)
                    {
                        HandleChatMessageStateChanged(eventType, args);
                    }
                    else if (eventId == VoipAppsEvent.OnButtonVisibilityChanged)
                    {
                        HandleButtonVisibilityChanged(eventType, args);
                    }
                    else if (eventId == BiosAlertEvent.OnEvent)
                    {
                        HandleBiosAlertEvent(eventType, args);
                    }
                }
            });
        }

        /// <summary>
        /// Called under _Lock from OnNotification. Each alert stops and disposes any pending timer
        /// and arms a new one-shot timer, so in a burst of alerts only the last one reaches
        /// InitializeTimedEvent, which reads _ALSEventType when it fires.
        /// </summary>
        private void HandleBiosAlertEvent(string eventType, IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            _Logger.Info($"{nameof(HandleBiosAlertEvent)}: {eventType}");
            //cancel the timer to check ALS status after 2 seconds, moved from enter dock to undock.
            if (_DelayALSTimer != null)
            {
                _DelayALSTimer.Stop();
                _DelayALSTimer.Dispose();
            }
            // when resume from sleep, ALS status is default to Normal, then trigger event, wait for a while, then check the real status.
            // that can avoid Dk handle ALS event, after read ALS status, dock is Dark.
            if (String.IsNullOrEmpty(_ALSEventType))
            {
                // For the first alert the timer keeps the System.Timers.Timer default interval of
                // 100 ms, so that alert is acted on almost at once.
                _DelayALSTimer = new Timer();
                _DelayALSTimer.Elapsed += new ElapsedEventHandler(InitializeTimedEvent);
                _DelayALSTimer.Enabled = true;
                _DelayALSTimer.AutoReset = false;
            }
            // if there's already an ALS event, create new timer, update ALS event type, so that last ALS event can be canceled
            // and the current ALS event needs to be withheld 2 second to get the real ALS status
            else
            {
                // _ALSEventType is never cleared, so every alert after the first takes this path
                // and waits 2000 ms. For example, alerts at 0 s and 1.5 s leave only the second
                // one, which is applied at about 3.5 s.
                _DelayALSTimer = new Timer
                {
                    Interval = 2000
                };
                _DelayALSTimer.Elapsed += new ElapsedEventHandler(InitializeTimedEvent);
                _DelayALSTimer.Enabled = true;
                _DelayALSTimer.AutoReset = false;
            }
            // The type is stored after the timer is armed. The timer callback needs _Lock, which
            // the caller holds, so it cannot read this field before the assignment.
            _ALSEventType = eventType;
        }

        /// <summary>
        /// Sends the session information.
        /// </summary>
        /// <param name="sessionInfo">The session information.</param>
        private void SendTelemetrySessionInfo(string sessionInfo)
        {
            // Sends the provider label under the CTP-SessionInfo tag on a pool thread.
            Task.Run(() =>
            {
                var data = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("SessionInfo", sessionInfo),
                };
                CommandRouter?.Get<ITelemetry>()?.Send(new ComplexEvent(new EventTag("CTP-SessionInfo"), data));
            });
        }

        /// <summary>
        /// HandleVoipMeetingStateChanged
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="args">The args.</param>
        private void HandleVoipMeetingStateChanged(string eventType, IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            // Only the first argument is read, and only when it is a MeetingStateEventArgs.
            // Anything else is ignored, and _MeetingState is then left unchanged.
            if (args.Count > 0)
            {
                //Always expected to arrive the valid event args, and no need to check the connected device number
                Contract.VoipApps.MeetingStateEventArgs eventArg = args[0].Value as Contract.VoipApps.MeetingStateEventArgs;
                if (eventArg != null)
                {
                    _Logger.Info($"{nameof(HandleVoipMeetingStateChanged)}: app = {eventArg.Provider}: state = {Enum.GetName(typeof(MeetingState), eventArg.State)}");

                    switch (eventArg.State)
                    {
                        case MeetingState.InMeeting:
                        {
                            // Session telemetry is sent only when activation succeeds and the
                            // previous state was not Paired, so a change from Paired to InMeeting
                            // does not send a second session.
                            if (_CTPAgentWrapper.Activate(CTPState.ACTIVATED))
                            {
                                if (_MeetingState != MeetingState.Paired)
                                {
                                    SendTelemetrySessionInfo(Enum.GetName(typeof(VoipAppProvider), eventArg.Provider) ?? "");
                                }
                            }
                        }
                        break;
                        case MeetingState.Paired:
                        {
                            if (_CTPAgentWrapper.Activate(CTPState.ACTIVATED_TEMPORARY))
                            {
                                // Paired sessions are labelled with the provider name followed by
                                // -unpaired. If the provider value has no enum name, Enum.GetName
                                // returns null and the label is just -unpaired.
                                SendTelemetrySessionInfo(Enum.GetName(typeof(VoipAppProvider), eventArg.Provider) + "-unpaired");
                            }
                        }
                        break;
                        case MeetingState.Authenticating:
                        case MeetingState.NotReady:
                        case MeetingState.NoApp:
                            {
                                // All three no-meeting states deactivate the touchpad and flush
                                // the tap counters, so the counts gathered during a meeting are
                                // sent once it ends.
                                _CTPAgentWrapper.Activate(CTPState.DEACTIVATED_NO_ACTIVE_MEETING);
                                _ = SendGainsData();

                                //Now when getting a message indicating the Meeting state has changed to NoApp, 
                                //this will check the states of Is Camera In Use, Is Camera On, and Is Microphone In Use, 
                                //and will not show a toast if any of these states are false.

                                IReadOnlyDictionary <VoipAppProvider, VoipAppState> getVoipAppState = _IVoipApps.GetVoipAppState();
                                // The toast path applies only to NoApp, and only when the VoIP
                                // service still holds a state for that provider.
                                if (eventArg.State == MeetingState.NoApp &&
                                    getVoipAppState.TryGetValue(eventArg.Provider, out var currentState))
                                {
                                    //States must indicate that the app was launched from a tile and is no longer paired.
                                    if (currentState == VoipAppState.InApp ||
                                        currentState == VoipAppState.CameraInUse ||
                                        currentState == VoipAppState.CameraTurnedOn)
                                    {
                                        //Do not pop the notification if the settings are false
                                        //Check for temporary override of deactivate
                                        if (Settings.State.GetValue() &&
                                            _State != Contract.CollaborationTouchpad.State.DeactivatedTabletModeOffTemporarily)
                                        {
                                            // MinValue means the toast has never been shown;
                                            // otherwise more than 14 days must have passed since
                                            // the stored time. For example, a time stored 10 days
                                            // ago gives a 10-day span and no toast, while 15 days
                                            // gives a toast.
                                            if (PersistentSettings.DiscoverabilityDisplayTime == DateTime.MinValue ||
                                                DateTime.Now - PersistentSettings.DiscoverabilityDisplayTime > DiscoverabilityTimeSpan)
                                            {
                                                ShowDiscoverabilityToast();
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                    // This is recorded for every parsed event, including states not handled above,
                    // so the next InMeeting check compares against the latest state.
                    _MeetingState = eventArg.State;
                }
            }
        }

        /// <summary>
        /// HandleVoipButtonPressed
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="args">The arguments.</param>
        private void HandleVoipButtonPressed(string eventType, IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                //Always expected to arrive the valid event args, and no need to check the connected device number
                Contract.VoipApps.ButtonPressEventArgs eventArg = args[0].Value as Contract.VoipApps.ButtonPressEventArgs;
                if (eventArg != null)
                {
                    _Logger.Info($"{nameof(HandleVoipButtonPressed)}: app = {eventArg.Provider}: id ={eventArg.ButtonId}: state = {eventArg.On}");

                    // Copies the VoIP side's on or off state for the button onto the touchpad
                    // light.
                    _CTPAgentWrapper.SetButtonLight(eventArg.ButtonId, eventArg.On);
                }
            }
        }

        /// <summary>
        /// HandleChatMessageStateChanged
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="args">The arguments.</param>
        private void HandleChatMessageStateChanged(string eventType, IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                //Always expected to arrive the valid event args, and no need to check the connected device number
                Contract.VoipApps.ChatMessageEventArgs eventArg = args[0].Value as Contract.VoipApps.ChatMessageEventArgs;
                if (eventArg != null)
                {
                    _Logger.Info($"{nameof(HandleChatMessageStateChanged)}: app = {eventArg.Provider}: Available: {eventArg.NewChatMessage}");

                    // A new chat message makes the chat button breathe, and false stops it.
                    _CTPAgentWrapper.SetButtonBreathing(ButtonID.Chat, eventArg.NewChatMessage);
                }
            }
        }

        /// <summary>
        /// Handles the IVocipApps ButtonVisibiltyEvent
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="args">The arguments.</param>
        private void HandleButtonVisibilityChanged(string eventType, IReadOnlyList<Contract.Notification.NotificationArgument> args)
        {
            if (args.Count > 0)
            {
                //Always expected to arrive the valid event args, and no need to check the connected device number
                Contract.VoipApps.ButtonVisibiltyEventArgs eventArg = args[0].Value as Contract.VoipApps.ButtonVisibiltyEventArgs;
                if (eventArg != null)
                {
                    _Logger.Info($"{nameof(HandleButtonVisibilityChanged)}: app = {eventArg.Provider}: id ={eventArg.ButtonId}: state = {eventArg.Visible}");

                    _CTPAgentWrapper.SetButtonVisible(eventArg.ButtonId, eventArg.Visible);
                }
            }
        }

        /// <summary>
        /// InitializeTimedEvent, do check if there is after 2 seconds.
        /// </summary>
        /// <param name="source">Not used</param>
        /// <param name="e">Not used</param>
        private void InitializeTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a timer thread and takes _Lock, so it waits for any notification handler or
            // refresh in progress before reading _ALSEventType.
            lock (_Lock)
            {
                //move these 2 lines in the lock, to avoid race condition.
                string AlsEventType = _ALSEventType;
                // The level is read before and after the change, so clients are told only when the
                // effective level actually differs.
                Contract.CollaborationTouchpad.LedBrightnessLevel oldLevel = GetCTPBrightnessLevel();
                // When the stored status is dark, a first level is set from the alert code.
                // ARE_NOT_PRESENT or ENTERING_DOCK, matched as StatusChange.<name> in any case,
                // give ALS2, and any other alert gives ALS1. The status checks below can then
                // override that level.
                if (String.Compare(_CurrentAlsStatus, AlsStatusChangeDark, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    if (string.Compare("StatusChange." + Enum.GetName(typeof(StatusChangeEventCode), StatusChangeEventCode.ARE_NOT_PRESENT),
                                           AlsEventType,
                                           StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare("StatusChange." + Enum.GetName(typeof(StatusChangeEventCode), StatusChangeEventCode.ENTERING_DOCK),
                                           AlsEventType,
                                           StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _CTPAgentWrapper.SetCTPBrightness(Contract.CollaborationTouchpad.LedBrightnessLevel.ALS2);
                    }
                    else
                    {
                        _CTPAgentWrapper.SetCTPBrightness(Contract.CollaborationTouchpad.LedBrightnessLevel.ALS1);
                    }
                }
                // Sync with actual light, in case it is changed by other reasons e.g. keyboard illumination.
                if (String.Compare(AlsStatusChangeBright, AlsEventType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Bright, normal and dark alert strings set ALS4, ALS3 and a
                    // keyboard-dependent level and update _CurrentAlsStatus. An alert matching
                    // none of them leaves both unchanged; for example, a dark status plus
                    // ENTERING_DOCK ends at ALS2 with the status still dark.
                    _CTPAgentWrapper.SetCTPBrightness(Contract.CollaborationTouchpad.LedBrightnessLevel.ALS4);
                    _CurrentAlsStatus = AlsStatusChangeBright;
                }
                else if (String.Compare(AlsStatusChangeNormal, AlsEventType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _CTPAgentWrapper.SetCTPBrightness(Contract.CollaborationTouchpad.LedBrightnessLevel.ALS3);
                    _CurrentAlsStatus = AlsStatusChangeNormal;
                }
                else if (String.Compare(AlsStatusChangeDark, AlsEventType, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // In the dark case the touchpad level follows the keyboard illumination mode:
                    // Manual or Auto give ALS2, and any other mode gives ALS1.
                    IPowerManagement pwmt = CommandRouter?.Get<IPowerManagement>();
                    var kbstate = pwmt?.GetKeyboardIlluminationCurrentState();
                    if ((kbstate.Mode == Contract.PowerManagement.KeyboardIlluminationMode.Manual) ||
                        (kbstate.Mode == Contract.PowerManagement.KeyboardIlluminationMode.Auto))
                    {
                        _CTPAgentWrapper.SetCTPBrightness(Contract.CollaborationTouchpad.LedBrightnessLevel.ALS2);
                    }
                    else
                    {
                        _CTPAgentWrapper.SetCTPBrightness(Contract.CollaborationTouchpad.LedBrightnessLevel.ALS1);
                    }
                    _CurrentAlsStatus = AlsStatusChangeDark;
                }
                Contract.CollaborationTouchpad.LedBrightnessLevel newLevel = GetCTPBrightnessLevel();
                // The level read back is stored even when it did not change, so PersistentSettings
                // follows the hardware after each timer run.
                PersistentSettings.BrightnessLLevel = newLevel;
                // This message is sent directly under _Lock instead of through
                // NotifyClientSettings, and its name is built from the contract type as
                // ICollaborationTouchpad.BrightnessLevel. Both levels are sent as strings, for
                // example ALS3 to ALS4 after a bright alert.
                if (oldLevel != newLevel)
                {
                    CommandRouter.Get<IClientAnnunciator>()?.SendMessage(new Contract.ClientAnnunciator.SettingsChangedMessage(typeof(Contract.CollaborationTouchpad.ICollaborationTouchpad),
                                                                                                                              new List<Contract.ClientAnnunciator.ChangedSettings>()
                                                                                                                              {
                                                                                                                              new Contract.ClientAnnunciator.ChangedSettings(
                                                                                                                              new Contract.Settings.SettingsName(typeof(Contract.CollaborationTouchpad.ICollaborationTouchpad).Name + ".BrightnessLevel"),
                                                                                                                              oldLevel.ToString(), newLevel.ToString())
                                                                                                                              }));
                }
            }
        }

        /// <summary>
        /// Device_Change_Event_Arrived
        /// </summary>
        /// <param name="sender">DeviceChange event sender</param>
        /// <param name="e">DeviceChange Event data</param>
        private void DeviceChange_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // WMI delivers events on its own thread. The work is moved to a pool thread and
            // serialized with the other event sources through _Lock.
            Task.Run(() =>
            {
                lock (_Lock)
                {
                    RefreshCTPState();
                }
            });
        }

        /// <summary>
        /// RefreshCTPState
        /// </summary>
        private void RefreshCTPState()
        {
            // Must be called with _Lock held; both of its callers take the lock before calling.
            var isCTPPresent = IsCTPPresent();
            _Logger.Debug($"{nameof(RefreshCTPState)}, isCtpPresent:{isCTPPresent}, _InitializeResult:{_InitializeResult}");
            // Acts only on a change. Present but not open means the touchpad was just connected,
            // and absent but open means it was removed. Present and open, or absent and not open,
            // does nothing.
            if (isCTPPresent && _InitializeResult != Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN)
            {
                _Logger.Info("A CTP device has been connected");
                // VoIP initialization is tried only when the open succeeds and has not already
                // happened. The steps after this block run whatever Initialize returned.
                if (Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN == Initialize() && !_VoipAppsInitialized)
                {
                    _VoipAppsInitialized = _IVoipApps.Initialize();
                }

                _CTPAgentWrapper.UpdateCTPState();
                _CTPAgentWrapper.SetClickMode(Convert.ToBoolean(PersistentSettings.ButtonDoubleTap) ? CollaborationTouchpadAgent.ClickMode.DOUBLE_CLICK : CollaborationTouchpadAgent.ClickMode.SINGLE_CLICK, DoubleTapInterval);
                // Clients are told that DevicePresent changed from False to True.
                NotifyClientSettings("DevicePresent", false.ToString(), true.ToString());
                
                // If a meeting or pairing is already under way, the touchpad is activated to
                // match: ACTIVATED for InMeeting and ACTIVATED_TEMPORARY for Paired. Each button's
                // light and visibility is then copied again from the VoIP service's button states.
                if (MeetingState.InMeeting == _IVoipApps.GetMeetingState() || MeetingState.Paired == _IVoipApps.GetMeetingState())
                {
                    _CTPAgentWrapper.Activate(MeetingState.InMeeting == _IVoipApps.GetMeetingState()
                    ? CTPState.ACTIVATED : CTPState.ACTIVATED_TEMPORARY);
                    //Here to confirm CTP light status(if button is on or off, visible or not) is consistent with the state of Vocip plugin (on or off, visiable or not)
                    //This is happened when CTP is disabled and enabled.
                    foreach (KeyValuePair<Contract.VoipApps.ButtonID, Contract.VoipApps.ButtonState> entry in _IVoipApps.GetButtonsState())
                    {
                        _CTPAgentWrapper.SetButtonLight(entry.Key, entry.Value.On);
                        _CTPAgentWrapper.SetButtonVisible(entry.Key, entry.Value.Visible);
                    }
                }
            }
            else if (!isCTPPresent && _InitializeResult == Contract.CollaborationTouchpad.InitializeResult.INITIALIZE_OPEN)
            {
                _Logger.Info("A CTP device has been disconnected");
                // The close result is not checked. If the close fails, the state stays OPEN, and
                // the next device-change event tries again.
                Uninitialize();
                NotifyClientSettings("DevicePresent", true.ToString(), false.ToString());
            }
        }

        /// <summary>
        /// Called when [system event triggered].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="payload">The payload.</param>
        private void OnSystemEventTriggered(SystemEventType type, object payload)
        {
            // Moved to a pool thread and run under _Lock like the other event sources. Events
            // other than Sleep, or with a payload that is not a SleepStatus, are ignored.
            Task.Run(() =>
            {
                lock (_Lock)
                {
                    _Logger.Info($"{nameof(OnSystemEventTriggered)} ({type} - {payload}) is triggered");

                    if (type == SystemEventType.Sleep && payload is SleepStatus)
                    {
                        if ((SleepStatus)payload == SleepStatus.ResumeSuspend)
                        {
                            // On resume the watcher handler is removed and added again, so it is
                            // attached exactly once whether or not a suspend detached it.
                            if (_DeviceChangeWatcher != null)
                            {
                                _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
                                _DeviceChangeWatcher.EventArrived += DeviceChange_EventArrived;
                            }
                            // RefreshCTPState handles a touchpad connected or removed during
                            // sleep. The wrapper is then resynced and activated again from the
                            // VoIP meeting state, even if nothing changed.
                            RefreshCTPState();
                            _CTPAgentWrapper.UpdateCTPState();
                            MeetingState state = _IVoipApps.GetMeetingState();
                            if (MeetingState.InMeeting == state || MeetingState.Paired == state)
                            {
                                _CTPAgentWrapper.Activate(MeetingState.InMeeting == state ? CTPState.ACTIVATED : CTPState.ACTIVATED_TEMPORARY);
                            }
                            _IVoipApps?.SyncUpVoipAppState();
                        }
                        else
                        {
                            // Any other SleepStatus detaches the watcher handler, so device events
                            // during suspend are not handled. It also puts the touchpad into
                            // DEACTIVATED_SYSTEM_SUSPEND, which CTPStatusChangeCallback does not
                            // map to a new _State.
                            if (_DeviceChangeWatcher != null)
                            {
                                _DeviceChangeWatcher.EventArrived -= DeviceChange_EventArrived;
                            }
                            _CTPAgentWrapper.Activate(CTPState.DEACTIVATED_SYSTEM_SUSPEND);
                        }
                    }
                }
            });
        }
    }
}
