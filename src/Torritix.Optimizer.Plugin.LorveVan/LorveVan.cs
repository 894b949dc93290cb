/*
 * Copies UI suggestion, sticky-banner and URL definitions, plus a beta-features config, from the
 * extracted app-config folder into the local configuration folder, and loads the element lists
 * into static properties. OnStart then configures settings storage, schedules first-launch work,
 * and listens for setting changes, scheduler expiry and sleep/resume. Each expired scheduler event
 * runs on a thread-pool task. Ids defined in EventId go to TriggerPredefinedEvents, which handles
 * the settings snapshot, battery and powercfg uploads, the discoverability toast and the
 * installation check. Any other id is matched against hashed ids derived from displayable-element
 * Status settings, to enable or disable that element. PersistentSettings holds the flags these
 * paths share, such as first launch, onboarding, initial settings sent and cached settings.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Battery;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Serialization;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using Torritix.Optimizer.Plugin.LorveVan.DisplayableElements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    /// <summary>
    /// Plugin that also implements the ILorveVan contract. Its static element lists are filled by
    /// the constructor and stay null when the matching XML file is missing or deserializes to null.
    /// </summary>
    [PluginInfo("3a9be590-9f70-4245-8e9d-7f93fcf8ecfc",
        "LorveVan",
        Version = "1.0",
        Description = "Configure settings and install-time policies that are not related to any specific feature plugin")]
    public sealed class LorveVan : Plugin<LorveVan>, Contract.LorveVan.ILorveVan
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LorveVan));

        /// <summary>
        /// Destination for the copied XML and cfg files. It also holds every settings file named by
        /// ConfigureInMemoryStorage and ConfigureSetting. The constructor creates it before
        /// copying.
        /// </summary>
        private static readonly string _ConfigurationFolder = Path.Combine(ApplicationData.LocalFolder, "Configuration");
        /// <summary>
        /// Source folder for the UI definition files and BetaFeatures.cfg. A file missing here is
        /// skipped without error.
        /// </summary>
        private static readonly string _AppConfigExtractedFolder = Path.Combine(ApplicationData.EnvironmentFolder, "AppConfig", "Extracted");

        private static readonly string _UISuggestionsXml = "UISuggestions.xml";
        private static readonly string _UIStickiesXml = "UIStickies.xml";
        private static readonly string _UIUrlsXml = "UIUrls.xml";
        private static readonly string _BetaFeaturesCfg = "BetaFeatures.cfg"; // default configuration
        /// <summary>
        /// Local copy that the constructor overwrites on each construction, marks read-only and
        /// then deserializes. The two paths below follow the same pattern.
        /// </summary>
        private static readonly string _UISuggestionsXmlPath = Path.Combine(_ConfigurationFolder, _UISuggestionsXml);
        private static readonly string _UIStickiesXmlPath = Path.Combine(_ConfigurationFolder, _UIStickiesXml);
        private static readonly string _UIUrlsXmlPath = Path.Combine(_ConfigurationFolder, _UIUrlsXml);
        private static readonly string _BetaFeaturesXmlPath = Path.Combine(_ConfigurationFolder, _BetaFeaturesCfg); // customer config 

        private const string _DiscoverabilityToastFriendlyName = "DiscoverabilityNotification";
        /// <summary>
        /// Static, so each construction that finds a source file replaces the list for the whole
        /// process.
        /// </summary>
        internal static List<DisplayableElement> SupportedSuggestions { get; set; }
        internal static List<DisplayableElement> SupportedStickies { get; set; }
        internal static List<DisplayableElement> Urls { get; set; }

        // Dictionary Id map for Displayable Element to EventId
        private static readonly Dictionary<string, int> _DisplayableElementEventIdMap = new Dictionary<string, int>();

        /// <summary>
        /// Serializes TriggerPredefinedEvents, because EventExpired runs each expired event on its
        /// own thread-pool task and timers can fire together.
        /// </summary>
        private static readonly object _EventLocker = new object();

        #region For PowerCfg telemetry 
        /// <summary>
        /// Delegate for generating dump for power config
        /// </summary>
        private static readonly Func<string, bool> _GenerateCfg = GeneratePowerCfg;

        #endregion // For PowerCfg telemetry 

        /// <summary>
        /// Copies the three XML definitions in a fixed order, then the beta-features file. Any
        /// exception is logged and rethrown, so construction fails as a whole.
        /// </summary>
        public LorveVan(IAgent agent)
            : base(agent)
        {
            try
            {
                // Ensure the configuration folder exists
                Directory.CreateDirectory(_ConfigurationFolder);
                
                // One variable is reused as the source path for each of the four files in turn.
                string path2 = Path.Combine(_AppConfigExtractedFolder, _UISuggestionsXml);

                if (File.Exists(path2))
                {
                    // File.Copy with overwrite fails on a read-only destination. The attribute set
                    // by an earlier run is therefore cleared first, and only when the destination
                    // exists.
                    if (File.Exists(_UISuggestionsXmlPath))
                    {
                        File.SetAttributes(_UISuggestionsXmlPath, File.GetAttributes(_UISuggestionsXmlPath) & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(path2, _UISuggestionsXmlPath, true);
                    // This replaces all attributes with ReadOnly alone, which protects the copy
                    // until the next construction clears it again.
                    File.SetAttributes(_UISuggestionsXmlPath, FileAttributes.ReadOnly);

                    // Deserializes the local copy, not the source. A null Group would throw inside
                    // the try and fail construction through the catch.
                    var uiXml = Serialization.Xml.Deserialize<UISuggestions>(new FileInfo(_UISuggestionsXmlPath));
                    if (uiXml != null)
                    {
                        SupportedSuggestions = uiXml.Group.Suggestions;
                    }
                }

                path2 = Path.Combine(_AppConfigExtractedFolder, _UIStickiesXml);

                if (File.Exists(path2))
                {
                    if (File.Exists(_UIStickiesXmlPath))
                    {
                        File.SetAttributes(_UIStickiesXmlPath, File.GetAttributes(_UIStickiesXmlPath) & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(path2, _UIStickiesXmlPath, true);
                    File.SetAttributes(_UIStickiesXmlPath, FileAttributes.ReadOnly);

                    var uiStickyXml = Serialization.Xml.Deserialize<UIStickies>(new FileInfo(_UIStickiesXmlPath));
                    if (uiStickyXml != null)
                    {
                        SupportedStickies = uiStickyXml.Group.Stickies;
                    }
                }

                path2 = Path.Combine(_AppConfigExtractedFolder, _UIUrlsXml);

                if (File.Exists(path2))
                {
                    if (File.Exists(_UIUrlsXmlPath))
                    {
                        File.SetAttributes(_UIUrlsXmlPath, File.GetAttributes(_UIUrlsXmlPath) & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(path2, _UIUrlsXmlPath, true);
                    File.SetAttributes(_UIUrlsXmlPath, FileAttributes.ReadOnly);

                    var uiUrlXml = Serialization.Xml.Deserialize<UIUrls>(new FileInfo(_UIUrlsXmlPath));
                    if (uiUrlXml != null)
                    {
                        Urls = uiUrlXml.Group.Urls;
                    }
                }

                // beta feature
                path2 = Path.Combine(_AppConfigExtractedFolder, _BetaFeaturesCfg);
                if (File.Exists(path2))
                {
                      // Overwritten without any read-only handling and not parsed here. It lands
                      // at the same BetaFeatures.cfg path that
                      // ConfigureInMemoryStorage<BetaFeatures> derives in OnStart.
                      File.Copy(path2, _BetaFeaturesXmlPath, true);
                }
            } 
            catch (Exception ex)
            {
                _Logger.Error("Failed to initialize LorveVan" , ex);
                // Rethrown after logging so the failure reaches the caller that constructs the
                // plugin.
                throw ex;
            }
        }

        /// <summary>
        /// Compared case-insensitively against ActionInfo.Action in ActionTriggered to detect a
        /// click on the toast body.
        /// </summary>
        private readonly string _ClickToastId = "F6153A96-A46E-497E-9C5C-E03E9D7C0610";
        /// <summary>
        /// Compared the same way to detect a click on the toast header.
        /// </summary>
        private readonly string _ClickToastHeaderId = "FA17BFA7-0A31-4A65-BB26-DD75A7D61910";

        #region AbstractClass Support
        /// <summary>
        /// Returns a static handler for Settings and a proxy handler over
        /// ProxySettings.ProxySettingsItems. Those are the items whose Status entries StartSSBTimer
        /// and EventExpired read and write.
        /// </summary>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true),
                new ProxySettingsHandler(ProxySettings.ProxySettingsItems)
            };
        }

        /// <summary>
        /// Order matters here. PersistentSettings storage is configured before CheckForFirstLaunch
        /// and the consent check, because both read from it. The scheduler handler is attached
        /// before first-launch events are registered.
        /// </summary>
        protected override void OnStart()
        {
            // Telemetry enable and disable notifications are delivered to OnNotification.
            EnableNotifying(NotifyingActivationMode.OnPluginStart, new NotifyIncluding(Telemetry.TelemetryEvent.OnEnable, Telemetry.TelemetryEvent.OnDisable));
            PluginSettings.ValueChanged += SettingChanged;

            Scheduler.EventExpired += EventExpired;

            // Configure in memory storage for settings
            ConfigureInMemoryStorage<BetaFeatures>();
            // Binds PersistentSettings to PersistentSettings.cfg in the configuration folder; see
            // ConfigureSetting for how the name is built.
            ConfigureSetting<PersistentSettings>();

            // Register the first launch events
            CheckForFirstLaunch();

            // The consent flag is stored by CheckForFirstLaunch. While it stays true, an uninstall
            // is attempted on every start. A failed uninstall is only logged, so startup
            // continues.
            if (PersistentSettings.DPMUninstallationUserConsent)
            {
                try
                {
                    DpmInstallationDetector.UninstallDpm();
                }
                catch (Exception ex)
                {
                    _Logger.Error("Uninstall DPM failed with exception", ex);
                }
            }
            else
            {
                // Without consent, a detection event is scheduled instead. It comes back through
                // the CheckDPMIsInstalled case of TriggerPredefinedEvents.
                DpmInstallationDetector.RegisterCheckDPMIsInstalledEvent();
            }

            try
            {
                // The handler is subscribed before the listener starts, so no event is missed
                // between the two calls.
                SystemEventsListener.SystemEvent += OnSystemEventTriggered;
                SystemEventsListener.StartSleepResumeEventListener();
            }
            catch (Exception e)
            {
                // If starting the listener throws, the handler is detached again, so no
                // subscription is left without a running listener.
                SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
                _Logger.Error(e);
            }
        }

        /// <summary>
        /// Registers a one-time ForceSchedulerRecheck event 10 seconds ahead. Its case in
        /// TriggerPredefinedEvents does nothing, so the only effect is another scheduler pass
        /// shortly after resume. Failures are logged and swallowed.
        /// </summary>
        private void ForceSchedulerTriggerExpiredEvent()
        {
            _Logger.Info("Forcing scheduler to check expired events");
            try
            {
                Scheduler.RegisterOneTimeEvent((int)Torritix.Optimizer.Plugin.LorveVan.EventId.ForceSchedulerRecheck, DateTime.Now.AddSeconds(10));
            }
            catch (Exception ex)
            {
                _Logger.Error($"error on force scheduler", ex);
            }
        }

        private void OnSystemEventTriggered(SystemEventType type, object payload)
        {
            _Logger.Info($"System event ({type} - {payload}) is triggered");
            // Only a SleepStatus payload on a SleepStatus event is acted on. Every other event is
            // logged and ignored.
            if (type == SystemEventType.SleepStatus && payload is SleepStatus)
            {
                var status = ((SleepStatus)payload);
                if (status == SleepStatus.Resume)
                {
                    ForceSchedulerTriggerExpiredEvent();
                }
            }
        }

        /// <summary>
        /// Mirrors the end of OnStart: detaches the handler, then closes the listener. Errors are
        /// logged, not thrown.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
                SystemEventsListener.CloseSleepResumeEventListener();
            }
            catch (Exception e)
            {
                _Logger.Error(e);
            }
        }

        protected override void OnActivate()
        {
            // Reports the plugin as Busy whenever it is activated.
            PluginStateInfo = PluginStateInfo.Busy;
        }

        /// <summary>
        /// Subscribed only after a new discoverability toast is added. On the first BeforeUserLogon
        /// event, the flag is set before rescheduling, so later logons do nothing. The toast event
        /// is re-registered one minute ahead once the unregister task finishes, whatever its
        /// outcome.
        /// </summary>
        private void LogonUser_EventOccurred(object sender, LogonEventArgs e)
        {
            _Logger.Info($"Logon event type: {e.Type}");
            if (!PersistentSettings.HasSentOnBoardingOnUserLogon && e.Type == LogonEventType.BeforeUserLogon)
            {
                PersistentSettings.HasSentOnBoardingOnUserLogon = true;
                UnRegisterEventIfExisted(EventId.DiscoverabilityFindoutMore).ContinueWith(s =>
                    {
                        Scheduler.RegisterOneTimeEvent((int)EventId.DiscoverabilityFindoutMore, DateTime.Now.AddMinutes(1));
                    });
            }
        }

        /// <summary>
        /// The first TriggerPredefinedEvents call runs synchronously and can set
        /// InitialSettingsSent to true. When it does, the two later checks skip registering the
        /// snapshot event at 10 minutes and the powercfg event at 15 minutes.
        /// </summary>
        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Logger.Info($"Received notification {eventId}");

            var id = eventId;
            if (id == Telemetry.TelemetryEvent.OnEnable)
            {
                if (!PersistentSettings.InitialSettingsSent)
                {
                    TriggerPredefinedEvents((int)EventId.SendTelemetrySettings);
                }

                // Registered every time telemetry is enabled, but the helper adds the 30-day
                // periodic event only when no event with that id exists yet.
                RegisterEveryNumberOfDaysEventIfNotExists(EventId.SendTelemetryMonthlySettings, 30);

                if (!PersistentSettings.InitialSettingsSent)
                {
                    Scheduler.RegisterOneTimeEvent((int)EventId.GetTelemetryInitialSettings, DateTime.Now.AddMinutes(10));
                }

                if (!PersistentSettings.InitialSettingsSent)
                {
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendPowerCfgData, DateTime.Now.AddMinutes(15));
                }
            }
            else if (id == Telemetry.TelemetryEvent.OnDisable)
            {
                // Only the periodic settings event and the settings retry event are removed.
                // Snapshot and powercfg events already scheduled remain.
                Scheduler.UnregisterEvent((int)EventId.SendTelemetryMonthlySettings);
                Scheduler.UnregisterEvent((int)EventId.SendTelemetrySettings);
            }
        }

        protected override void OnUserAction(ActionInfo actionInfo)
        {
            // Dispatches by toast friendly name, compared case-sensitively. Any other name is
            // ignored.
            switch (actionInfo.FriendlyName)
            {
                case "CommercialSurvey":
                    CommercialSurvey.HandleUserAction(actionInfo);
                    break;
                case "PNPSCommercialSurvey":
                    CommercialSurvey.HandlePNPSUserAction(actionInfo);
                    break;
                case "DPMIsDetected_NoGroupPolicy_Toast":
                    DpmInstallationDetector.HandleUserAction(actionInfo);
                    break;
            }
        }

        public bool ActionTriggered(ActionInfo actionInfo)
        {
            // Survey toasts of this name return at once, without telemetry. The comparison ignores
            // case.
            if (string.Compare(actionInfo.FriendlyName, "PNPSCommercialSurvey", true, CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }

            // create event with tag DO-Toast-<friendlyName>
            var complexEvent = new ComplexEvent()
            {
                Tag = new EventTag() { Value = "DO-Toast-" + actionInfo.FriendlyName },
                KeyValuePairs = new List<KeyValuePair<string, string>>()
            };

            // A header click sends State=ClickHeader. The body id below sends State=ClickBody.
            // Either one returns before the input and response branches.
            if (string.Compare(actionInfo.Action, _ClickToastHeaderId, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
            {
                _Logger.Info($"ActionTriggered: User click on the header of toast Id: {actionInfo.ToastId.ToString()}, contract: {actionInfo.ContractName}, friendlyName: {actionInfo.FriendlyName}");

                try
                {
                    complexEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("State", "ClickHeader"));
                    // When the router or the telemetry plugin is absent, nothing is sent. Send
                    // exceptions are swallowed, so the method still returns true.
                    CommandRouter?.Get<ITelemetry>()?.Send(complexEvent);
                }
                catch { }

                return true;
            }

            if (string.Compare(actionInfo.Action, _ClickToastId, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
            {
                _Logger.Info($"ActionTriggered: User click on the toast Id: {actionInfo.ToastId.ToString()}, contract: {actionInfo.ContractName}, friendlyName: {actionInfo.FriendlyName}");

                try
                {
                    complexEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("State", "ClickBody"));
                    CommandRouter?.Get<ITelemetry>()?.Send(complexEvent);
                }
                catch { }

                return true;
            }

            // UserInput
            if (actionInfo.UserInput.Count > 0)
            {
                // Each input pair adds a State entry carrying the input value and sends the event,
                // logging the key and value first.
                foreach (var pair in actionInfo.UserInput)
                {
                    try
                    {
                        _Logger.Info($"ActionTriggered: UserInput on the toast: {actionInfo.FriendlyName}, UserInputKey: {pair.Key}, UserInputValue: {pair.Value}");

                        complexEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("State", pair.Value));
                        CommandRouter?.Get<ITelemetry>()?.Send(complexEvent);
                    }
                    catch { }
                }
            }
            else // Response
            {
                // With no user input, the raw Action string is reported as the State. For friendly
                // name X, the tag is DO-Toast-X.
                try
                {
                    complexEvent.KeyValuePairs.Add(new KeyValuePair<string, string>("State", actionInfo.Action));
                    CommandRouter?.Get<ITelemetry>()?.Send(complexEvent);
                }
                catch { }
            }

            return true;
        }

        public bool IsInQuietPeriod()
        {
            // True only while the GUI has never launched, the OOBE completion time is valid, and
            // the current time is before the quiet-period end. Any one failing condition ends the
            // quiet period.
            return (!PersistentSettings.IsGUIFirstLaunched &&
                    OobeCheck.IsValidOOBECompleteDateTime &&
                    DateTime.Now < OobeCheck.QuietPeriodCompleteDateTime);
        }

        #endregion

        /// <summary>
        /// Builds the file name from the type name. A non-generic BetaFeatures gives
        /// BetaFeatures.cfg. A generic Foo`1&lt;Bar&gt; gives Bar.Foo.cfg, and with prefix p,
        /// p.Bar.Foo.cfg. Failures are logged and not thrown.
        /// </summary>
        private void ConfigureInMemoryStorage<T>(string prefix = null)
        {
            var name = typeof(T).Name;
            if (typeof(T).IsGenericType)
            {
                var subtypeName = typeof(T).GenericTypeArguments?.FirstOrDefault()?.Name;
                if (!string.IsNullOrEmpty(subtypeName))
                {
                    // Drops the generic arity suffix from the backtick onward, so Foo`1 becomes
                    // Foo before the argument name is prepended.
                    name = subtypeName + "." + name.Remove(name.IndexOf('`'));
                }
            }

            try
            {
                Serialization.Xml.ConfigureInMemoryStorage<T>(Path.Combine(_ConfigurationFolder, (string.IsNullOrEmpty(prefix) ? "" : prefix + ".") + name + ".cfg"));
                _Logger.Info($"{name} settings file configured.");
            }
            catch (Exception ex)
            {
                _Logger.Error($"Failed to configure {name} settings file.", ex);
            }
        }

        /// <summary>
        /// Uses the same naming rule as ConfigureInMemoryStorage, but registers the type with
        /// ConfigManager through a FirstReadLastWriteSelector over a single XmlFileStorage on that
        /// file. Errors are logged only.
        /// </summary>
        public void ConfigureSetting<T>(string prefix = null)
        {
            var name = typeof(T).Name;
            if (typeof(T).IsGenericType)
            {
                var subtypeName = typeof(T).GenericTypeArguments?.FirstOrDefault()?.Name;
                if (!string.IsNullOrEmpty(subtypeName))
                {
                    name = subtypeName + "." + name.Remove(name.IndexOf('`'));
                }
            }

            try
            {
                var cfgFile = Path.Combine(_ConfigurationFolder, (string.IsNullOrEmpty(prefix) ? "" : prefix + ".") + name + ".cfg");

                ConfigManager.Configure(typeof(T), new FirstReadLastWriteSelector(new XmlFileStorage(cfgFile)), true);

                _Logger.Info($"{name} settings file configured.");
            }
            catch (Exception ex)
            {
                _Logger.Error($"Failed to configure {name} settings file.", ex);
            }
        }

        public string[] RetrieveBetaFeaturesList()
        {
            // Exposes the beta feature list loaded from the in-memory BetaFeatures storage
            // configured in OnStart.
            return (string[])BetaFeatures.FeatureList;
        }
      
        /// <summary>
        /// This setter and the three accessors below read and write PersistentSettings directly.
        /// CheckForFirstLaunch and the discoverability case read the onboarding flag.
        /// </summary>
        public void SetGUIOnboardingComplete(bool value)
        {
            PersistentSettings.GUIOnboardingComplete = value;
        }

        public bool GetGUIOnboardingComplete()
        {
            return PersistentSettings.GUIOnboardingComplete;
        }

        public void SetGUIFirstLaunchedFlag(bool value)
        {
            PersistentSettings.IsGUIFirstLaunched = value;
        }

        public bool GetGUIFirstLaunchedFlag()
        {
            return PersistentSettings.IsGUIFirstLaunched;
        }

        // DisplayableElements
        private int GetDisplayableElementEventId(string type, string id, bool enabled)
        {
            // The key is lower-cased, so type and id casing do not matter. For example,
            // Suggestions, Foo, false gives suggestions.foo.disable, and true gives
            // suggestions.foo.
            var key = (type + "." + id + (enabled ? "" : ".disable")).ToLower();

            // Locks the map itself, because StartSSBTimer and the thread-pool tasks of
            // EventExpired call this concurrently.
            lock (_DisplayableElementEventIdMap)
            {
                // A cached key returns the id chosen earlier in this process, so the enable and
                // disable ids stay stable between scheduling and expiry.
                if (_DisplayableElementEventIdMap.ContainsKey(key))
                {
                    return _DisplayableElementEventIdMap[key];
                }

                var eventId = key.GetHashCode();
                // Math.Abs(int.MinValue) would throw OverflowException, so that one hash maps to
                // int.MaxValue. Every other hash becomes its absolute value, and the id is never
                // negative.
                eventId = eventId == Int32.MinValue ? Int32.MaxValue : Math.Abs(eventId);

                var k = key;
                // Appends underscores and rehashes until the id is unused by another key and is
                // not a predefined EventId value. For example, key, key_, key__ are tried in turn.
                // This keeps TriggerPredefinedEvents from claiming an element id.
                while (_DisplayableElementEventIdMap.ContainsValue(eventId) || Enum.IsDefined(typeof(EventId), eventId))
                {
                    k += "_";

                    eventId = k.GetHashCode();
                    eventId = eventId == Int32.MinValue ? Int32.MaxValue : Math.Abs(eventId);
                }

                // Stored under the original key, not the suffixed string, so later lookups skip
                // the collision loop.
                _DisplayableElementEventIdMap[key] = eventId;

                return eventId;
            }
        }

        /// <summary>
        /// Schedules an element to become Enabled after duration days. A duration of zero returns
        /// without scheduling. A missing or Disabled Status setting also stops the call.
        /// </summary>
        public void StartSSBTimer(string type, string id, int duration, bool overwrite = false)
        {
            if (duration == 0)
            {
                return;
            }

            // Matches proxy items named ...<type>.<id>.Status, ignoring case. For example, a name
            // ending Suggestions.Foo.Status matches type Suggestions and id Foo.
            var status = ProxySettings.ProxySettingsItems.FirstOrDefault(s =>
                s.Name.LastPart == "Status" && s.Name.PartCount >= 3 &&
                s.Name[s.Name.PartCount - 3].Equals(type, StringComparison.InvariantCultureIgnoreCase) &&
                s.Name[s.Name.PartCount - 2].Equals(id, StringComparison.InvariantCultureIgnoreCase));

            if (status == null)
            {
                _Logger.Warn($"Failed to get Status for {type}.{id}");
                return;
            }

            if ((DisplayableElementStatus)status.GetValue() == DisplayableElementStatus.Disabled)
            {
                _Logger.Info($"Status for {type}.{id} is disabled");
                return;
            }

            // enable
            var enableEventId = GetDisplayableElementEventId(type, id, true);

            // check the event already registered
            if (!overwrite && Scheduler.GetEvents().FirstOrDefault(e => e.EventID == (EventID)enableEventId) != null)
            {
                return;
            }

            // disable
            var disableEventId = GetDisplayableElementEventId(type, id, false);

            // unregister event first
            Scheduler.UnregisterEvent(disableEventId);

            // For duration 7, the enable event fires seven days from now, and EventExpired then
            // sets the Status item to Enabled.
            Scheduler.RegisterOneTimeEvent(enableEventId, DateTime.Now.AddDays(duration));
        }
        // DPeM SDK
        private static readonly string _RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1344E072-D68B-48FF-BD2A-C1CCCC511A50}";
        private static readonly string _DPeMSDKFolder = "DPeMSDK";

        /// <summary>
        /// Returns null when the SDK is not installed, when the key or its install folder is
        /// missing, or when the copy fails. Otherwise it returns the DPeMSDK subfolder. The copy is
        /// skipped when the stored version is at least the installed version.
        /// </summary>
        public string GetDPeMSDKPath()
        {
            DPeMInfo dpeMInfo = new DPeMInfo();
            if (!dpeMInfo.IsInstalled)
            {
                return null;
            }

            string installPath;
            using (RegistryKey tsKey = Registry.LocalMachine.OpenSubKey(_RegistryPath))
            {
                if (tsKey == null)
                {
                    _Logger.Error("DO product code is not found.");
                    return null;
                }
                // A missing value yields null, and Directory.Exists(null) is false, so that case
                // also returns null below.
                installPath = (string)tsKey.GetValue("InstallLocation");

                if (!Directory.Exists(installPath))
                {
                    _Logger.Error("DO install location is not found.");
                    return null;
                }

                installPath = Path.Combine(installPath, _DPeMSDKFolder);
            }

            // An empty or unparsable stored version leaves the result null, which forces the copy
            // path. For example, stored 2.0 against installed 1.5 returns at once, while stored
            // 1.2 against installed 1.3 copies.
            Version.TryParse(PersistentSettings.DPeMVersion, out Version DPeMSDKVersion);

            if (null != DPeMSDKVersion && DPeMSDKVersion >= dpeMInfo.Version)
            {
                _Logger.Info($"DPeM SDK version {PersistentSettings.DPeMVersion}.");
                return installPath;
            }

            // Blocks on the async copy. On success the new version is persisted, so the next call
            // returns without copying.
            if (dpeMInfo.CopySDKAsync(installPath).GetAwaiter().GetResult())
            {
                _Logger.Info($"DPeM SDK version {dpeMInfo.Version}.");
                PersistentSettings.DPeMVersion = dpeMInfo.Version.ToString();
                return installPath;
            }

            return null;
        }

        /// <summary>
        /// Runs its body only while IsFirstLaunch is true. The flag is cleared last, so an
        /// exception part-way through leaves it set and the whole block repeats on the next start.
        /// Errors are logged.
        /// </summary>
        private void CheckForFirstLaunch()
        {
            try
            {
                if (PersistentSettings.IsFirstLaunch)
                {
                    if (!GetGUIOnboardingComplete())
                    {
                        _Logger.Info($"The 1st launching and Gui OnBoarding is not completed, register an event to issue OnBoarding toast. IsValidOOBECompleteDateTime: {OobeCheck.IsValidOOBECompleteDateTime}");
                        UnRegisterEventIfExisted(EventId.DiscoverabilityFindoutMore).ContinueWith(s =>
                            {
                                // With a valid OOBE completion time, the toast waits for the end
                                // of the quiet period. Otherwise it fires one minute from now.
                                Scheduler.RegisterOneTimeEvent((int)EventId.DiscoverabilityFindoutMore,
                                    OobeCheck.IsValidOOBECompleteDateTime
                                        ? OobeCheck.QuietPeriodCompleteDateTime
                                        : DateTime.Now.AddMinutes(1));
                            });
                    }

                    // The offsets order the first-launch work: battery data at 1 minute, the
                    // settings snapshot at 10 minutes and powercfg data at 15 minutes.
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetryBmuData, DateTime.Now.AddMinutes(1));

                    // Telemetry
                    Scheduler.RegisterOneTimeEvent((int)EventId.GetTelemetryInitialSettings, DateTime.Now.AddMinutes(10));
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendPowerCfgData, DateTime.Now.AddMinutes(15));

                    // The consent is read from configuration only here, once, and OnStart relies
                    // on this persisted value on every later start.
                    PersistentSettings.DPMUninstallationUserConsent = ConfigurationManager.GetDPMUninstallationUserConsent();
                    PersistentSettings.IsFirstLaunch = false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"CheckForFirstLaunch throw exception.", ex);
            }
        }

        private bool ShouldExclude(SettingsName name)
        {
            // Four-part ILorveVan names under Suggestions, StickyBanners or Urls are element
            // entries and stay out of the settings telemetry.
            if (name.PartCount == 4 && name[0] == "ILorveVan")
            {
                if (name[1] == "Suggestions" || name[1] == "StickyBanners" || name[1] == "Urls")
                {
                    return true;
                }
            }

            // Proximity sensor settings are reported only when a sensor category is known. An
            // exception during the check also excludes them.
            if (name.PartCount >= 1 && name[0] == "IProximitySensor")
            {
                return !AnyProximitySensor();
            }

            // Any empty name part excludes the item.
            for (var i = 0; i < name.PartCount; i++)
            {
                if (string.IsNullOrEmpty(name[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns an empty string when the item list cannot be read. Otherwise it returns a JSON
        /// object keyed by the invariant name with its first character removed; a later item with
        /// the same key replaces the earlier one.
        /// </summary>
        private string GetSettingsInJson()
        {
            IReadOnlyList<SettingsItem> items = null;
            try
            {
                items = CommandRouter.Get<ISettings>().GetItemList();
            }
            catch (Exception ex)
            {
                _Logger.Warn("Possible loss of data in item list", ex);
                return string.Empty;
            }

            var dic = new Dictionary<string, Dictionary<string, string>>();
            if (items != null)
            {
                foreach (var item in items)
                {
                    // Items without metadata are skipped. Internal items are included only when
                    // the telemetry config allows their name.
                    if (item.Metadata != null)
                    {
                        if (item.Metadata.IsInternal)
                        {
                            if (!SettingsItemTelemetryConfig.IsAllowedSetting(item.Name.Invariant.ToString()))
                            {
                                // skip unexpected setting.
                                continue;
                            }
                        }

                        if (!ShouldExclude(item.Name.Invariant))
                        {
                            // Each entry carries the value, or null, and the lock state, plus
                            // ClientName and Message fixed to none.
                            dic[item.Name.Invariant.ToString().Substring(1)] = new Dictionary<string, string>
                            {
                                {"Value", item.Value.Invariant?.ToString()},
                                {"Locked", item.Metadata.IsLocked.ToString()},
                                {"ClientName", "none"},
                                {"Message", "none"}
                            };
                        }
                    }
                }
            }

            return JsonConvert.SerializeObject(dic);
        }

        private bool TriggerPredefinedEvents(int id)
        {
            // Returns false for ids outside EventId so EventExpired goes on to match displayable
            // elements. Every defined id returns true, including the no-op cases.
            if (!Enum.IsDefined(typeof(EventId), id))
            {
                return false;
            }

            // Avoid simultaneous events triggered from more timers
            lock (_EventLocker)
            {
                // check predefined events
                var eventId = (EventId)id;

                _Logger.Info($"Predefined event - {Enum.GetName(typeof(EventId), eventId)} triggered");

                switch (eventId)
                {
                    case EventId.GetTelemetryInitialSettings:
                        // The snapshot is taken only once. A stored non-empty value is kept for
                        // later sends.
                        if (string.IsNullOrEmpty(PersistentSettings.InitialSettings))
                        {
                            PersistentSettings.InitialSettings = GetSettingsInJson();
                        }
                        break;

                    case EventId.SendTelemetryMonthlySettings:
                    case EventId.SendTelemetrySettings:
                        {
                            // Read before the try so the catch can still cache the payload that
                            // failed.
                            var cachedSettings = PersistentSettings.CachedSettings;
                            var initialSettings = PersistentSettings.InitialSettings;
                            try
                            {
                                var telemetryState = CommandRouter.Get<ISettings>().GetItem((SettingsName)"ITelemetry.State");
                                // False, null or an unreachable setting all count as disabled. The
                                // cache is cleared and no retry is scheduled.
                                if ((bool?)telemetryState?.Value.Invariant != true)
                                {
                                    // clear the in-memory cache
                                    PersistentSettings.CachedSettings = string.Empty;
                                    _Logger.Info($"Event ({Enum.GetName(typeof(EventId), eventId)}) is dropped because Telemetry plugin is disabled or unavailable");

                                    break;
                                }

                                var telemetry = CommandRouter.Get<ITelemetry>();
                                // After a successful send, or without a stored snapshot, the
                                // payload is the unsent cache if there is one, otherwise fresh
                                // JSON. The first send uses the snapshot stored by
                                // GetTelemetryInitialSettings.
                                if (PersistentSettings.InitialSettingsSent || string.IsNullOrEmpty(initialSettings))
                                {
                                    initialSettings = string.IsNullOrEmpty(cachedSettings) ? GetSettingsInJson() : cachedSettings;
                                    if (string.IsNullOrEmpty(PersistentSettings.InitialSettings))
                                    {
                                        PersistentSettings.InitialSettings = initialSettings;
                                    }
                                }

                                // On failure, an existing cache is not overwritten, and a retry is
                                // scheduled one hour ahead under SendTelemetrySettings even when
                                // the monthly event triggered this.
                                if (!telemetry.Send(new ScalarEvent(new EventTag("DO-Monthly-Settings"),
                                    new EventValue(initialSettings))))
                                {
                                    // if send failed, register one-time event to retry in one hour
                                    if (string.IsNullOrEmpty(cachedSettings))
                                    {
                                        PersistentSettings.CachedSettings = initialSettings;
                                    }

                                    _Logger.Warn($"Failed to send event ({Enum.GetName(typeof(EventId), eventId)}) for settings. Retry one hour later.");

                                    // Register one-time event to retry in one hour
                                    Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetrySettings,
                                        DateTime.Now.AddHours(1));
                                    break;
                                }

                                // Success marks the initial settings as sent, which turns off the
                                // first-send branches in OnNotification and above.
                                PersistentSettings.InitialSettingsSent = true;

                                // clear the in-memory cache
                                PersistentSettings.CachedSettings = string.Empty;
                                _Logger.Info($"Settings status sent for {Enum.GetName(typeof(EventId), eventId)}");
                            }
                            catch (Exception ex)
                            {
                                // The exception path caches the payload and retries in an hour,
                                // exactly like a failed send.
                                if (string.IsNullOrEmpty(cachedSettings))
                                {
                                    PersistentSettings.CachedSettings = initialSettings;
                                }

                                _Logger.Error($"Failed to send event ({Enum.GetName(typeof(EventId), eventId)}) for settings. Retry one hour later.", ex);

                                // Register one-time event to retry in one hour
                                Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetrySettings,
                                    DateTime.Now.AddHours(1));
                            }

                            break;
                        }

                    case EventId.DiscoverabilityFindoutMore:
                        // The unregister task is started and not awaited.
                        UnRegisterEventIfExisted(EventId.DiscoverabilityFindoutMore);
                        if (GetGUIOnboardingComplete())
                        {
                            _Logger.Info("OnBoarding is completed before we send OnBoarding toast, do not send it and unregister the scheduler");
                            break;
                        }
                        var result = SendDiscoverabilityToast();
                        _Logger.Info($"Discoverability Toast sent result: {result}");
                        // A new toast that has not yet been repeated at logon arms the logon
                        // handler. Removing before adding keeps it to a single subscription.
                        if (!PersistentSettings.HasSentOnBoardingOnUserLogon && result == ToastAddRemoveResult.AddNewToast)
                        {
                            LogonUser.EventOccurred -= LogonUser_EventOccurred;
                            LogonUser.EventOccurred += LogonUser_EventOccurred;
                        }

                        break;

                    case EventId.SendTelemetryBmuData:
                        _Logger.Info("Try to send BMU data");
                        // The one-time event is unregistered in the background while data is sent
                        // synchronously. Once that finishes, a periodic event every
                        // PeriodicScanDayInterval days replaces it, if none exists.
                        var bmuUnregister = UnRegisterEventIfExisted(EventId.SendTelemetryBmuData);
                        SendBmuTelemetry();
                        bmuUnregister.ContinueWith(s => RegisterEveryNumberOfDaysEventIfNotExists(EventId.SendTelemetryBmuData, BatteryConfig.PeriodicScanDayInterval));

                        break;

                    case EventId.SendPowerCfgData:
                        _Logger.Info("Try to send PowerCfg data");
                        // Same pattern for powercfg data, repeating every PowerConfigInterval
                        // days.
                        var powerUnregister = UnRegisterEventIfExisted(EventId.SendPowerCfgData);
                        SendPowerCfgData();
                        powerUnregister.ContinueWith(s => RegisterEveryNumberOfDaysEventIfNotExists(EventId.SendPowerCfgData, PowerConfig.PowerConfigInterval));

                        break;
                    case EventId.CheckDPMIsInstalled:
                        DpmInstallationDetector.HandleSchedulerEvent();
                        break;

                    // These ids need no work here. They still return true, so EventExpired does
                    // not search the element list for them.
                    case EventId.ForceSchedulerRecheck:
                        // nothing to do
                        break;

                    case EventId.DiscoverabilityRetryMore:
                        break;

                    case EventId.Reserved1:
                        break;
                    case EventId.Reserved2:
                        break;

                    case EventId.CommercialSurvey:
                        break;
                    case EventId.PNPSCommercialSurvey:
                        break;
                }
            }

            return true;
        }

        private void EventExpired(object source, PluginSchedulerEventArgs e)
        {
            // Runs on the thread pool and is not awaited. Exceptions inside the task are not seen
            // by the scheduler.
            Task.Run(() =>
            {
                if (TriggerPredefinedEvents((int)e.ScheduledEvent.EventID))
                {
                    return;
                }

                // Recomputes the enable and disable ids for every Status item until one equals the
                // expired id, and stops at the first match.
                foreach (var item in ProxySettings.ProxySettingsItems)
                {
                    // Name: DisplayableElement.<Type>.<Id>.Status
                    if (!item.Name.LastPart.Equals("Status"))
                    {
                        continue;
                    }

                    if (item.Name.PartCount < 3)
                    {
                        continue;
                    }

                    var len = item.Name.PartCount;

                    var type = item.Name[len - 3];
                    var id = item.Name[len - 2];

                    var enableEventId = GetDisplayableElementEventId(type, id, true);
                    var disableEventId = GetDisplayableElementEventId(type, id, false);

                    // both will are DO scheduled events, can't be same
                    if ((EventID)enableEventId == e.ScheduledEvent.EventID)
                    {
                        item.SetValue(DisplayableElementStatus.Enabled);
                        // Case-sensitive match. Only this element gets an automatic disable event,
                        // two months after it is enabled.
                        if (type == "Suggestions" && id == "AnalyticsReportUtilization")
                        {
                            Scheduler.RegisterOneTimeEvent(disableEventId, DateTime.Now.AddMonths(2));
                        }
                        return;
                    }

                    if ((EventID)disableEventId == e.ScheduledEvent.EventID)
                    {
                        item.SetValue(DisplayableElementStatus.Disabled);
                        return;
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The battery plugin counts as enabled unless it is missing, Degraded or Unavailable.
        /// Enabled sends BIOS, ePPID and BMU data; otherwise only the BIOS version, and only when
        /// it is known. Errors are logged.
        /// </summary>
        private void SendBmuTelemetry()
        {
            try
            {
                var isBatteryPluginEnabled = true;
                var batteryManager = CommandRouter.Get<IBattery>(); // Since we don't know this client exist
                if (batteryManager == null)
                {
                    isBatteryPluginEnabled = false;
                }
                else
                {
                    var pluginState = batteryManager.GetPluginState();
                    if (pluginState.State == PluginState.Degraded ||
                        pluginState.State == PluginState.Unavailable)
                    {
                        isBatteryPluginEnabled = false;
                    }
                }

                var settings = CommandRouter.Get<ISettings>();
                // Both values are read even when the battery plugin is unavailable. They are used
                // only in the enabled branch.
                var batteryDataResult = (string)settings.GetValue((SettingsName)"IBattery.BMUData");
                var batteryEppid = (string)settings.GetValue((SettingsName)"IBattery.EPPID");
                var biosVersion = GetBiosVersion();

                if (isBatteryPluginEnabled)
                {
                    ComplexEvent onlyBmuEvent = new ComplexEvent(
                        new EventTag("SmartPower-BMU"),
                        new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("BIOS", biosVersion),
                            new KeyValuePair<string, string>("ePPID", batteryEppid),
                            new KeyValuePair<string, string>("BMUData", batteryDataResult),
                        });
                    CommandRouter?.Get<ITelemetry>()?.Send(onlyBmuEvent);
                }
                else if (!string.IsNullOrEmpty(biosVersion))
                {
                    // For Bios version is less then 0.1.x or the batter plugin is unavailabe, we can't obtain BMU
                    ComplexEvent biosAndSku = new ComplexEvent(
                        new EventTag("BMUFailure"),
                        new List<KeyValuePair<string, string>>()
                        {
                            new KeyValuePair<string, string>("BIOS", biosVersion),
                        });
                    CommandRouter?.Get<ITelemetry>()?.Send(biosAndSku);
                }
            }
            catch (Exception e)
            {
                _Logger.Error("LorveVan: Unable to send telemetry", e);
            }
        }

        /// <summary>
        /// Deletes any earlier report, which does not throw when the file is absent. It then runs
        /// powercfg from the system folder to write a CSV and waits for it to exit. A nonzero exit
        /// code logs the captured stderr and returns false.
        /// </summary>
        private static bool GeneratePowerCfg(string outputFile)
        {
            File.Delete(outputFile);
            var proc = Process.Start(new ProcessStartInfo()
            {
                FileName = $"{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"powercfg.exe")}",
                Arguments = $" /SRUMUTIL /OUTPUT \"{outputFile}\" /CSV",
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                Verb = "runas"
            });
            try
            {
                proc.WaitForExit();
                var exitCode = proc.ExitCode;
                if (exitCode != 0)
                {
                    var errorReadToEnd = proc.StandardError.ReadToEnd();
                    _Logger.Error($"Event failed with exit code={exitCode} {errorReadToEnd}");
                    return false;
                }
            }
            finally
            {
                proc?.Dispose();
            }
            return true;
        }
        
        private void SendPowerCfgData()
        {
            try
            {
                // The report goes to a fixed file name in the local folder, and each run replaces
                // it.
                string file = Path.Combine(ApplicationData.LocalFolder, "e3-report.csv");
                if (_GenerateCfg(file))
                {
                    var pluginNameData = new List<SerializableKeyValuePair<string, string>>
                    {
                        new SerializableKeyValuePair<string, string>("PluginName",
                            "PowerManager"),
                        new SerializableKeyValuePair<string, string>("DataType",
                            "E3"),
                    };

                    // A missing router or telemetry plugin yields null, which is logged as a
                    // failed upload, like a false result.
                    var telemetrySendResult = CommandRouter?.Get<ITelemetry>()?.Send(new FileEvent(file, pluginNameData));
                    if (!(telemetrySendResult ?? false))
                    {
                        _Logger.Error("Telemetry upload failed");
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Error(" Exception happened in telemetry", e);
            }
        }

        private static string GetBiosVersion()
        {
            string biosVersion = string.Empty;
            // Queries WMI Win32_BIOS. With several results the last one wins, and with none the
            // result stays empty.
            using (var searcher = new ManagementObjectSearcher("SELECT SMBIOSBIOSVersion FROM Win32_BIOS"))
            {
                foreach (var obj in searcher.Get())
                {
                    biosVersion = obj["SMBIOSBIOSVersion"].ToString();
                }
            }
            return biosVersion;
        }

        private ToastAddRemoveResult SendDiscoverabilityToast()
        {
            // The text arguments are resource keys. The single button sends NotRightNow as its
            // argument.
            var toast = new OneButtonToastTemplate(contractFriendlyName: _DiscoverabilityToastFriendlyName,
                headerText: "ILorveVan",
                titleText: string.Empty,
                visualElementText: "Toast_DO_Discoverability_Description",
                actionButtonArguments: GenericToastAction.NotRightNow.ToString(), // same style with on-boarding toast
                buttonText: "Toast_DO_Discoverability_Button1").ToToast();

            var command = CommandRouter.Get<IToast>();
            var result = command.Add(toast);

            if (result == ToastAddRemoveResult.AddNewToast)
            {
                _Logger.Info("Send discoverability OnBoarding toast successfully");
            }
            else
            {
                _Logger.Error("Unable to send discoverability OnBoarding toast");
            }

            // Removes the discoverability event again without waiting, whatever the toast result.
            UnRegisterEventIfExisted(EventId.DiscoverabilityFindoutMore);

            return result;
        }

        private Task RegisterEveryNumberOfDaysEventIfNotExists(EventId id, int days)
        {
            // Runs in the background and returns the task, so callers can chain on it. The repeat
            // time is the current time of day, so a call at 14:30 repeats at 14:30 every days
            // days.
            return Task.Run(() =>
            {
                // Avoid to register duplicated event
                if (Scheduler.GetEvents().All(x => x.EventID != (EventID)id))
                {
                    Scheduler.RegisterEveryNumberOfDaysEvent((int)id, days, DateTime.Now.TimeOfDay);
                }
            });
        }

        private Task UnRegisterEventIfExisted(EventId id)
        {
            // Unregisters only an event that is present in the scheduler's list. The returned task
            // lets callers register again after it completes.
            return Task.Run(() =>
            {
                // Avoid to unregister non-exist event cause exception
                if (Scheduler.GetEvents().Any(e => e.EventID == (EventID)id))
                {
                    Scheduler.UnregisterEvent((int)id);
                }
            });
        }

        private void SettingChanged(object sender, ValueChangedEventArgs e)
        {
            var setting = e.Name.LastPart;

            // Only Suggestions and StickyBanners changes are forwarded to clients, renamed under
            // ILorveVan.
            if (setting == "Suggestions" || setting == "StickyBanners")
            {
                // The change is sent under the name ILorveVan.<last part>, with its old and new
                // values.
                CommandRouter.Get<Contract.ClientAnnunciator.IClientAnnunciator>().SendMessage(
                    new Contract.ClientAnnunciator.SettingsChangedMessage(
                        typeof(Contract.LorveVan.ILorveVan),
                        new List<Contract.ClientAnnunciator.ChangedSettings>
                        {
                        new Contract.ClientAnnunciator.ChangedSettings(new Contract.Settings.SettingsName($"ILorveVan.{e.Name.LastPart}"), e.ValueFrom, e.ValueTo)
                        }));
            }
        }

        /// <summary>
        /// True when the sensor plugin reports a known category. An exception, including a missing
        /// plugin, is logged and yields false.
        /// </summary>
        private bool AnyProximitySensor()
        {
            try
            {
                return
                    CommandRouter.Get<IProximitySensor>().GetSensorCategory() !=
                    SensorCategory.ProximitySensorUnknown;
            }
            catch (Exception e)
            {
                _Logger.Warn($"Exception happened while checking any proximity sensor!!", e);
            }
            return false;
        }
    }
}
