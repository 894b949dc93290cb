/*
 * Raises an action-center discovery notification for each Windows user and tracks, per session,
 * when that user should next be asked. Session logon, unlock and connect events, and the end of
 * the OOBE quiet period, all lead to DiscoverSessionLoginAsync. That method resolves the session's
 * SID and loads or creates the user's persisted record, then either raises the notification now or
 * arms a timer for the stored ask time. Lock, logoff and disconnect events stop the session's
 * timer. The timer re-enters the same flow through OnTimerElapsed, while the Remind Me Later
 * button and ThickClientOpened push the next ask out or end the asks. The in-memory session map
 * and the persisted records are shared by all these paths, and the entry points serialize on one
 * single-slot semaphore.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Microsoft;
using NGA.Common.Wmi;
using NGA.Manager.Interfaces;
using NGA.Resources;

namespace NGA.DiscoveryNotificationPlugin
{
    /// <summary>
    /// This Plugin is responsible for raising the Discovery Notification.
    /// </summary>
    [Plugin("{896becec-fd5a-450e-87e7-fad20cf2ea34}", "Discovery Notification Plugin",
        PluginOrderGroupType.UserProcessAgnostic,
        Version = "1.0.0")]
    [Descriptor(Description = "Discover MyTorritix Action Center Notification")]
    [Publisher(Name = "Torritix Inc", Website = "https://torritix.example", Support = "Contact DCF team.")]
    [PublishedInterface(typeof (INotificationResponse))]
    [PublishedUnelevatedInterface(typeof (IDiscoveryNotificationPlugin))]
    [PluginRequires(Id = "{796becec-fd5a-450e-87e7-fad20cf2ea12}", Version = "1.0.0")]
    [PluginRequires(Id = "{3FE599CB-CD16-44B3-B690-181A50F4582E}", Version = "1.0.0")]
    public class DiscoveryNotificationPlugin : INotificationResponse, IFrameworkPlugin, IDisposable, IDiscoveryNotificationPlugin, IAgentPlugin
    {
        /// <summary>
        /// Passed to the parameters object by the public constructor; no other code in this class
        /// uses it.
        /// </summary>
        private const string LogId = "DscPgn";
        /// <summary>
        /// Action name of the first button on an early ask; the argument dictionary sent with it is
        /// what NotificationActivated inspects when the user presses it.
        /// </summary>
        private const string RemindMeLater = "RemindMeLater";
        /// <summary>
        /// Serves twice on the final ask: as the resource key for the button caption and as the
        /// button's action name.
        /// </summary>
        private const string Close = "Close";
        /// <summary>
        /// 24 * 60 * 60 = 86400 seconds, one day. It is added to now for the notification's expiry,
        /// for the next ask after a notification, and for the next ask after Remind Me Later.
        /// </summary>
        private const int ExpiryTimeInSeconds = 24 * 60 * 60;
        /// <summary>
        /// Seconds passed as the span argument to RetryOperation.Retry when resolving a session's
        /// SID.
        /// </summary>
        private const int RetryTimeSpan = 10;
        /// <summary>
        /// Session 0 is never a target; OnSessionChange and the quiet-period handler both reject
        /// it, along with uint.MaxValue.
        /// </summary>
        private const int DefaultSession = 0;
        /// <summary>
        /// A stored ask count at or above this ends all asks. The first notification moves the
        /// count from 0 to 1 and schedules another in 24 hours; the second moves it from 1 to 2 and
        /// schedules none.
        /// </summary>
        private const int NotificationLimit = 2;
        /// <summary>
        /// Threshold for the button set: a record whose count is already 1 or more gets Close
        /// instead of Remind Me Later.
        /// </summary>
        private const int CurrentNotificationAskCount = 1;
        /// <summary>
        /// Key in the Remind Me Later button's arguments; its value is the user's SID, which comes
        /// back in UserAction.ActivationData.
        /// </summary>
        private const string RemindMeLaterArguments = "RemindMeLaterArguments";
        /// <summary>
        /// Agent event id registered in StartPlugin and unregistered in Dispose; its handler
        /// expects SessionChangeEventArgs.
        /// </summary>
        private const string EventSessionChange = "{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}";

        //Plugin Content
        private const string PluginName = "Discovery Notification Plugin";
        /// <summary>
        /// GetAgentPluginInfo reports this as both the plugin version and the plugin API version.
        /// </summary>
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// Same GUID as the Plugin attribute; also sent as the owner id when notifications are
        /// created and removed.
        /// </summary>
        private const string PluginId = "{896becec-fd5a-450e-87e7-fad20cf2ea34}";
        private const string PluginDescription = "Discover MyTorritix Action Center Notification";

        //Publisher Content
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.example";
        private const string PublisherSupport = "Contact DCF team.";

        /// <summary>
        /// Single-slot semaphore taken by each entry point. SemaphoreSlim is not reentrant, so
        /// helpers such as StopTimer, StartTimer, TriggerNotification and the raise methods run
        /// under the caller's hold and must never wait on it themselves, or they would block
        /// forever.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Session id to its SID, its next ask time and its timer. Entries are added during logon
        /// discovery and removed only on logoff; lock and disconnect keep them, so a later unlock
        /// or connect reuses the stored SID.
        /// </summary>
        private readonly ConcurrentDictionary<uint, DiscoveryNotificationSessionDetail> _sessionDictionary = new ConcurrentDictionary<uint, DiscoveryNotificationSessionDetail>();
        /// <summary>
        /// Set once Dispose(bool) has run, so that later calls return at once.
        /// </summary>
        private bool _disposed;
        private readonly IAgent _agent;
        private readonly ILog _log;
        /// <summary>
        /// Gates all discovery: session events are dropped until the quiet period reports complete,
        /// and the completion event starts discovery for the active session.
        /// </summary>
        private readonly IOobeDetection _oobeDetection;
        /// <summary>
        /// Factory given the action-center plugin GUID; GetNotificationRequest throws when it
        /// yields null.
        /// </summary>
        private Func<Guid, INotificationRequest> ActionCenterNotificationRequest { get; }

        private readonly IWmiSystemInfoService _systemInfoService;
        private readonly IDiscoveryNotificationUserDetailStorage _discoveryNotificationDetailsStorage;
        /// <summary>
        /// Token of CancellationTokenSource, cancelled in Dispose. Cancellation ends semaphore
        /// waits that use it and keeps queued Task.Run work from starting.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Factory for the protocol plugin, which lists installed products and builds the
        /// open-product button URI.
        /// </summary>
        private Func<INotificationProtocolURI> NotificationProtocolPluginFunc { get; }
        private readonly ResourceManager _resourceManager;
        /// <summary>
        /// Product names eligible for the notification, compared case-insensitively with
        /// DefaultApplicationName; only the first installed match is notified.
        /// </summary>
        private readonly List<string> SupportedProducts = new List<string> {"MyTorritix", "Torritix Optimizer"};
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();
        /// <summary>
        /// Maps a session id to the user's SID; called only through RetryOperation.Retry.
        /// </summary>
        private Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <summary> Initializes a new instance of the <see cref="DiscoveryNotificationPlugin"/> class. </summary>
        /// <param name="agent">Agent</param>
        public DiscoveryNotificationPlugin(IAgent agent) :
            this(agent, new DiscoveryNotificationPluginParameters(agent, LogId))
        {
            // Do nothing
        }


        /// <summary> Initializes a new instance of the <see cref="DiscoveryNotificationPlugin"/> class. </summary>
        /// <param name="agent">Agent</param>
        /// <param name="param">Parameter</param>
        internal DiscoveryNotificationPlugin(IAgent agent, IDiscoveryNotificationPluginParameters param)
        {
            // Every collaborator comes from the parameters object, so the internal constructor can
            // be given other implementations, while the public one builds the default set from the
            // agent.
            _agent = agent;
            _log = param.Log;
            _systemInfoService = param.SystemInfoService;
            ActionCenterNotificationRequest = param.GetActionCenterNotificationRequestFunc;
            _discoveryNotificationDetailsStorage = param.DiscoveryNotificationDetailsStorage;
            NotificationProtocolPluginFunc = param.GetNotificationProtocolPluginFunc;
            GetSidForSessionIdFunc = param.GetSidForSessionIdFunc;
            // Valid here because the property initializer creates the source before the
            // constructor body runs.
            _cancellationToken = CancellationTokenSource.Token;
            _resourceManager = Resources.Resources.ResourceManager;
            _oobeDetection = param.OobeDetection;
            // Subscribed at construction, so this handler can fire before OnStartPlugin has
            // registered for session events. Dispose removes the subscription.
            _oobeDetection.QuietPeriodCompleted += OobeDetection_QuietPeriodCompleted;
        }

        /// <summary>
        /// Gets an instance of AgentPluginInfo associated with the Plugin
        /// </summary>
        /// <returns>AgentPluginInfo</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            _log.Info("GetAgentPluginInfo started");
            // Built from the constants rather than read back from the attributes, so the two must
            // be changed together.
            var agentPluginInfo = new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription
            };

            return agentPluginInfo;
        }

        /// <summary>
        /// This method is invoked by the framework to setup for operation, including registering for events.
        /// </summary>

        public void OnStartPlugin()
        {
            _log.Info("DiscoveryNotificationPlugin - OnStartPlugin started");
            // Session events are registered only here, so no session change is handled until the
            // framework calls this method.
            StartPlugin();
        }

        /// <summary>
        /// This method is invoked by the framework to stop a plug-in.
        /// The product agent calls this method when exiting.
        /// </summary>

        public void OnStopPlugin()
        {
            // Only logs. Unregistration, cancellation and semaphore disposal all happen in
            // Dispose.
            _log.Info("DiscoveryNotificationPlugin - OnStopPlugin started");
        }

        public void Dispose()
        {
            // Standard dispose pattern; Dispose(bool) guards against repeated calls.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public async ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken)
        {
            _log.Info("NotificationActivated started");
            // Checked before waiting so an already cancelled call never queues on the semaphore.
            cancellationToken.ThrowIfCancellationRequested();

            // The wait sits outside the try, so if it is cancelled it throws without reaching the
            // finally and does not release a slot that was never taken.
            await _lock.WaitAsync(cancellationToken);
            _log.Info("NotificationActivated lock");

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Runs inside the try, so a null action is rethrown as NotificationPluginException
                // and the semaphore is still released.
                Requires.NotNull(userAction, nameof(userAction));

                // Only activations from a button that carried RemindMeLaterArguments are handled;
                // Close and other activations without that key end here.
                if (userAction.ActivationData == null ||
                    userAction.ActivationData.Count == 0 ||
                    !userAction.ActivationData.ContainsKey(RemindMeLaterArguments))
                {
                    _log.Info("NotificationActivated userAction ActivationData is null.");
                    return;
                }

                _log.Info($"{nameof(NotificationActivated)}" +
                            $" Sid is {userAction.Sid} with UserAction details: guid - {userAction.Guid}, " +
                            $"pluginId - {userAction.PluginId},  userAction Count - {userAction.ActivationData.Count}, " +
                            $"key count - {userAction.ActivationData.Keys.Count}, value count -{userAction.ActivationData.Values.Count}");

                // Every key is logged, but only the RemindMeLaterArguments entry leads to any
                // action.
                foreach (var key in userAction.ActivationData.Keys)
                {
                    _log.Info($"{nameof(NotificationActivated)}" +
                              $" Sid is {userAction.Sid}" +
                              $" with UserAction Key details : {key}");

                    if (key != RemindMeLaterArguments) continue;

                    //fetch sid value
                    var sid = userAction.ActivationData[key];
                    _log.Info($"{nameof(NotificationActivated)}" +
                              $" Sid is {userAction.Sid}" +
                              $" with UserAction Value : {sid} found for key : {key}");

                    //validate sid value
                    if (string.IsNullOrWhiteSpace(sid) || _sessionDictionary.IsEmpty || !_sessionDictionary.Any(x => x.Value.Sid == sid))
                    {
                        _log.Error("NotificationActivated ActivationData Timer is null or has Invalid Sid.");
                        continue;
                    }

                    // The SID from the button arguments is matched against the stored session
                    // SIDs. When several sessions hold the same SID, the first one enumerated is
                    // chosen. A SID with no tracked session was logged and skipped above, without
                    // an error.
                    var discoveryNotificationSIDDetails = _sessionDictionary.First(x => x.Value.Sid == sid);
                    _log.Info($"{nameof(NotificationActivated)} _SessionDictionary has sid : {discoveryNotificationSIDDetails.Value.Sid} and NotificationAskTime : {discoveryNotificationSIDDetails.Value.NotificationAskTime}.");

                    //stop timer
                    StopTimer(discoveryNotificationSIDDetails.Key);
                    _log.Info($"NotificationActivated StopTimer called for UserOperation.RemindMeLater .");

                    // Passes the matched session and the caller's UserAction.Sid, not the argument
                    // value. SetNextNotification moves the next ask 24 hours out and re-arms the
                    // timer that was just stopped.
                    await SetNextNotification(discoveryNotificationSIDDetails, userAction.Sid).ConfigureAwait(false);
                }
            }
            catch (Exception x)
            {
                var msg = $"NotificationActivated failed with error - {x.Message}";
                _log.Error(x, msg);
                // Every failure, including a cancellation once the lock is held, is logged and
                // rethrown as NotificationPluginException carrying only the message text.
                throw new NotificationPluginException(msg);
            }
            finally
            {
                // Release the lock
                _lock.Release();
                _log.Info("NotificationActivated unlock");
            }
        }

        /// <summary>
        /// DCF calls this API once a Notification Operation is Acknowledged.
        /// </summary>
        /// <param name="operationResult">Operation result</param>
        /// <param name="cancellationToken">Cancellation token</param>
        public ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken)
        {
            _log.Info("NotificationOperationAcknowledged started");
            // Uses the blocking Wait below, so the calling thread is held until the semaphore
            // frees. The method only logs the acknowledgment and changes no state.
            cancellationToken.ThrowIfCancellationRequested();
            // Acquire the lock
            _lock.Wait(cancellationToken);
            _log.Info("NotificationOperationAcknowledged lock");

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(operationResult, nameof(operationResult));

                _log.Info($"NotificationId {operationResult.NotificationId} for the sid {operationResult.Sid} with " +
                          $"NotificationOperationType {operationResult.NotificationOperationType} is with ResultType : {operationResult.ResultType}");

                // Returned from inside the try; the finally still releases the semaphore before
                // the caller receives the completed ValueTask.
                return default(ValueTask);
            }
            catch (Exception x)
            {
                var msg = $"NotificationOperationAcknowledged failed with error - {x.Message}";
                _log.Error(x, msg);
                throw new NotificationPluginException(msg);
            }
            finally
            {
                // Release the lock
                _lock.Release();
                _log.Info("NotificationOperationAcknowledged unlock");
            }

        }

        /// <summary>
        /// Called when the product's own client has been opened for a SID. It stops that user's
        /// session timer if one is tracked, then marks the persisted record as opened and withdraws
        /// any outstanding notification, so later logons return before asking.
        /// </summary>
        public async ValueTask ThickClientOpened(string sid, CancellationToken cancellationToken)
        {
            _log.Info("ThickClientOpened started");
            cancellationToken.ThrowIfCancellationRequested();

            await _lock.WaitAsync(cancellationToken);
            _log.Info("ThickClientOpened lock");

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A blank SID throws here and reaches the caller wrapped as
                // NotificationPluginException.
                Requires.NotNullOrWhiteSpace(sid, nameof(sid));

                _log.Info("ThickClientOpened Sid is " + sid);
                // A SID with no tracked session skips only the timer stop; the persisted flag is
                // still set below.
                if (!_sessionDictionary.IsEmpty && _sessionDictionary.Any(x => x.Value.Sid == sid))
                {
                    // The entry is checked before its timer is stopped; a null entry or a blank
                    // stored SID aborts with an exception instead of touching the record.
                    var discoveryNotificationSIDDetails = _sessionDictionary.First(x => x.Value.Sid == sid).Value;
                    if (discoveryNotificationSIDDetails == null || string.IsNullOrWhiteSpace(discoveryNotificationSIDDetails.Sid))
                    {
                        throw new InvalidOperationException($" {nameof(ThickClientOpened)} Invalid Sid - {sid}.");
                    }

                    var value = _sessionDictionary.First(x => x.Value.Sid == sid);
                    _log.Info($"{nameof(ThickClientOpened)} discoveryNotificationSIDDetails generated : {value.Value.Sid} and {value.Value.NotificationAskTime} .");
                    StopTimer(value.Key);
                    _log.Info($"ThickClientOpened StopTimer called for UserOperation.OpenThickClient.");
                }

                _log.Info($"ThickClientOpened SetThickClientOpened called with isopened = true.");
                // Runs while the lock is held, so the flag update and the notification removal
                // cannot interleave with a timer-driven ask.
                await SetThickClientOpened(sid, true, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception x)
            {
                var msg = $"ThickClientOpened failed with error - {x.Message}";
                _log.Error(x, msg);
                throw new NotificationPluginException(msg);
            }
            finally
            {
                _lock.Release();
                _log.Info("ThickClientOpened unlock");
            }
        }

        /// <summary>
        /// This method will start plugin
        /// </summary>

        private void StartPlugin()
        {
            _log.Info("StartPlugin started");
            try
            {
                // A failed registration is logged and swallowed. The plugin then runs with no
                // session-driven discovery, and the quiet-period handler is its only trigger.
                _agent.RegisterForEvent(EventSessionChange, OnSessionChangeEvent);
                _log.Info("RegisterForEvent called successfully");
            }
            catch (Exception x)
            {
                var msg = $"OnStartPlugin failed: " + x.Message;
                _log.Error(x, msg);
            }
        }

        private void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            _log.Info("OnSessionChangeEvent started");
            // Arguments of any other type are logged and ignored.
            if (e is not SessionChangeEventArgs eventArgs)
            {
                _log.Error("OnSessionChangeEvent: SessionChangeEventArgs not found");
                return;
            }

            // Moving the work to the thread pool lets the agent's event dispatch return without
            // waiting on the semaphore or the SID lookup. The token only keeps the task from
            // starting once Dispose has cancelled it.
            Task.Run(() => HandleSessionChangeEvent(eventArgs.Description), _cancellationToken);
        }

        private async Task HandleSessionChangeEvent(SessionChangeInfo sessionChangeInfo)
        {
            // The session id is cast to uint here; OnSessionChange then rejects 0 and
            // uint.MaxValue.
            await OnSessionChange(sessionChangeInfo.Reason, (uint) sessionChangeInfo.SessionId);
            _log.Info($"{nameof(HandleSessionChangeEvent)} OnSessionChangeEvent completed with{sessionChangeInfo.Reason} for session id : {(uint) sessionChangeInfo.SessionId}");
        }

        private async Task OnSessionChange(SessionChangeEventType descriptionReason, uint sessionId)
        {
            _log.Info($"{nameof(OnSessionChange)} started with {descriptionReason} for session id : {sessionId}");

            // Before the quiet period ends, each session event is dropped rather than queued. The
            // completion handler later covers only the session that is active at that moment.
            if (!_oobeDetection.IsQuietPeriodComplete())
            {
                _log.Info("OnSessionChange Oobe QuitePeriod is not complete yet");
                return;
            }

            if (sessionId == DefaultSession || sessionId == uint.MaxValue)
            {
                var msg = $"{nameof(OnSessionChange)} SessionId - {sessionId} is invalid.";
                _log.Error(msg);
                return;
            }

            // Events that make a session usable start discovery, and events that make it unusable
            // stop its timer. Any other reason is logged as unknown and changes nothing.
            switch (descriptionReason)
            {
                case SessionChangeEventType.SessionLogon:
                case SessionChangeEventType.SessionUnlock:
                case SessionChangeEventType.SessionConnect:
                    _log.Info($"{nameof(OnSessionChange)}: ${descriptionReason} found");
                    await DiscoverSessionLoginAsync(sessionId).ConfigureAwait(false);
                    break;

                case SessionChangeEventType.SessionLock:
                case SessionChangeEventType.SessionLogoff:
                case SessionChangeEventType.SessionDisconnect:
                    _log.Info($"{nameof(OnSessionChange)}: ${descriptionReason} found");
                    // Runs synchronously on this thread-pool thread, because DiscoverSessionLogout
                    // blocks on the semaphore with Wait until the lock is free.
                    DiscoverSessionLogout(descriptionReason, sessionId);
                    break;

                default:
                    _log.Error($"OnSessionChange: Unknown SessionChangeEventType found");
                    break;
            }
        }

        private void DiscoverSessionLogout(SessionChangeEventType descriptionReason, uint sessionId)
        {
            // A blocking wait. If Dispose has cancelled the token, it throws
            // OperationCanceledException before the try, so no release happens for a lock that was
            // never taken.
            _lock.Wait(_cancellationToken);
            _log.Info("DiscoverSessionLogout lock");
            try
            {
                // The timer is stopped while the session's entry still holds it.
                StopTimer(sessionId);
                //remove from dictionary for logoff
                if (descriptionReason == SessionChangeEventType.SessionLogoff && ValidateSessionDictionary(sessionId))
                {
                    // Only logoff forgets the session; lock and disconnect keep the entry and its
                    // SID for a later unlock or connect. The search returns the entry keyed by
                    // sessionId, which ValidateSessionDictionary has just shown to exist.
                    var kvp = _sessionDictionary.First(kvp => kvp.Key.Equals(sessionId));
                    _sessionDictionary.TryRemove(kvp.Key, out _);
                }

            }
            catch (Exception x)
            {
                // Wrapped with the inner exception and not caught in OnSessionChange, so the
                // failure ends that session-change task.
                throw new NotificationPluginException("DiscoverSessionLogout failed: " + x.Message, x);
            }
            finally
            {
                _lock.Release();
                _log.Info("DiscoverSessionLogout unlock");
            }
        }

        /// <summary>
        /// Never throws: a failed lookup and a blank result both come back as null, and the login
        /// path treats null as nothing to do.
        /// </summary>
        private async Task<string> GetSidForSessionIdOrNullAsync(uint sessionId)
        {
            string sid = null;
            try
            {
                _log.Info($"GetSidForSessionIdOrNullAsync started");
                // Hands the session id, the SID function, a 10-second span and a count of 3 to
                // RetryOperation.Retry. When called from DiscoverSessionLoginAsync, this runs
                // while the semaphore is held.
                sid = await RetryOperation.Retry(sessionId, GetSidForSessionIdFunc, TimeSpan.FromSeconds(RetryTimeSpan), 3).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(sid))
                {
                    _log.Info("GetSidForSessionIdOrNullAsync failed with null sid.");
                    sid = null;
                }

                _log.Info("GetSidForSessionIdOrNullAsync successfully completed with sid: " + sid);

            }
            catch (Exception x)
            {
                var msg = "GetSidForSessionIdOrNullAsync failed: " + x.Message;
                _log.Error(x, msg);
            }

            return sid;
        }

        /// <summary>
        /// Disposes the session's timer and clears the reference, so StartTimer, which only creates
        /// a timer when none is set, can arm a fresh one. An unknown session id, or a session with
        /// no timer, changes nothing.
        /// </summary>
        private void StopTimer(uint sessionId)
        {
            _log.Info("StopTimer started");
            if (!ValidateSessionDictionary(sessionId))
            {
                return;
            }

            // The double indexing relies on callers holding the semaphore; entries are removed
            // only in DiscoverSessionLogout, which also holds it.
            _sessionDictionary[sessionId].NotificationTimer?.Dispose();
            _log.Info($"Timer disposed for sessionId :{sessionId}.");
            _sessionDictionary[sessionId].NotificationTimer = null;
            _log.Info($"Timer set to null for sessionId :{sessionId}.");
        }

        private bool ValidateSessionDictionary(uint sessionId)
        {
            // The guard used before each indexer access; indexing a ConcurrentDictionary with a
            // missing key throws KeyNotFoundException.
            return !_sessionDictionary.IsEmpty && _sessionDictionary.ContainsKey(sessionId);
        }

        private async Task DiscoverSessionLoginAsync(uint sessionId)
        {
            // Checked here as well because the quiet-period handler calls this method directly,
            // without going through OnSessionChange.
            if (!_oobeDetection.IsQuietPeriodComplete())
            {
                _log.Info("DiscoverSessionLoginAsync Oobe QuitePeriod is not complete yet");
                return;
            }

            // Waited on before the try, so a cancelled wait throws without releasing the
            // semaphore.
            await _lock.WaitAsync(_cancellationToken);
            _log.Info("DiscoverSessionLoginAsync lock");
            try
            {
                _log.Info("DiscoverSessionLoginAsync started.");

                // The SID must resolve even when the session already has an entry; a null result
                // ends discovery for this event with nothing changed.
                var sid = await GetSidForSessionIdOrNullAsync(sessionId).ConfigureAwait(false);
                _log.Info("DiscoverSessionLoginAsync sid  generated : " + sid + ".");

                if (string.IsNullOrWhiteSpace(sid))
                {
                    return;
                }

                // Adds an entry only when none exists. An entry left by an earlier logon, unlock
                // or connect keeps its stored SID and timer, and that stored SID, not the one just
                // resolved, drives the rest of this method.
                if (!ValidateSessionDictionary(sessionId))
                {
                    // The ask time starts at DateTime's default; it is overwritten below from the
                    // persisted record before any timer reads it.
                    _sessionDictionary.TryAdd(sessionId, new DiscoveryNotificationSessionDetail()
                    {
                        Sid = sid,
                        NotificationAskTime = default(DateTime)
                    });
                }

                _log.Info($"{nameof(DiscoverSessionLoginAsync)} " +
                          $"{nameof(_sessionDictionary)} created with count: {_sessionDictionary.Count} for sessionId : {sessionId}");
                var userSid = _sessionDictionary[sessionId].Sid;
                _log.Info("DiscoverSessionLoginAsync sid  generated : " + userSid + ".");

                if (string.IsNullOrWhiteSpace(userSid))
                {
                    return;
                }

                // Loads the persisted record, creating one the first time a SID is seen. A new
                // record has count 0, an empty notification id and an ask time equal to its
                // creation moment, so a first logon normally raises the notification at once.
                var discoveryInfo = await FetchDiscoveryNotificationUserDetail(userSid).ConfigureAwait(false);
                // Two asks have already been made, so any running timer is stopped and nothing
                // more happens for this user.
                if (CheckNotificationAskReached(discoveryInfo, NotificationLimit))
                {
                    StopTimer(sessionId);
                    return;
                }
                _log.Info($"{nameof(DiscoverSessionLoginAsync)} discoveryInfo details obtained with OpenedThickClient: {discoveryInfo.OpenedThickClient}.");

                // The user has already opened the product client, so no notification is raised and
                // no new timer is armed.
                if (discoveryInfo.OpenedThickClient)
                {
                    return;
                }

                _log.Info($"{nameof(DiscoverSessionLoginAsync)} discoveryInfo details obtained with NotificationAskTime: {discoveryInfo.NextNotificationAskTime}.");
                var nextNotificationAskTime = discoveryInfo.NextNotificationAskTime;
                // Copies the persisted ask time into the session entry, where CheckTimerStatus
                // compares it with the clock on every tick.
                _sessionDictionary[sessionId].NotificationAskTime = nextNotificationAskTime;
                var timeExpired = IsNotificationExpired(nextNotificationAskTime);

                // Arms the timer for the time remaining, or raises the notification now if the ask
                // time has passed.
                await TriggerNotification(timeExpired, sessionId, userSid, discoveryInfo, nextNotificationAskTime).ConfigureAwait(false);
            }
            catch (Exception x)
            {
                // Wrapped and rethrown. When this method runs through Task.Run from an event or
                // quiet-period handler, those handlers do not await the task.
                throw new NotificationPluginException("DiscoverSessionLoginAsync failed: " + x.Message, x);
            }
            finally
            {
                _lock.Release();
                _log.Info("DiscoverSessionLoginAsync unlock");
            }
        }

        /// <summary>
        /// An inclusive comparison. With the limit of 2, counts of 2 and above count as reached;
        /// with 1, used for the button choice, any count of 1 or more does.
        /// </summary>
        private static bool CheckNotificationAskReached(DiscoveryNotificationUserDetail userDetail, int notificationAskCount)
        {
            return userDetail.NotificationAskCount >= notificationAskCount;
        }

        private async Task<DiscoveryNotificationUserDetail> FetchDiscoveryNotificationUserDetail(string sid)
        {
            _log.Info("FetchDiscoveryNotificationUserDetail started.");
            DiscoveryNotificationUserDetail discoveryDetails = null;

            try
            {
                var userDetailExists = await CheckUserDetailsExistsAsync(sid);

                if (userDetailExists)
                {
                    _log.Info("UserDetail exist for the passed in sid key : " + sid);
                    discoveryDetails = await _discoveryNotificationDetailsStorage.GetUserDetailAsync(sid).ConfigureAwait(false);
                }

                // Covers both a missing record and a key whose record reads back null: a default
                // record is written and then read again.
                if (!userDetailExists || discoveryDetails == null)
                {
                    await AddDiscoveryNotificationUserDetail(sid).ConfigureAwait(false);

                    discoveryDetails = await _discoveryNotificationDetailsStorage.GetUserDetailAsync(sid).ConfigureAwait(false);
                    _log.Info("FetchDiscoveryNotificationUserDetail discoveryDetails reobtained for sid : " + sid + ".");

                    if (discoveryDetails == null)
                    {
                        // A record that still cannot be read after it was added is treated as an
                        // error, not replaced with an in-memory default.
                        throw new InvalidOperationException("DiscoveryNotificationCache is null for Sid : " + sid);
                    }
                }
            }
            catch (Exception x)
            {
                var msg = "FetchDiscoveryNotificationUserDetail failed: " + x.Message;
                // Every failure here, storage exceptions included, is rewrapped as
                // InvalidOperationException with the original as the inner exception, and none of
                // them is logged in this method.
                throw new InvalidOperationException("Error on fetching DiscoveryNotificationCache - " + msg, x);
            }

            return discoveryDetails;
        }

        private async Task<bool> CheckUserDetailsExistsAsync(string sid)
        {
            _log.Info($"Invoked {nameof(CheckUserDetailsExistsAsync)}");
            _log.Info("Validating sid");
            // Runs before the try, so a blank SID throws directly instead of being wrapped as
            // NotificationPluginException; FetchDiscoveryNotificationUserDetail rewraps it either
            // way.
            Requires.NotNullOrWhiteSpace(sid, nameof(sid));
            try
            {
                return await _discoveryNotificationDetailsStorage.UserDetailExistsAsync(sid);
            }
            catch (Exception x)
            {
                var msg = "CheckUserDetailsExistsAsync failed: " + x.Message;
                _log.Error(x, msg);
                throw new NotificationPluginException(msg, x);
            }
        }

        private async Task AddDiscoveryNotificationUserDetail(string sid)
        {
            // The default record's ask time is now in UTC, so IsNotificationExpired finds it due,
            // and its count of 0 selects the Remind Me Later button set.
            var notificationCache = new DiscoveryNotificationUserDetail
            {
                NextNotificationAskTime = DateTime.UtcNow,
                NotificationId = Guid.Empty,
                OpenedThickClient = false,
                NotificationAskCount = 0
            };
            _log.Info("AddDiscoveryNotificationUserDetail discoveryNotificationCache generated.");

            await _discoveryNotificationDetailsStorage.AddUserDetailAsync(sid, notificationCache).ConfigureAwait(false);
            _log.Info("AddDiscoveryNotificationUserDetail DiscoveryNotificationDetailsStorage AddAsync called successfully for sid : " + sid + ".");
        }

        /// <summary>
        /// Creates the session's timer only when none is present, so callers stop the old timer
        /// first whenever the due time changes. A session without an entry, or a zero span, leaves
        /// everything unchanged.
        /// </summary>
        private void StartTimer(uint sessionId, TimeSpan timeToExpire)
        {
            _log.Info("StartTimer started.");
            if (!ValidateSessionDictionary(sessionId))
            {
                return;
            }

            // A span of exactly zero ticks arms nothing.
            if (timeToExpire.Ticks == default)
            {
                return;
            }

            _log.Info($"sessionId :{sessionId} will Expires in {timeToExpire.TotalSeconds} seconds.");
            var discoveryNotificationSIDDetails = _sessionDictionary[sessionId];
            // The timer receives the session id as its state, a due time of zero so the first tick
            // comes at once, and the span's whole seconds as its period argument. For example,
            // 86399.7 seconds is passed as 86399. Early ticks are ignored by CheckTimerStatus.
            discoveryNotificationSIDDetails.NotificationTimer ??= new System.Threading.Timer(CheckTimerStatus, sessionId, default,
                (int) timeToExpire.TotalSeconds);

            _log.Info($"Timer triggered for sessionId :{sessionId} with Next NotificationTime : {_sessionDictionary[sessionId].NotificationAskTime}.");
        }

        /// <summary>
        /// Runs on a timer thread without taking the semaphore. Each tick compares the clock with
        /// the session's stored ask time. For example, with an ask time of 10:00 UTC, a tick at
        /// 09:59 returns, and a tick at 10:00:01 disposes and clears the timer so no further ticks
        /// arrive, then passes the work to OnTimerElapsed, which does take the lock.
        /// </summary>
        private void CheckTimerStatus(object sender)
        {
            if (sender == null)
            {
                _log.Info("CheckTimerStatus - sender null");
                return;
            }

            // The state is the boxed uint given in StartTimer, so this unboxing cast matches its
            // type.
            var sessionId = (uint) sender;
            if (!ValidateSessionDictionary(sessionId))
            {
                return;
            }

            if (DateTime.UtcNow < _sessionDictionary[sessionId].NotificationAskTime)
            {
                return;
            }

            _log.Info($"{nameof(CheckTimerStatus)} Timer expired for sessionId :{sessionId}.");
            _sessionDictionary[sessionId].NotificationTimer?.Dispose();
            _sessionDictionary[sessionId].NotificationTimer = null;

            // The work that needs the lock runs on its own task, so the timer callback never
            // blocks on the semaphore.
            Task.Run(() => OnTimerElapsed(sessionId), _cancellationToken);
        }

        /// <summary>
        /// Repeats the logon checks using the SID stored at logon instead of a fresh lookup. The
        /// limit, the opened-client flag and the ask time are all read from storage again before
        /// any notification.
        /// </summary>
        private async Task OnTimerElapsed(uint sessionId)
        {
            _log.Info("OnTimerElapsed started.");

            await _lock.WaitAsync(_cancellationToken);
            _log.Info("OnTimerElapsed lock");
            _log.Info($"{nameof(OnTimerElapsed)} - sessionId : {sessionId}");
            try
            {
                // The session may have logged off between the tick and taking the lock; in that
                // case there is nothing to do.
                if (!ValidateSessionDictionary(sessionId))
                {
                    return;
                }

                var sid = _sessionDictionary[sessionId].Sid;
                _log.Info("OnTimerElapsed sid  generated : " + sid + ".");

                if (string.IsNullOrWhiteSpace(sid))
                {
                    return;
                }

                var discoveryInfo = await FetchDiscoveryNotificationUserDetail(sid).ConfigureAwait(false);

                if (CheckNotificationAskReached(discoveryInfo, NotificationLimit))
                {
                    StopTimer(sessionId);
                    return;
                }
                _log.Info($"{nameof(OnTimerElapsed)} discoveryInfo  details - OpenedThickClient : {discoveryInfo.OpenedThickClient}.");

                if (discoveryInfo.OpenedThickClient)
                {
                    return;
                }

                var nextNotificationAskTime = discoveryInfo.NextNotificationAskTime;
                _sessionDictionary[sessionId].NotificationAskTime = nextNotificationAskTime;
                var timeExpired = IsNotificationExpired(nextNotificationAskTime);

                await TriggerNotification(timeExpired, sessionId, sid, discoveryInfo, nextNotificationAskTime).ConfigureAwait(false);
            }
            catch (Exception x)
            {
                // Failures are logged and swallowed here; no caller awaits this task, so the log
                // is their only record.
                _log.Error(x, nameof(OnTimerElapsed));
            }

            finally
            {
                _lock.Release();
                _log.Info("NotificationActivated unlock");
            }
        }

        private async Task TriggerNotification(bool timeExpired, uint sessionId, string sid, DiscoveryNotificationUserDetail discoveryInfo,
            DateTime nextNotificationAskTime)
        {
            // Not yet due: the timer is restarted with the time left. For example, an ask time 6
            // hours ahead gives a 21600-second span.
            if (!timeExpired)
            {
                // Stopped first because StartTimer keeps an existing timer instead of replacing
                // it.
                StopTimer(sessionId);

                var timeToExpire = nextNotificationAskTime.Subtract(DateTime.UtcNow);
                _log.Info($"{nameof(TriggerNotification)} timeToExpire value : {timeToExpire}.");

                StartTimer(sessionId, timeToExpire);
            }
            else
            {
                // Due now: any timer is stopped before raising, and
                // RaiseNotificationForSupportedProducts decides whether a new one is armed.
                StopTimer(sessionId);
                _log.Info("TriggerNotification StopDiscoveryNotificationTimer called.");

                _log.Info(
                    $"{nameof(TriggerNotification)} RaiseNewNotification called with sid value : {sid} and discoveryInfo NotificationID: {discoveryInfo.NotificationId} and asktime :{discoveryInfo.NextNotificationAskTime} with thickclientopened : {discoveryInfo.OpenedThickClient}.");
                await RaiseNewNotification(sid, discoveryInfo, sessionId).ConfigureAwait(false);
            }
        }

        private bool IsNotificationExpired(DateTime nextNotificationAskTime)
        {
            // An ask time at or before now counts as expired; only a future ask time reaches the
            // comparison below.
            var timeExpired = true;
            if (nextNotificationAskTime > DateTime.UtcNow)
            {
                timeExpired = nextNotificationAskTime.Subtract(DateTime.UtcNow).Seconds >= ExpiryTimeInSeconds;
            }

            _log.Info($"{nameof(IsNotificationExpired)} timeExpired value : {timeExpired}.");
            return timeExpired;
        }

        private async Task RaiseNewNotification(string sid, DiscoveryNotificationUserDetail discoveryInfo, uint sessionId)
        {
            // Installed products are scanned in the order the protocol plugin returns them, and
            // only the first supported one is notified. If none is installed, nothing is raised
            // and the count is unchanged. Because TriggerNotification has already stopped the
            // timer, no timer then runs until the next session event.
            foreach (var product in await GetInstalledProducts())
            {
                var productName = product.DefaultApplicationName;
                // Products with no default application name are skipped instead of compared.
                if (string.IsNullOrEmpty(productName) ||
                    !SupportedProducts.Contains(productName, StringComparer.OrdinalIgnoreCase))
                {
                    continue;
                }

                await RaiseNotificationForSupportedProducts(sid, discoveryInfo, sessionId, product).ConfigureAwait(false);
                break;
            }
        }

        /// <summary>
        /// This method will raise Discovery Notification
        /// </summary>
        /// <param name="sid">sid</param>
        /// <param name="discoveryInfo">discoveryInfo</param>
        /// <param name="sessionId">sessionId</param>
        /// <param name="product">product information</param>
        private async Task RaiseNotificationForSupportedProducts(string sid, DiscoveryNotificationUserDetail discoveryInfo, uint sessionId,
            ProtocolInformation product)
        {
            _log.Info("RaiseNotificationForSupportedProducts started.");

            _log.Info("RaiseNotificationForSupportedProducts sid for NotificationBody : " + sid + ".");
            // Builds parameters for nine cultures, plus a separate en-US set used as the default
            // content. Each set repeats the system-info lookup and the URI build.
            var localizedNewNotificationWithButtonsParameters = await GetLocalizedParametrs(sid, discoveryInfo, product);
            var notificationContent = new LocaleNewNotificationWithButtonsParameters(
                await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("en-US"), discoveryInfo, product),
                localizedNewNotificationWithButtonsParameters);

            // Resolved before anything changes; throws InvalidOperationException when the
            // action-center service is unavailable, leaving the count untouched.
            var notificationRequest = GetNotificationRequest(sid);

            // One instant, now plus 24 hours, serves both as the notification's expiry and, if
            // another ask is allowed, as the next ask time.
            var timeToExpire = DateTime.UtcNow.AddSeconds(ExpiryTimeInSeconds);


            var notificationId = await notificationRequest.NewNotificationWithButtonsAsync(
                new Guid(PluginId),
                notificationContent,
                new NotificationDuration(timeToExpire, timeToExpire),
                sid, _cancellationToken);
            _log.Info($"{nameof(RaiseNotificationForSupportedProducts)} NewNotificationWithButtons called and response notificationId : {notificationId}.");

            _log.Info($"NewNotificationWithButtons created with {notificationId}");

            // Incremented in memory only after the service has returned an id, then persisted
            // below; a failed request leaves the stored count as it was.
            discoveryInfo.NotificationAskCount++;

            // The first write stores the new notification id and count, with an ask time of now.
            await UpdateNotificationCache(notificationId, DateTime.UtcNow, sessionId, sid, discoveryInfo).ConfigureAwait(false);

            StopTimer(sessionId);
            _log.Info("RaiseNotificationForSupportedProducts StopDiscoveryNotificationTimer called.");

            // Once the limit is reached, the record keeps the now ask time and no timer is armed,
            // and later logons stop at the limit check. For example, a count of 1 before this call
            // becomes 2 here and ends the asks.
            if (CheckNotificationAskReached(discoveryInfo, NotificationLimit))
            {
                return;
            }
            // Otherwise the record is written again with the ask time 24 hours out; for example, a
            // count of 0 becomes 1 and the next ask falls due a day later.
            await UpdateNotificationCache(notificationId, timeToExpire, sessionId, sid, discoveryInfo).ConfigureAwait(false);

            _log.Info($"{nameof(RaiseNotificationForSupportedProducts)} SetNotificationTimer called with next TimeToExpiry : {timeToExpire}.");

            // The span comes from a fresh clock reading, so it is slightly under 24 hours;
            // StartTimer then truncates it to whole seconds.
            StartTimer(sessionId, timeToExpire.Subtract(DateTime.UtcNow));
        }

        private async Task<Dictionary<System.Globalization.CultureInfo, NewNotificationWithButtonsParameters>> GetLocalizedParametrs(string sid, DiscoveryNotificationUserDetail discoveryInfo,
            ProtocolInformation product)
        {
            // Keys are culture objects for en-US, de, fr, es, ja, pt-BR, zh-Hant, zh-Hans and ko.
            // GenerateNotificationParameters is awaited for each one in turn, not concurrently.
            var localizedNewNotificationWithButtonsParameters = new Dictionary<System.Globalization.CultureInfo, NewNotificationWithButtonsParameters>
            {
                [new System.Globalization.CultureInfo("en-US")] =
                    await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("en-US"), discoveryInfo, product),
                [new System.Globalization.CultureInfo("de")] = await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("de"), discoveryInfo,
                    product),
                [new System.Globalization.CultureInfo("fr")] = await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("fr"), discoveryInfo,
                    product),
                [new System.Globalization.CultureInfo("es")] = await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("es"), discoveryInfo,
                    product),
                [new System.Globalization.CultureInfo("ja")] = await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("ja"), discoveryInfo,
                    product),
                [new System.Globalization.CultureInfo("pt-BR")] =
                    await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("pt-BR"), discoveryInfo, product),
                [new System.Globalization.CultureInfo("zh-Hant")] =
                    await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("zh-Hant"), discoveryInfo, product),
                [new System.Globalization.CultureInfo("zh-Hans")] =
                    await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("zh-Hans"), discoveryInfo, product),
                [new System.Globalization.CultureInfo("ko")] = await GenerateNotificationParameters(sid, new System.Globalization.CultureInfo("ko"), discoveryInfo,
                    product)
            };
            return localizedNewNotificationWithButtonsParameters;
        }

        private async Task UpdateNotificationCache(Guid notificationId, DateTime timeToExpire, uint sessionId, string sid, DiscoveryNotificationUserDetail discoveryInfo)
        {
            // A new record replaces the stored one: the flag and count come from discoveryInfo,
            // and the id and ask time come from the arguments.
            var notificationCache = new DiscoveryNotificationUserDetail
            {
                NextNotificationAskTime = timeToExpire,
                NotificationId = notificationId,
                OpenedThickClient = discoveryInfo.OpenedThickClient,
                NotificationAskCount = discoveryInfo.NotificationAskCount
            };
            _log.Info("UpdateNotificationCache NotificationCache generated.");

            // Keeps the session entry's ask time matched to the stored one, so CheckTimerStatus
            // compares against the same value. A session that has already been removed is simply
            // not updated.
            if (ValidateSessionDictionary(sessionId))
            {
                _sessionDictionary[sessionId].NotificationAskTime = timeToExpire;
            }

            await _discoveryNotificationDetailsStorage.UpdateUserDetailAsync(sid, notificationCache).ConfigureAwait(false);
            _log.Info("UpdateNotificationCache DiscoveryNotificationDetailsStorage.UpdateAsync called for Sid : " + sid);

            _log.Info($"{nameof(UpdateNotificationCache)} notificationCache updated for notificationId : {notificationCache.NotificationId} with NotificationAskTime : {notificationCache.NextNotificationAskTime}.");
        }

        private async Task<NewNotificationWithButtonsParameters> GenerateNotificationParameters(string sid, System.Globalization.CultureInfo cultureInfo,
            DiscoveryNotificationUserDetail discoveryInfo, ProtocolInformation product)
        {
            // Throws InvalidOperationException when the protocol plugin is unavailable, which
            // aborts the whole raise.
            var protocolURI = GetNotificationProtocolPlugin();
            var systemInfo = _systemInfoService.GetSystemInfo();

            _log.Info($"{nameof(GenerateNotificationParameters)} systemInfo generated : {systemInfo}.");
            var systemFamilyLocale = string.Empty;
            var localeNotificationHeading = string.Empty;
            var localeNotificationMyTorritixButton = string.Empty;

            // The system family string is used as a resource key. ResourceManager returns null
            // when there is no entry for it, and string.Format then inserts an empty string into
            // the heading.
            if (systemInfo != null && !string.IsNullOrWhiteSpace(systemInfo.SystemFamily))
            {
                systemFamilyLocale = _resourceManager.GetString(systemInfo.SystemFamily, cultureInfo);
                _log.Info("GenerateNotificationParameters systemFamilyLocale generated : " + systemFamilyLocale + ".");
            }

            var notificationHeading = _resourceManager.GetString("Discovery_Notification_Heading", cultureInfo);
            if (!string.IsNullOrWhiteSpace(notificationHeading))
            {
                // The heading resource is a format string; its placeholder receives the localized
                // family name.
                localeNotificationHeading = string.Format(notificationHeading, systemFamilyLocale);
            }
            _log.Info("GenerateNotificationParameters NotificationHeading generated : " + localeNotificationHeading + ".");

            var notificationButton1 = _resourceManager.GetString("Discovery_Notification_Button1", cultureInfo);
            if (!string.IsNullOrWhiteSpace(notificationButton1))
            {
                localeNotificationMyTorritixButton = notificationButton1;
            }
            _log.Info("GenerateNotificationParameters NotificationButton1 generated : " + localeNotificationMyTorritixButton + ".");

            // The open-product button URI comes from the protocol plugin for the chosen product;
            // new Uri throws if the value is not an absolute URI.
            var protocolURIAction = await protocolURI.BuildProtocolURI(new ProtocolParameters(default), product);
            // Button set for an early ask: Remind Me Later, carrying the SID under
            // RemindMeLaterArguments so NotificationActivated can find the session, plus a button
            // that opens the product URI.
            var notificationParameter = new NewNotificationWithButtonsParameters(
                new BodyParameters(localeNotificationHeading,
                    _resourceManager.GetString("Discovery_Notification_SubHeading", cultureInfo)),
                new List<ButtonParameters>()
                {
                    new ButtonParameters(_resourceManager.GetString("Discovery_Notification_Button2", cultureInfo), RemindMeLater
                        , new Dictionary<string, string>
                        {
                            {RemindMeLaterArguments, sid }
                        }),
                    new ButtonParameters(localeNotificationMyTorritixButton, new Uri(protocolURIAction))
                });
            // Once the record shows one ask made, the set is rebuilt with Close in place of Remind
            // Me Later. The count is read before RaiseNotificationForSupportedProducts increments
            // it, so a count of 0 gives Remind Me Later and 1 gives Close on what is the last
            // allowed ask.
            if (CheckNotificationAskReached(discoveryInfo, CurrentNotificationAskCount))
            {
                notificationParameter = new NewNotificationWithButtonsParameters(
                    new BodyParameters(localeNotificationHeading,
                        _resourceManager.GetString("Discovery_Notification_SubHeading", cultureInfo)),
                    new List<ButtonParameters>()
                    {
                        new ButtonParameters(_resourceManager.GetString(Close, cultureInfo), Close),
                        new ButtonParameters(localeNotificationMyTorritixButton, new Uri(protocolURIAction))
                    });
            }
            return notificationParameter;
        }

        /// <summary>
        /// This method will set notification after RemindMeLater Activation
        /// </summary>
        /// <param name="discoveryNotificationSIDDetails">discoveryNotificationSIDDetails</param>
        /// <param name="sid">sid</param>
        private async Task SetNextNotification(KeyValuePair<uint, DiscoveryNotificationSessionDetail> discoveryNotificationSIDDetails, string sid)
        {
            // A session removed since the lookup counts as an error and surfaces through
            // NotificationActivated's catch.
            if (!ValidateSessionDictionary(discoveryNotificationSIDDetails.Key))
            {
                throw new InvalidOperationException("SetNextNotification Timer is null or has Invalid sessionId.");
            }

            // Checks the caller's UserAction.Sid here, not the SID stored in the session entry.
            if (string.IsNullOrWhiteSpace(sid))
            {
                return;
            }

            // Sets the next ask to now plus 24 hours, both in the session entry and in the stored
            // record, then arms the timer. If the stored record is missing, the in-memory time and
            // timer are still set, and OnTimerElapsed will later create a default record that is
            // due at once.
            var timeToExpire = DateTime.UtcNow.AddSeconds(ExpiryTimeInSeconds);

            _sessionDictionary[discoveryNotificationSIDDetails.Key].NotificationAskTime = timeToExpire;
            _log.Info($"{nameof(SetNextNotification)} called with timeToExpire value : {timeToExpire}.");
            var discoveryDetails = await _discoveryNotificationDetailsStorage.GetUserDetailAsync(sid).ConfigureAwait(false);

            if (discoveryDetails != null)
            {
                discoveryDetails.NextNotificationAskTime = timeToExpire;
                _log.Info($"{nameof(SetNextNotification)} discoveryDetails NotificationAskTime set to : {timeToExpire}");

                await _discoveryNotificationDetailsStorage.UpdateUserDetailAsync(sid, discoveryDetails).ConfigureAwait(false);
                _log.Info($"{nameof(SetNextNotification)} DiscoveryNotificationDetailsStorage.UpdateAsync called for Sid : {sid} with NotificationId : {discoveryDetails.NotificationId} NotificationAskTime : {discoveryDetails.NextNotificationAskTime}");
            }

            // NotificationActivated has already stopped the old timer, so StartTimer creates a new
            // one here rather than keeping the old one.
            StartTimer(discoveryNotificationSIDDetails.Key, timeToExpire.Subtract(DateTime.UtcNow));
        }

        /// <summary>
        /// This method will set thick client boolean
        /// </summary>
        /// <param name="sid">sid</param>
        /// <param name="isOpened">isOpened</param>
        /// <param name="cancellationToken">cancellationToken</param>
        private async Task<ValueTask> SetThickClientOpened(string sid, bool isOpened, CancellationToken cancellationToken)
        {
            _log.Info("SetThickClientOpened started");

            // Creates the record if it is missing, so opening the client before any notification
            // still records the flag and blocks future asks.
            var discoveryDetails = await FetchDiscoveryNotificationUserDetail(sid).ConfigureAwait(false);
            _log.Info($"{nameof(SetThickClientOpened)} discoveryInfo details obtained with OpenedThickClient: {discoveryDetails.OpenedThickClient}.");

            discoveryDetails.OpenedThickClient = isOpened;
            _log.Info($"{nameof(SetThickClientOpened)} discoveryDetails OpenedThickClient set to : {isOpened}");

            // The flag is persisted before the removal attempt, so asks stay off even if the
            // removal fails.
            await _discoveryNotificationDetailsStorage.UpdateUserDetailAsync(sid, discoveryDetails).ConfigureAwait(false);
            _log.Info("SetThickClientOpened DiscoveryNotificationDetailsStorage.UpdateAsync called for Sid : " + sid);

            // An empty id means no notification was recorded for this SID, or it has already been
            // removed.
            if (discoveryDetails.NotificationId == Guid.Empty)
            {
                _log.Info("Notification to remove does not exist for Sid : " + sid);
                return default(ValueTask);
            }

            await GetNotificationRequest(sid).RemoveNotificationAsync(new Guid(PluginId),
                discoveryDetails.NotificationId, sid, cancellationToken).ConfigureAwait(false);
            _log.Info("SetThickClientOpened RemoveNotification called ");

            // Cleared and saved again after removal, so a repeated ThickClientOpened does not try
            // to remove the same notification twice.
            discoveryDetails.NotificationId = Guid.Empty;

            await _discoveryNotificationDetailsStorage.UpdateUserDetailAsync(sid, discoveryDetails).ConfigureAwait(false);
            return default(ValueTask);
        }

        /// <summary> Get action center notification plugin. </summary>
        /// <param name="sid">sid</param>
        /// <returns>ActionCenterNotificationPlugin</returns>
        private INotificationRequest GetNotificationRequest(string sid)
        {
            // This GUID matches the first PluginRequires dependency on the class.
            var actionCenterNotificationPlugin = ActionCenterNotificationRequest.Invoke(new Guid("{796becec-fd5a-450e-87e7-fad20cf2ea12}"));
            if (actionCenterNotificationPlugin == null)
            {
                throw new InvalidOperationException("Action Center Notification not available for the Sid - " + sid + ".");
            }

            return actionCenterNotificationPlugin;
        }

        /// <summary> Get Notification protocol plugin. </summary>
        /// <returns>INotificationProtocolURI</returns>
        private INotificationProtocolURI GetNotificationProtocolPlugin()
        {
            var notificationProtocol = NotificationProtocolPluginFunc.Invoke();
            if (notificationProtocol == null)
            {
                throw new InvalidOperationException("Notification protocol plugin not available.");
            }

            return notificationProtocol;
        }

        /// <summary> Get installed products. </summary>
        /// <returns> List of installed products </returns>
        private async Task<List<ProtocolInformation>> GetInstalledProducts()
        {
            // The protocol plugin is asked again on every call; the product list is not cached.
            var notificationProtocol = GetNotificationProtocolPlugin();
            return await notificationProtocol.GetInstalledProtocolURIs();
        }

        private void OobeDetection_QuietPeriodCompleted(object sender, EventArgs e)
        {
            // Takes the currently active user session from the platform, so only that one session
            // is considered when the quiet period ends; other sessions wait for their next session
            // event.
            var activeUserSessionId = Platform.Instance.GetActiveUserSessionId();
            _log.Info($"{nameof(OobeDetection_QuietPeriodCompleted)} Received QuietPeriodCompleted event");
            if (activeUserSessionId == DefaultSession || activeUserSessionId == uint.MaxValue)
            {
                var msg = $"{nameof(OobeDetection_QuietPeriodCompleted)} SessionId - {activeUserSessionId} is invalid";
                _log.Error(msg);
                return;
            }
            _log.Info($"{nameof(OobeDetection_QuietPeriodCompleted)}: Invoking DiscoverSessionLoginAsync..");
            // Runs on the thread pool, because DiscoverSessionLoginAsync waits on the semaphore
            // and on the SID lookup.
            Task.Run(() => DiscoverSessionLoginAsync(activeUserSessionId), _cancellationToken);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _lock.Dispose();
                _log.Info("Dispose _lock Disposed.");
                // Cancelling the token ends pending semaphore waits that use it and keeps queued
                // Task.Run work from starting.
                CancellationTokenSource.Cancel();
                CancellationTokenSource.Dispose();
                _agent.UnregisterForEvent(EventSessionChange, OnSessionChangeEvent);
                _oobeDetection.QuietPeriodCompleted -= OobeDetection_QuietPeriodCompleted;
                _log.Info("Dispose UnregisterForEvent called.");
            }

            // Set even when disposing is false, so a second call returns early.
            _disposed = true;
        }
    }
}
