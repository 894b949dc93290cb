/*
 * Runs a plugin that finds every non-public class in its own assembly that implements
 * IVoipApplication, creates one instance of each on start, subscribes to their events, and
 * unsubscribes and disposes them on stop. Callers pair Initialize and UnInitialize calls, and a
 * reference count starts and stops the applications' work. Button, chat and meeting events from
 * any application pass through _MeetingStateLock, where they are combined into one overall meeting
 * state and one active application, and changes are broadcast through CommandRouter. If more than
 * one application is in a meeting, the overall state becomes Multiple and a toast is shown a
 * limited number of times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Contract.VoipApps;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Microsoft.Win32;

namespace Torritix.Optimizer.Plugin.VoipAppsPlugin
{
    // See Plugin.cs in FrameworkCore for details about PluginInfoAttribute
    [PluginInfo("FD5463B3-0A94-440E-A7B0-B4105504FBBA", "VoipApps",
                Version = "1.0",
                Description = "Voip Applications (Zoom, Teams, Webex) Plugin.")]
    public sealed class VoipApps : Plugin<VoipApps>, IVoipApps
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(VoipApps));
        /// <summary>
        /// The only application in a meeting, or null. Only Application_MeetingStateChanged sets
        /// it, and only when exactly one application is Started or InProgress.
        /// ClearActiveApplication clears it.
        /// </summary>
        private IVoipApplication _ActiveApplication;
        /// <summary>
        /// Filled once per OnStart and emptied by OnStop, so a later OnStart does not add the
        /// applications twice.
        /// </summary>
        private List<IVoipApplication> _VoipApplications = new List<IVoipApplication>();
        private readonly object _MeetingStateLock = new object();
        /// <summary>
        /// The combined state of all applications, returned by GetMeetingState. It starts as Exited
        /// and is written only while _MeetingStateLock is held.
        /// </summary>
        private MeetingState _MeetingState = MeetingState.Exited;
        /// <summary>
        /// Counts Initialize calls not yet matched by UnInitialize. The applications are
        /// initialized only when it goes from 0 to 1 and uninitialized only when it goes from 1 to
        /// 0.
        /// </summary>
        private uint _ReferenceCount;
        private object _ReferenceLock = new object();

        // Default plugin constructor
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public VoipApps(Torritix.Client.Framework.Interfaces.IAgent agent) : base(agent)
        {
            // Do not throw an exception or perform any unnecessary process to ensure optimal performance
        }

        protected override void OnStart()
        {
            // DO NOT THROW and always call base.OnStart() FIRST

            base.OnStart();
            PreparePersistentSettingsFile();

            // Only non-public classes qualify, so a public type that implements IVoipApplication
            // is not picked up. Each match needs a parameterless constructor for
            // Activator.CreateInstance.
            var appTypes = Assembly.GetAssembly(GetType()).GetTypes()
                                    .Where(p => p.IsClass
                                                && !p.IsPublic
                                                && typeof(IVoipApplication).IsAssignableFrom(p));

            foreach (var type in appTypes)
            {
                var application = Activator.CreateInstance(type) as IVoipApplication;

                _VoipApplications.Add(application);

                // Subscribing here, before any Initialize call, means the handlers already exist
                // when an application first raises events.
                application.MeetingStateChanged += Application_MeetingStateChanged;
                application.ButtonPressed += Application_ButtonPressed;
                application.ButtonVisibilityChanged += Application_ButtonVisibilityChanged;
                application.ChatMessageChanged += Application_ChatMsgChanged;
                application.VoipAppStateChanged += AppInstance_VoipAppStateChanged;
            }
        }

        protected override void OnStop()
        {
            // DO NOT THROW and always call base.onStop() LAST
            base.OnStop();

            // Handlers are detached before Dispose, so events an application raises while shutting
            // down no longer reach this plugin.
            foreach (var app in _VoipApplications)
            {
                app.MeetingStateChanged -= Application_MeetingStateChanged;
                app.ButtonPressed -= Application_ButtonPressed;
                app.ButtonVisibilityChanged -= Application_ButtonVisibilityChanged;
                app.ChatMessageChanged -= Application_ChatMsgChanged;
                app.VoipAppStateChanged -= AppInstance_VoipAppStateChanged;
                app.Dispose();
            }

            _VoipApplications.Clear();
        }

        protected override void OnActivate()
        {
            // DO NOT THROW and always call base.OnActivate() FIRST
            base.OnActivate();

            // Marks the plugin Busy as soon as it is activated.
            base.PluginStateInfo = PluginStateInfo.Busy;
        }


        #region IVoipApps Members

        public bool Initialize()
        {
            lock (_ReferenceLock)
            {
                // Example: the first caller finds the count at 0, initializes every application
                // and leaves the count at 1. A second caller only raises it to 2. The method
                // returns true in every case.
                if (_ReferenceCount == 0)
                {
                    _VoipApplications.ForEach(app => { app.Initialize(); });
                }

                ++_ReferenceCount;

                _Logger.Info(String.Format("Initialize _ReferenceCount:{0}", _ReferenceCount));
            }

            return true;
        }

        public bool UnInitialize()
        {
            lock (_ReferenceLock)
            {
                // An unmatched call returns false and leaves the count alone. Without this check
                // the unsigned counter would wrap around from 0 to uint.MaxValue.
                if (_ReferenceCount == 0)
                {
                    _Logger.Warn(String.Format("UnInitialize _ReferenceCount:{0} should not less than zero.", _ReferenceCount));

                    return false;
                }

                --_ReferenceCount;

                _Logger.Info(String.Format("UnInitialize _ReferenceCount:{0}", _ReferenceCount));

                // Example: going from 2 to 1 does nothing more, but going from 1 to 0
                // uninitializes every application.
                if (_ReferenceCount == 0)
                {
                    _VoipApplications.ForEach(app => { app.UnInitialize(); });
                }
            }

            return true;
        }

        public IReadOnlyDictionary<VoipAppProvider, bool> SetButtonOn(ButtonID buttonId, bool buttonOn, bool onlyActiveApp = true, string TelemetryProvider = "")
        {
            Dictionary<VoipAppProvider, bool> result = new Dictionary<VoipAppProvider, bool>();

            // In active-only mode the result has at most one entry. If there is no active
            // application, it is empty.
            if (onlyActiveApp)
            {
                if (_ActiveApplication != null)
                {
                    result.Add(_ActiveApplication.Provider, _ActiveApplication.SetButtonOn(buttonId, buttonOn));

                    _Logger.Info(String.Format("SetButtonOn ActiveApplication:{0}, buttonId:{1}, buttonOn:{2}"
                                                , _ActiveApplication.Provider, buttonId, buttonOn));
                }
                else
                {
                    _Logger.Warn("SetButtonOn No ActiveApplication");
                }
            }
            else
            {
                _VoipApplications.ForEach(app =>
                {
                    // Only applications whose own state is Started or Multiple are included.
                    // InProgress applications are left out here. Each application needs a distinct
                    // Provider, because Dictionary.Add throws on a key it already holds.
                    if (app.MeetingState == MeetingState.Started ||
                        app.MeetingState == MeetingState.Multiple)
                    {
                        result.Add(app.Provider, app.SetButtonOn(buttonId, buttonOn));
                    }
                });

                _Logger.Info(String.Format("SetButtonOn all applications, buttonId:{0}, buttonOn:{1}"
                                                , buttonId, buttonOn));
            }

            return result;
        }

        public IReadOnlyDictionary<VoipAppProvider, bool> GetButtonOn(ButtonID buttonId, bool onlyActiveApp = true)
        {
            Dictionary<VoipAppProvider, bool> result = new Dictionary<VoipAppProvider, bool>();

            if (onlyActiveApp)
            {
                if (_ActiveApplication != null)
                {
                    ButtonState buttonState;

                    // If the active application has no state for this button, no entry is added
                    // and the caller gets an empty dictionary.
                    if (_ActiveApplication.GetButtonsState().TryGetValue(buttonId, out buttonState))
                    {
                        result.Add(_ActiveApplication.Provider, buttonState.On);
                    }

                    _Logger.Info(String.Format("GetButtonOn ActiveApplication:{0}, buttonId:{1}, buttonOn:{2}"
                                                , _ActiveApplication.Provider, buttonId, buttonState.On));
                }
                else
                {
                    _Logger.Warn("GetButtonOn No ActiveApplication");
                }
            }
            else
            {
                _VoipApplications.ForEach(app =>
                {
                    // Uses the same Started-or-Multiple filter as SetButtonOn. An application in
                    // any other state is logged as a warning and left out.
                    if (app.MeetingState == MeetingState.Started ||
                        app.MeetingState == MeetingState.Multiple)
                    {
                        ButtonState buttonState;

                        if (app.GetButtonsState().TryGetValue(buttonId, out buttonState))
                        {
                            result.Add(app.Provider, buttonState.On);

                            _Logger.Info(String.Format("GetButtonOn  applications:{0}, buttonId:{1}, buttonOn:{2}"
                                                , app.Provider, buttonId, buttonState.On));
                        }
                    }
                    else
                    {
                        _Logger.Warn(String.Format("GetButtonOn application:{0}, state:{1}", app.Provider, app.MeetingState));
                    }
                });
            }

            return result;
        }

        public ToggleButtonState ToggleButton(ButtonID buttonId)
        {
            if (_ActiveApplication == null)
            {
                return ToggleButtonState.Fail;
            }

            bool isOn = false;

            // The application reports success through its return value and writes the button's new
            // on or off state into isOn. Example: a true return with isOn true gives NewStateOn.
            if (_ActiveApplication.ToggleButton(buttonId, ref isOn))
            {
                _Logger.Info(String.Format("{0} {1} button toggled to {2}", _ActiveApplication.Provider, buttonId, isOn));
                return isOn ? ToggleButtonState.NewStateOn : ToggleButtonState.NewStateOff;
            }

            return ToggleButtonState.Fail;
        }

        public MeetingState GetMeetingState()
        {
            // Taking the lock means the caller never sees the state while
            // Application_MeetingStateChanged is halfway through updating it.
            lock (_MeetingStateLock)
            {
                _Logger.Info(string.Format("GetMeetingState MeetingState:{0}", _MeetingState));

                return _MeetingState;
            }
        }

        public IReadOnlyDictionary<ButtonID, ButtonState> GetButtonsState()
        {
            // Returns null, not an empty dictionary, when there is no active application.
            return _ActiveApplication?.GetButtonsState();
        }

        public bool IsVoipAppsAvailable()
        {
            // Returns false when no applications were loaded.
            return _VoipApplications.Any(app => app.State == VoipAppState.Running);
        }

        #endregion

        #region Methods

        private void Application_ButtonPressed(object sender, ButtonPressEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                IVoipApplication changedApp = sender as IVoipApplication;

                // The event goes out if the sender's own meeting is InProgress, or if the event's
                // provider matches the active application. Example: a Started sender whose
                // provider is active is forwarded, but a Started sender with no active application
                // is dropped. The lock keeps the active application from changing during this
                // check.
                if ((changedApp == null || changedApp.MeetingState != MeetingState.InProgress) &&
                    (_ActiveApplication == null || e.Provider != _ActiveApplication.Provider)) return;

                _Logger.Info(String.Format("{0} {1} button state changed to {2}"
                                            , e.Provider, Enum.GetName(typeof(ButtonID), e.ButtonId), e.On));

                CommandRouter.NotifyAll(VoipAppsEvent.OnButtonPressed,
                    "Button Press",
                    new NotificationArgumentList { { "ButtonState", e } });
            }
        }

        private void Application_ButtonVisibilityChanged(object sender, ButtonVisibiltyEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                IVoipApplication changedApp = sender as IVoipApplication;

                // Uses the same filter as Application_ButtonPressed: either the sender is
                // InProgress or the event's provider is the active application.
                if ((changedApp == null || changedApp.MeetingState != MeetingState.InProgress) &&
                    (_ActiveApplication == null || e.Provider != _ActiveApplication.Provider)) return;

                _Logger.Info(String.Format("{0} {1} button visibilty changed to {2}"
                                            , e.Provider, Enum.GetName(typeof(ButtonID), e.ButtonId), e.Visible));

                CommandRouter.NotifyAll(VoipAppsEvent.OnButtonVisibilityChanged,
                    "Button Visibility",
                    new NotificationArgumentList { { "ButtonVisibilty", e } });
            }
        }

        private void Application_MeetingStateChanged(object sender, MeetingStateEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                // Saved so the finally block can tell whether this event changed the overall
                // state, whichever return path the try takes.
                var previousState = _MeetingState;

                try
                {
                    #region All VoipApps meeting state are Exit
                    // Also true when the list is empty. In that case the state becomes Exited and
                    // there is no active application.
                    if (_VoipApplications.All(v => v.MeetingState == MeetingState.Exited))
                    {
                        _MeetingState = MeetingState.Exited;

                        ClearActiveApplication();

                        return;
                    }
                    #endregion // All VoipApps meeting state are Exit

                    #region Some VoipApps meeting state are Multiple
                    // The check against the current state makes the Multiple transition happen
                    // once: while already in Multiple, further Multiple reports keep that state
                    // without popping the warning again.
                    if (_MeetingState != MeetingState.Multiple && _VoipApplications.Any(v => v.MeetingState == MeetingState.Multiple))
                    {
                        _MeetingState = MeetingState.Multiple;

                        ClearActiveApplication();

                        PopMultipleVoipSessionOSD();

                        return;
                    }

                    // The state is already Multiple and some application still reports Multiple,
                    // so nothing changes and no notification is sent.
                    if (_VoipApplications.Any(v => v.MeetingState == MeetingState.Multiple)) return;
                    #endregion // Some VoipApps meeting state are Multiple

                    #region Some VoipApps meeting state are Start
                    // Counts the applications that are in a meeting. Example: Zoom InProgress and
                    // Teams Started gives a count of 2, which leads to Multiple below.
                    var voipApps = _VoipApplications.Where(v => v.MeetingState == MeetingState.Started || v.MeetingState == MeetingState.InProgress).ToList();
                    var voipAppsCount = voipApps.Count;

                    if (voipAppsCount > 1)
                    {
                        if (_MeetingState != MeetingState.Multiple)
                        {
                            _MeetingState = MeetingState.Multiple;

                            ClearActiveApplication();

                            PopMultipleVoipSessionOSD();
                        }
                    }
                    else if (voipAppsCount == 1)
                    {
                        // With exactly one application in a meeting, the overall state copies that
                        // application's state and it becomes the active application.
                        _MeetingState = voipApps[0].MeetingState;

                        VoipAppProvider? activeAppProvider = _ActiveApplication?.Provider;

                        _ActiveApplication = voipApps[0];
                        _ActiveApplication.IsActive = true;

                        // Syncs only when the active provider changed, including from none.
                        // Example: null before and Teams now gives null != Teams, so Teams syncs.
                        // Repeated events from the same application do not sync again.
                        if (activeAppProvider != _ActiveApplication.Provider) _ActiveApplication.SyncUpState();
                    }
                    else
                    {
                        // No application is in a meeting, but they are not all Exited (for
                        // example, some are Idle), so the overall state is Idle.
                        _MeetingState = MeetingState.Idle;

                        ClearActiveApplication();
                    }
                    #endregion // Some VoipApps meeting state are Start
                }
                finally
                {
                    #region Previous state not equal to current state
                    if (_MeetingState != previousState)
                    {
                        // When no application is active (Exited, Multiple or Idle), the provider
                        // of the event that caused the change is reported.
                        VoipAppProvider provider = _ActiveApplication != null
                            ? _ActiveApplication.Provider
                            : e.Provider; // Change to exited, no active application.


                        _Logger.Info($"{nameof(Application_MeetingStateChanged)}, Provider: {provider}, MeetingState: {_MeetingState}");

                        // Sent only when the overall state actually changed. The arguments carry
                        // the combined state, not the state the sender raised.
                        CommandRouter.NotifyAll(VoipAppsEvent.OnMeetingStateChanged,
                                                    "Meeting State Change",
                                                    new NotificationArgumentList 
                                                    { 
                                                        { 
                                                            "MeetingState", 
                                                            new MeetingStateEventArgs(provider, _MeetingState)
                                                        } 
                                                    });
                    }

                    #endregion // Previous state not equal to current state
                }
            }
        }

        private void Application_ChatMsgChanged(object sender, ChatMessageEventArgs e)
        {
            lock (_MeetingStateLock)
            {
                // Chat updates from any application other than the active one are dropped.
                if (_ActiveApplication == null ||
                    e.Provider != _ActiveApplication.Provider) return;

                _Logger.Info(String.Format("{0} {1}", _ActiveApplication.Provider, e.NewChatMessage ? "There are unread chat messages" : "There are no unread chat messages"));

                CommandRouter.NotifyAll(VoipAppsEvent.OnChatMessageStateChanged,
                                            "Chat Messages Status",
                                            new NotificationArgumentList 
                                            { 
                                                { "ChatMsgState", e } 
                                            });
            }

        }

        private void AppInstance_VoipAppStateChanged(object sender, VoipAppStateEventArgs e)
        {
            _Logger.Info($"{nameof(AppInstance_VoipAppStateChanged)} {e.Provider} Application VoipAppState changed to {e.State}");

            // Does not take _MeetingStateLock. It only logs the change and asks clients to
            // refresh.
            NotifyClientRefresh();
        }

        private void ClearActiveApplication()
        {
            // The application's IsActive flag is reset before the reference is dropped. Every
            // caller in this class holds _MeetingStateLock.
            if (_ActiveApplication != null)
            {
                _ActiveApplication.IsActive = false;
                _ActiveApplication = null;
            }
        }

        private void NotifyClientRefresh()
        {
            _Logger.Info("NotifyClientRefresh");
            // The request context is read on the calling thread, before Task.Run, so the
            // background message carries the client info of the request that is current here.
            RequestContext.IsExternal(out ExternalRequestContext externalRequestContext);
       
            Task.Run(() =>
            {
                // If no IClientAnnunciator is returned, no message is sent.
                CommandRouter.Get<IClientAnnunciator>()?.SendMessage(
                   new RefreshMessage(this.GetImplementedContract(), externalRequestContext?.ClientInfo));
            });
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void PreparePersistentSettingsFile()
        {
            try
            {
                // Binds PersistentSettings to an XML file named VoipApps.cfg in the local
                // application data path. PopMultipleVoipSessionOSD relies on this for its stored
                // counter.
                string settingsFile = ApplicationData.GetLocalPathName(@"VoipApps.cfg");

                ConfigStorage[] storage = { new XmlFileStorage(settingsFile) };
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(storage), true);
                _Logger.Info("VoipApps Persistent settings file configured.");
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so OnStart keeps its rule of never throwing.
                _Logger.Error("PreparePersistentSettingsFile: Exception: ", e);
            }
        }

        private void PopMultipleVoipSessionOSD()
        {
            try
            {
                // Reads the setting and then resets it to false, so each time it is true it adds
                // one to the stored count only once.
                bool MultipleZoomCallOSDPopped = Convert.ToBoolean(CommandRouter?.Get<ISettings>()?.GetValue(new SettingsName("ICollaborationTouchpad.MultipleZoomCallOSDPopped")));
                CommandRouter?.Get<ISettings>()?.SetValue(new SettingsName("ICollaborationTouchpad.MultipleZoomCallOSDPopped"), false);

                if (MultipleZoomCallOSDPopped)
                {
                    PersistentSettings.MultipleVoipCallOSDPoppedCount += 1;
                }

                // The toast is shown while the stored count is below 3. Example: count 0, toast
                // added, count becomes 1. The next time the setting is true and a toast is added,
                // the count goes to 2 and then 3. After that no more toasts are shown.
                if (PersistentSettings.MultipleVoipCallOSDPoppedCount < 3)
                {
                    GenericDialogTemplate dlgTemplate = new GenericDialogTemplate("CollaborationTouchPadMultipleVoipCallsNotSupportOverlayNotification"
                                                                                , "ICollaboration"
                                                                                , "Overlay_Collaboration_Multiple_Voip_Calls_Not_Support_Title"
                                                                                , string.Empty);

                    dlgTemplate.AddKey("Overlay_Esc", "Esc", PressKey.Esc);

                    // If no IToast is returned, the Add call throws and the catch below logs it.
                    ToastAddRemoveResult addResult = (CommandRouter?.Get<IToast>())
                                                        .Add(dlgTemplate.ToToast());

                    if (addResult != ToastAddRemoveResult.Success)
                    {
                        _Logger.Error(string.Format("sent multiple Voip calls notification failed with code {0}", addResult));
                    }
                    else
                    {
                        // Only a successful add counts toward the limit. A failed add is logged
                        // and can be tried again on the next Multiple transition.
                        PersistentSettings.MultipleVoipCallOSDPoppedCount += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("PopMultipleVoipSessionOSD: Exception: ", ex);
            }
        }

        public IReadOnlyDictionary<VoipAppProvider, VoipAppState> GetVoipAppState()
        {
            Dictionary<VoipAppProvider, VoipAppState> result = new Dictionary<VoipAppProvider, VoipAppState>();

            _VoipApplications.ForEach(app =>
            {
                result.Add(app.Provider, app.State);
            });

            VoipAppState TeamsState;

            // Apart from returning the states, this call makes a Teams application that is in the
            // Started state sync up its state.
            if (result.TryGetValue(VoipAppProvider.Teams, out TeamsState) &&
                TeamsState == VoipAppState.Started)
            {
                IVoipApplication app = _VoipApplications.Find(p => p.Provider == VoipAppProvider.Teams);
                app?.SyncUpState();
            }

            return result;
        }

        public bool SyncUpVoipAppState()
        {
            // Comparing with true turns the nullable result into a bool, so false is returned when
            // there is no active application.
            return true == (_ActiveApplication?.SyncUpState());
        }

        #endregion

    }       
}
