/*
 * Sets first-time user preferences whenever the agent raises a session-change event. OnStartPlugin
 * registers OnSessionChangeEvent with the agent. The handler checks the event arguments and hands
 * the work to a thread-pool task, so the agent's event call returns at once. That task gets the
 * session's sid through one injected delegate and the preference plugin through another, then
 * writes a notification default and a telemetry value only where none is stored yet. A single-slot
 * semaphore makes these tasks run one at a time, and Dispose cancels the shared token, disposes
 * the semaphore and unregisters the handler.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Newtonsoft.Json;
using NGA.Common.Helpers;
using NGA.Manager.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NGA.InitializePreferencePlugin
{
    /// <summary>
    /// Plugin that initializes the default user preferences when a session changes.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.ControlCenterItemAction, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PluginRequires(Id = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}", Version = "1.0.0")]
    public class InitializePreferencePlugin : IAgentPlugin
    {
        private const string PluginName = "Initialize Preference Plugin";
        private const string PluginVersion = "1.0.0";
        private const string PluginId = "{7FE6DE58-F122-4B1F-1B0D-164C5977B060}";
        private const string PluginDescription = "Initialize Preferences Manager Plugin";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "Contact DCF Team.";
        /// <summary>
        /// OnSessionChange rejects session id 0 before any sid lookup, so no preferences are
        /// written for it.
        /// </summary>
        private const int DefaultSession = 0;

        private bool _disposed;
        private const string LogId = "IniPrfPgn";

        private readonly IAgent _agent;
        private readonly ILog _log;
        /// <summary>
        /// Its token is copied into _cancellationToken once in the constructor. Cancelling it in
        /// Dispose stops Task.Run work that has not started yet and any caller waiting in
        /// _lock.WaitAsync.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();
        private readonly CancellationToken _cancellationToken;
        private Func<uint, string> GetSidForSessionIdFunc { get; }
        private Func<IPreference> GetPreferencePluginFunc { get; }
        /// <summary>
        /// An initial and maximum count of one makes this a mutual-exclusion lock around
        /// OnSessionChange. Without it, two tasks could both find a preference missing and both
        /// write it.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        // Id to Identify the registry key value specific to customer experience improvement telemetry data preference
        private readonly Guid _telemetryId = new Guid("E458696A-82E3-4904-9391-784483F0B17E");

        // Id to Identify the registry key value specific to notification preference
        private readonly Guid _notificationId = new Guid("BBCD730C-10AC-4B40-8365-72AC9BE5155D");

        /// <summary>
        /// The agent uses this constructor: it builds the default parameters from the agent and
        /// LogId, then passes them to the internal constructor.
        /// </summary>
        public InitializePreferencePlugin(IAgent agent) : this(agent, new InitializePreferencePluginParameters(agent, LogId))
        {
        }

        /// <summary>
        /// Takes the log and both delegates from the parameters object, so they can be supplied
        /// from outside. The delegates are only stored here, not called.
        /// </summary>
        internal InitializePreferencePlugin(IAgent agent, IInitializePreferencePluginParameters param)
        {
            _agent = agent;
            _log = param.Log;
            GetSidForSessionIdFunc = param.GetSidForSessionIdFunc;
            GetPreferencePluginFunc = param.GetPreferencePluginFunc;
            _cancellationToken = CancellationTokenSource.Token;
        }

        /// <inheritdoc cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IAgentPlugin implementation
        /// </summary>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // PluginVersion is reported as both the plugin version and the API version, and the
            // Guid is parsed from the PluginId constant.
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription
            };
        }

        /// <summary>
        /// Triggers after all the Plugins are loaded and started. Can be used to interact with the other Plugins
        /// <see cref="IAgentPlugin.OnStartPlugin"/>
        /// </summary>
        public void OnStartPlugin()
        {
            _log.Info("InitializePreferencePlugin - OnStartPlugin started");
            StartPlugin();
        }

        /// <summary>
        /// Triggers before the Agent is destroyed. Can be used to terminate agent operations
        /// <see cref="IAgentPlugin.OnStopPlugin"/>
        /// </summary>
        public void OnStopPlugin()
        {
            // Only logs; the event handler stays registered until Dispose unregisters it.
            _log.Trace("InitializePreferencePlugin - OnStopPlugin started");
        }

        private void StartPlugin()
        {
            _log.Info("StartPlugin started");
            // A failed registration is logged and not rethrown, so the plugin stays loaded but
            // OnSessionChangeEvent is never called.
            try
            {
                _agent.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);
                _log.Trace("RegisterForEvent called successfully");
            }
            catch (Exception e)
            {
                var message = "OnStartPlugin failed: " + e.Message;
                _log.Error(e, message);
            }
        }

        private void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            _log.Info("OnSessionChangeEvent started");
            // Any other argument type is logged and ignored, because the handler needs the session
            // description carried by SessionChangeEventArgs.
            if (!(e is SessionChangeEventArgs args))
            {
                _log.Error("OnSessionChangeEvent: SessionChangeEventArgs not found");
                return;
            }

            // A reason with no named member in SessionChangeEventType is dropped; every defined
            // reason is handled the same way below.
            if (!Enum.IsDefined(typeof(SessionChangeEventType), args.Description.Reason))
            {
                _log.Error("OnSessionChangeEvent: Invalid SessionChangeEventType");
                return;
            }

            // The returned task is not awaited, so the event returns at once, and exceptions
            // inside OnSessionChange are caught there. The token only keeps a queued task from
            // starting after Dispose.
            Task.Run(() => HandleSessionChangeEvent(args.Description), _cancellationToken);
        }

        private async Task HandleSessionChangeEvent(SessionChangeInfo sessionChangeInfo)
        {
            _log.Trace($"{nameof(HandleSessionChangeEvent)} started with {sessionChangeInfo.Reason} for session id : {(uint)sessionChangeInfo.SessionId}");
            // SessionId is cast to uint here and in both log lines, so the same value reaches
            // OnSessionChange and the sid delegate.
            await OnSessionChange((uint)sessionChangeInfo.SessionId);
            _log.Trace($"{nameof(HandleSessionChangeEvent)} OnSessionChangeEvent completed with{sessionChangeInfo.Reason} for session id : {(uint)sessionChangeInfo.SessionId}");
        }

        /// <summary>
        /// Initializes the notification and telemetry preferences for the user of the session.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        private async Task OnSessionChange(uint sessionId)
        {
            // The lock is taken before the try, so a cancelled wait throws without reaching the
            // finally. Release runs only once the slot is actually held.
            await _lock.WaitAsync(_cancellationToken);
            _log.Trace("OnSessionChange lock");
            try
            {
                _log.Trace($"{nameof(OnSessionChange)} started for session id : {sessionId}");

                if (sessionId == DefaultSession)
                {
                    _log.Error("OnSessionChange SessionId is invalid.");
                    return;
                }

                // Called synchronously. It yields null when the delegate returns a blank value or
                // throws, and a null sid ends the handling with nothing written.
                var sid = GetSidForSessionIdOrNullAsync(sessionId);
                _log.Trace("OnSessionChange sid  generated : " + sid);

                if (string.IsNullOrWhiteSpace(sid))
                {
                    return;
                }

                // The preference plugin is fetched on every event rather than kept, so a plugin
                // missing now can still be found on a later event.
                IPreference prefPlugin = GetPreferencePluginFunc.Invoke();
                _log.Trace($"{nameof(OnSessionChange)} PreferencePlugin invoked : {prefPlugin}");

                if (prefPlugin == null)
                {
                    _log.Error($"OnSessionChange failed:  Preference plugin not found");
                    return;
                }
                #region Notification Preference

                // Only when no value is stored for this sid and id is a serialized
                // ReceiveNotifications=true saved. An existing value is never overwritten.
                var notificationPrefExists = await prefPlugin.UserPreferenceExistAsync(sid, _notificationId);
                _log.Trace($"{nameof(OnSessionChange)} PreferencePlugin UserPreferenceExistAsync invoked for sid: {sid} and NotificationPreferenceId : {_notificationId}");

                if (notificationPrefExists)
                {
                    _log.Info($"{nameof(OnSessionChange)} Notification Preference data already exist for sid: {sid} and NotificationPreferenceId : {_notificationId}");
                }
                else
                {
                    var notificationSetValue = JsonConvert.SerializeObject(new NotificationPreference() { ReceiveNotifications = true });

                    await prefPlugin.SetUserPreferenceAsync(sid, _notificationId, notificationSetValue);
                    _log.Info($"{nameof(OnSessionChange)} Notification Preference data saved to database for sid: {sid} and NotificationPreferenceId : {_notificationId} with ReceiveNotifications set to true");
                }
                #endregion Notification Preference

                #region Telemetry Preference

                // An existing telemetry value ends the handling here, so the telemetry files are
                // parsed only for users with no stored choice.
                var preferenceDataExists = await prefPlugin.UserPreferenceExistAsync(sid, _telemetryId);
                _log.Trace($"{nameof(OnSessionChange)} PreferencePlugin UserPreferenceExistAsync invoked for sid: {sid} and TelemetryPreferenceId : {_telemetryId}");

                if (preferenceDataExists)
                {
                    _log.Info($"{nameof(OnSessionChange)} Telemetry Preference data already exist for sid: {sid} and TelemetryPreferenceId : {_telemetryId}");
                    return;
                }
                #endregion Telemetry Preference

                #region Telemetry File
                // The files are parsed while the lock is held, on every event that gets this far;
                // the second argument is passed as null.
                var response = TelemetryFileTracker.ParseTelemetryFiles(_log, null);
                _log.Info($"{nameof(OnSessionChange)}: User response obtained from parsing telemetry file is {response} for sid: {sid} and TelemetryPreferenceId : {_telemetryId}");

                // Consent stores CustomerExperienceImprovement=true and NoConsent stores false.
                // Unknown, or any other value, writes nothing, so the next session change for this
                // user parses the files again.
                switch (response)
                {
                    case TelemetryParseResponse.Consent:
                        {
                            _log.Trace($"{nameof(OnSessionChange)} User response TelemetryParseResponse.Consent obtained from parsing telemetry file for sid: {sid} and TelemetryPreferenceId : {_telemetryId}.");
                            var preferenceSetValue = JsonConvert.SerializeObject(new TelemetryPreference() { CustomerExperienceImprovement = true });
                            
                            await prefPlugin.SetUserPreferenceAsync(sid, _telemetryId, preferenceSetValue);
                            _log.Trace($"{nameof(OnSessionChange)} SetUserPreferenceAsync succeeded for sid: {sid} and TelemetryPreferenceId : {_telemetryId} with TelemetryPreference.CustomerExperienceImprovement set to true.");
                            break;
                        }

                    case TelemetryParseResponse.NoConsent:
                        {
                            _log.Trace($"{nameof(OnSessionChange)} User response TelemetryParseResponse.NoConsent obtained from parsing telemetry file for sid: {sid} and TelemetryPreferenceId : {_telemetryId}.");
                            var preferenceSetValue = JsonConvert.SerializeObject(new TelemetryPreference() { CustomerExperienceImprovement = false });

                            await prefPlugin.SetUserPreferenceAsync(sid, _telemetryId, preferenceSetValue);
                            _log.Trace($"{nameof(OnSessionChange)} SetUserPreferenceAsync succeeded forfor sid: {sid} and TelemetryPreferenceId : {_telemetryId} with TelemetryPreference.CustomerExperienceImprovement set to false.");
                            break;
                        }

                    case TelemetryParseResponse.Unknown:
                        {
                            _log.Trace($"{nameof(OnSessionChange)} User response TelemetryParseResponse.Unknown obtained from parsing telemetry file for sid: {sid} and TelemetryPreferenceId : {_telemetryId}.");
                            return;
                        }
                }
                #endregion Telemetry File

            }
            catch (Exception e)
            {
                // Any failure from the preference calls or the parsing is logged and not rethrown,
                // since nothing awaits this task. The notification value may already be saved when
                // a later telemetry step fails.
                var message = "OnSessionChange failed: " + e.Message;
                _log.Error(e, message);
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the next event can take
                // the lock.
                _lock.Release();
                _log.Trace("OnSessionChange unlock");
            }
        }

        /// <summary>
        /// get the sid for the SessionId
        /// </summary>
        /// <param name="sessionId"></param>
        /// <returns></returns>
        private string GetSidForSessionIdOrNullAsync(uint sessionId)
        {
            // Starts as null, so a throwing delegate leaves null as the result.
            string sid = null;
            try
            {
                _log.Trace($"{nameof(GetSidForSessionIdOrNullAsync)} started");
                sid = GetSidForSessionIdFunc.Invoke(sessionId);

                // A whitespace-only sid is turned into null; for example, " " becomes null.
                if (string.IsNullOrWhiteSpace(sid))
                {
                    _log.Trace($"{nameof(GetSidForSessionIdOrNullAsync)} failed with null sid.");
                    sid = null;
                }
                _log.Trace($"{nameof(GetSidForSessionIdOrNullAsync)} successfully completed with sid: " + sid);
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException is logged only at trace level, while other
                // exceptions are logged as errors. Either way the method returns normally instead
                // of throwing.
                var message = $"{nameof(GetSidForSessionIdOrNullAsync)} failed: " + ex.Message;
                _log.Trace(ex, message);
            }
            catch (Exception ex)
            {
                var message = $"{nameof(GetSidForSessionIdOrNullAsync)} failed: " + ex.Message;
                _log.Error(ex, message);
            }
            return sid;
        }

        /// <summary>
        /// Unregister for Events
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return at once, so the semaphore and token source are disposed and the
            // handler unregistered only once.
            if (_disposed)
            {
                return;
            }

            // With disposing false, only the flag is set; this class declares no finalizer.
            if (disposing)
            {
                _lock.Dispose();
                _log.Trace("Dispose _lock Disposed.");

                CancellationTokenSource.Cancel();
                CancellationTokenSource.Dispose();

                _agent.UnregisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);
                _log.Trace($"Dispose UnregisterForEvent called.");
            }
            _disposed = true;
        }
    }
}
