/*
 * Runs as a Windows-only agent plugin that accepts notification requests from other plugins and
 * hands them out, one at a time, to per-user queues keyed by user SID. Each New, Update or Remove
 * request validates its input, builds an operation and passes it to AddNotificationOperationAsync.
 * That method stores the operation in the operation cache, puts it on one SID's queue (or on every
 * queue when the sid is null or blank), launches the systray application and raises
 * NewNotificationOperation. The systray side pulls work with GetNextNotificationOperationAsync,
 * which creates the SID's queue on first use from the cache's unsent operations, returns nothing
 * to unsubscribed users and localizes the result; user actions and acknowledgements flow back into
 * both caches. Most public entry points serialize on one SemaphoreSlim, and request methods fail
 * until RestoreFromStorageAsyncIfNeeded has set IsRunning.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using Microsoft;
using Newtonsoft.Json;
using NGA.Manager.Interfaces;
using System.Runtime.Versioning;

namespace NGA.NotificationPlugin
{
    /// <summary>
    /// The id and version here repeat the PluginId and PluginVersion constants reported by
    /// GetAgentPluginInfo, so they must be changed together. INotificationRequest is published to
    /// other plugins and INotificationSystray to unelevated callers; the plugin id named in
    /// PluginRequires must be present at version 1.0.0 for this plugin to load after the core
    /// group.
    /// </summary>
    [Plugin("{796becec-fd5a-450e-87e7-fad20cf2ea12}", "MyTorritix Notification Plugin", PluginOrderGroupType.AfterCore, Version = "1.0.0")]
    [Descriptor(Description = PluginDescription)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]

    [PublishedInterface(new[] { typeof(INotificationRequest) })]
    [PublishedUnelevatedInterface(new[] { typeof(INotificationSystray) })]

    [PluginRequires(Id = "{3FE599CB-CD16-44B3-B690-181A50F4582E}", Version = "1.0.0")]

    [SupportedOSPlatform("windows")]
    public sealed class NotificationPlugin : IAgentPlugin, INotificationRequest, INotificationSystray, IStopSession,
                                             IDrainResponseCache, IRestoreFromStorage, IDisposable
    {
        // Log Id
        private const string LogId = "NotiPgn";

        // Plugin Info
        private const string PluginName = "MyTorritix Notification Plugin";
        // Also reported as the plugin API version in GetAgentPluginInfo, so raising it changes
        // both values.
        private const string PluginVersion = "1.0.0";
        // Parsed with new Guid in GetAgentPluginInfo, so it must stay a valid GUID string; it must
        // also match the literal in the Plugin attribute.
        private const string PluginId = "{796becec-fd5a-450e-87e7-fad20cf2ea12}";
        // Used both as the Descriptor attribute text and as the description returned by
        // GetAgentPluginInfo.
        private const string PluginDescription = "Action Center Notification";

        // Publisher Info
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://vendor.example";
        private const string PublisherSupport = "Contact DCF Team.";

        // Checked by ThrowIfNotRunning at the start of every request method. It takes its first
        // value from the parameters object, becomes true after a successful restore, and becomes
        // false in OnStopPlugin.
        private bool IsRunning { get; set; }
        // Stays true until the first RestoreFromStorageAsyncIfNeeded call finishes, whether that
        // call succeeded or threw. Every later restore call returns false at once.
        private bool IsFirst { get; set; } = true;

        // Kept so that Dispose can dispose it; the log, caches, queues, storage and preference
        // lookups and systray launcher below are all copied from it in the constructor.
        private INotificationPluginParameters NotificationPluginParameters { get; }
        private IAgent Agent { get; }
        private ILog Log { get; }
        // Receives user actions and operation results keyed by the plugin id that owns each
        // notification. DrainResponseCacheAsync runs its queues for all plugin ids.
        private IResponseCache ResponseCache { get; }
        // Holds every operation that was added. It is restored from storage, pruned of expired
        // entries, and is the source of unsent operations whenever a user session queue is
        // rebuilt.
        private IOperationCache OperationCache { get; }

        // Cancelled in OnStopPlugin. Its token bounds the lock waits in StopSession,
        // DrainResponseCacheAsync and RestoreFromStorageAsyncIfNeeded, and is passed along with
        // fire-and-forget event dispatch.
        private CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();
        // Captured once in the constructor. After OnStopPlugin cancels the source, any wait that
        // uses this token throws OperationCanceledException at once instead of blocking.
        private CancellationToken CancellationToken { get; }

        // Per-SID queues of pending operations. UserCount is the number of queues, and
        // AddNotificationOperationAsync only raises the event when it is above zero.
        private OperationQueueBySid OperationQueueBySid { get; }

        // Created once and held in a get-only property, so the delegate removed in OnStopPlugin
        // has the same target as the one registered in OnStartPlugin.
        private SessionChangeEventHandler SessionChangeEventHandler { get; }
        // Same instance for both the add in OnStartPlugin and the remove in OnStopPlugin; it also
        // receives the INotificationResponse plugins that were already running at start.
        private PluginsStartedStoppedEventHandler PluginsStartedStoppedEventHandler { get; }
        // Count of one gives mutual exclusion that works across await. SemaphoreSlim is not
        // reentrant, so a method holding it must never call another public method here that also
        // waits on it; the private helpers marked as needing the lock rely on their caller holding
        // it.
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        // Resolved on each call rather than at construction, so a storage plugin that loads later
        // is still found; a null result makes the restore fail.
        private Func<ISecureDataStorageAsync> GetStoragePluginFunc { get; }
        // Resolved on each preference check; a null result is treated as "subscribed".
        private Func<IPreference> GetPreferencePluginFunc { get; }
        private ISystrayLauncher SystrayLauncher { get; }

        // Agent-facing constructor; builds the default parameters object, tagged with LogId, and
        // hands off to the internal constructor.
        public NotificationPlugin(IAgent agent)
            : this(agent, new NotificationPluginParameters(agent, LogId))
        {

        }

        // Copies every dependency out of param and builds the two event handlers. Nothing is
        // registered or started here; that happens in OnStartPlugin and
        // RestoreFromStorageAsyncIfNeeded.
        internal NotificationPlugin(IAgent agent, INotificationPluginParameters param)
        {
            NotificationPluginParameters = param;

            Agent = agent;
            Log = param.Log;
            OperationCache = param.OperationCache;
            OperationQueueBySid = param.OperationQueueBySid;
            OperationCache = param.OperationCache;
            ResponseCache = param.ResponseCache;
            IsRunning = param.IsRunning;
            GetStoragePluginFunc = param.GetStoragePluginFunc;

            CancellationToken = CancellationTokenSource.Token;

            // The handler receives this plugin instance for two of its arguments, along with the
            // log.
            PluginsStartedStoppedEventHandler = new PluginsStartedStoppedEventHandler(param.Log, this, this);
            // The session handler gets the SID lookup function from the parameters, so
            // session-change events can be tied to the same SID keys used by the queues.
            SessionChangeEventHandler= new SessionChangeEventHandler(this, param.Log, param.GetSidForSessionIdFunc);
            GetPreferencePluginFunc = param.GetPreferencePluginFunc;
            SystrayLauncher = param.SystrayLauncher;
        }
        
        // Builds a new info object on each call from the constants; it does not take the lock.
        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginApiVersion = PluginVersion,
                PluginDescription = PluginDescription,
            };
        }

        // Subscribes to the session-change event and to the plugin manager's start and stop
        // events, then picks up response plugins that are already running. Exceptions are logged
        // and swallowed, so a failure partway through leaves the earlier subscriptions in place
        // and the agent sees a normal return.
        public void OnStartPlugin()
        {
            Log.Info("OnStartPlugin started");
            try
            {
                Agent.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", SessionChangeEventHandler.OnSessionChangeEvent);
                ((IPluginManagerExposer)Agent).PluginManager.PluginsStarted += PluginsStartedStoppedEventHandler.OnPluginsStarted;
                ((IPluginManagerExposer)Agent).PluginManager.PluginsStopped += PluginsStartedStoppedEventHandler.OnPluginsStopped;
                // Needed because PluginsStarted only reports plugins that start later;
                // INotificationResponse plugins loaded before this point are found here by a
                // direct search.
                RequestRequiredPluginTypes();
            }
            catch (Exception e)
            {
                var message = "OnStartPlugin failed: " + e.Message;
                Log.Error(e, message);
            }
        }

        // Waits for the lock so that no request is mid-flight, then shuts down. The wait uses the
        // plugin token before it is cancelled, so a second call throws OperationCanceledException
        // from that wait, outside the try block.
        public void OnStopPlugin()
        {
            Log.Info("OnStopPlugin started");
            _lock.Wait(CancellationToken);            
            Log.Trace("OnStopPlugin lock");
            try
            {
                // Cancelling first makes the token-bound waits in StopSession,
                // DrainResponseCacheAsync and RestoreFromStorageAsyncIfNeeded fail immediately.
                // Request methods wait on the caller's token instead, so they still get the lock
                // later but then stop at ThrowIfNotRunning.
                CancellationTokenSource.Cancel();
                IsRunning = false;
                Agent.UnregisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", SessionChangeEventHandler.OnSessionChangeEvent);
                ((IPluginManagerExposer)Agent).PluginManager.PluginsStarted -= PluginsStartedStoppedEventHandler.OnPluginsStarted;
                ((IPluginManagerExposer)Agent).PluginManager.PluginsStopped -= PluginsStartedStoppedEventHandler.OnPluginsStopped;
            }
            catch (Exception e)
            {
                var message = "OnStopPlugin failed: " + e.Message;
                Log.Error(e, message);
            }
            finally
            {
                _lock.Release();
                Log.Trace("OnStopPlugin unlock");
            }
        }

        // Raised only through InvokeEventAsync, always with args constructed from true, after a
        // restore and after an operation is added while at least one user queue exists.
        public event EventHandler<NewNotificationOperationEventArgs> NewNotificationOperation;

        // Returns the next operation for one user, localized to the given culture. It returns null
        // when the user has unsubscribed or nothing is pending. A blank sid throws before the lock
        // is taken. Every later failure is logged and rethrown as a NotificationPluginException
        // with a fixed message, so callers never see the original exception type.
        public async Task<NotificationOperation> GetNextNotificationOperationAsync(string sid, CultureInfo locale, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(sid))
            {
                throw new NotificationPluginException("GetNextNotificationOperationAsync failed, since user Sid is Null or empty");
            }
            Log.Info("GetNextNotificationOperationAsync started with sid: " + sid);
            // Checking before waiting avoids queuing on the lock for a request that is already
            // cancelled.
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("GetNextNotificationOperationAsync lock");
            try
            {
                ThrowIfNotRunning();
                // Checked again after the lock is acquired, because the caller may have cancelled
                // while this request was waiting behind another one.
                cancellationToken.ThrowIfCancellationRequested();
                var operation = await GetNextNotificationOperationForSidAsync(sid);
                operation = GetLocaleNotificationOperation(operation, locale);
                // The null-conditional keeps the log line valid when there is no operation; it
                // then logs an empty id.
                Log.Info($"{nameof(GetNextNotificationOperationAsync)}: Returned {operation?.NotificationParameters.NotificationId}");
                // The as-cast yields null for any operation whose runtime type is not
                // NotificationOperation.
                return operation as NotificationOperation;
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(GetNextNotificationOperationAsync) + " failed");
                throw new NotificationPluginException(nameof(GetNextNotificationOperationAsync) + " failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("GetNextNotificationOperationAsync unlock");
            }
        }

        // Records a user's response to a notification twice: in the operation cache under the
        // user's Sid, and in the response cache under the owning PluginId, which is what
        // DrainResponseCacheAsync later runs.
        public async Task NotificationActivatedAsync(UserAction userAction, CancellationToken cancellationToken)
        {
            Log.Info("NotificationActivatedAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NotificationActivatedAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                // Validated inside the try block, so a null argument reaches the caller as
                // NotificationPluginException rather than ArgumentNullException.
                Requires.NotNull(userAction, nameof(userAction));
                Log.Trace("NotificationActivatedAsync Sid is " + userAction.Sid);
                // The operation cache is written first; if it throws, the response cache is left
                // untouched.
                await OperationCache.AddUserActionAsync(userAction.Sid, userAction);
                await ResponseCache.AddUserActionAsync(userAction.PluginId, userAction);
            }
            catch (Exception e)
            {
                Log.Error(e, "NotificationActivatedAsync failed");
                throw new NotificationPluginException("NotificationActivatedAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NotificationActivatedAsync unlock");
            }
        }

        // Records an operation result with the same two-cache pattern as
        // NotificationActivatedAsync: first under the user's Sid in the operation cache, then
        // under the PluginId in the response cache.
        public async Task NotificationOperationAcknowledgedAsync(OperationResult operationResult, CancellationToken cancellationToken)
        {
            Log.Info("NotificationOperationAcknowledgedAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NotificationOperationAcknowledgedAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(operationResult, nameof(operationResult));
                Log.Trace("NotificationOperationAcknowledgedAsync Sid is " + operationResult.Sid);
                await OperationCache.AddOperationResultAsync(operationResult.Sid, operationResult);
                await ResponseCache.AddOperationResultAsync(operationResult.PluginId, operationResult);
            }
            catch (Exception e)
            {
                var message = $"{nameof(NotificationOperationAcknowledgedAsync)} failed, notificationId:{operationResult.NotificationId}";
                Log.Error(e, message);
                throw new NotificationPluginException(message);
            }
            finally
            {
                _lock.Release();
                Log.Trace("NotificationOperationAcknowledgedAsync unlock");
            }
        }

        // The ForAllSids variants do not take the lock themselves. They pass a null sid to the
        // per-SID method, which takes the lock once, and AddNotificationOperationAsync treats null
        // as "every user queue".
        public async Task<Guid> NewNotificationForAllSidsAsync(
            Guid pluginId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewNotificationAsync(pluginId, localeBodyParameters, notificationDuration, null, cancellationToken);
        }

        // Creates a plain notification and returns its newly generated id, which the caller needs
        // for later update and remove requests. For example, pluginId Guid.Empty fails
        // RequiresNonEmptyGuid with an ArgumentException, which comes back as
        // "NewNotificationAsync failed".
        public async Task<Guid> NewNotificationAsync(
            Guid pluginId, LocaleBodyParameters localeBodyParameters, NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewNotificationAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewNotificationAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeBodyParameters, nameof(localeBodyParameters));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                // The id is generated only after validation passes, so rejected requests never
                // produce one.
                var notificationId = Guid.NewGuid();
                // Both the default and the localized parameter sets are stored. The choice between
                // them is made per request in GetLocaleNotificationOperation, using the locale the
                // systray side passes in.
                var operation = new NotificationOperationInternal(
                    new NotificationParameters(pluginId, notificationId, sid),
                        localeBodyParameters.DefaultParameters,
                        notificationDuration,
                        localeBodyParameters.LocalizedParameters);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewNotificationAsync failed");
                throw new NotificationPluginException("NewNotificationAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewNotificationAsync unlock");
            }
        }

        // Broadcast form of NewNotificationWithButtonsAsync, with a null sid.
        public async Task<Guid> NewNotificationWithButtonsForAllSidsAsync(Guid pluginId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters,
            NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewNotificationWithButtonsAsync(pluginId, localeNewNotificationWithButtonsParameters, notificationDuration, null, cancellationToken);
        }

        // Same validation, id generation and queuing as NewNotificationAsync; only the parameter
        // type carried in the operation differs.
        public async Task<Guid> NewNotificationWithButtonsAsync(Guid pluginId, LocaleNewNotificationWithButtonsParameters localeNewNotificationWithButtonsParameters,
            NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewNotificationWithButtonsAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewNotificationWithButtonsAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeNewNotificationWithButtonsParameters, nameof(localeNewNotificationWithButtonsParameters));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var notificationId = Guid.NewGuid();
                var operation = new NotificationOperationInternal(
                        new NotificationParameters(pluginId, notificationId, sid),
                        localeNewNotificationWithButtonsParameters.DefaultParameters,
                        notificationDuration,
                        localeNewNotificationWithButtonsParameters.LocalizedParameters);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewNotificationWithButtonsAsync failed");
                throw new NotificationPluginException("NewNotificationWithButtonsAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewNotificationWithButtonsAsync unlock");
            }
        }

        // Broadcast form of NewProgressBarNotificationAsync, with a null sid.
        public async Task<Guid> NewProgressBarNotificationForAllSidsAsync(Guid pluginId, LocaleNewProgressBarParameters localeNewProgressBarParameters,
            NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewProgressBarNotificationAsync(pluginId, localeNewProgressBarParameters, notificationDuration, null, cancellationToken);
        }

        // Creates a progress bar notification and returns its new id; later
        // UpdateProgressBarNotificationAsync calls must pass that id back.
        public async Task<Guid> NewProgressBarNotificationAsync(Guid pluginId, LocaleNewProgressBarParameters localeNewProgressBarParameters,
            NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewProgressBarNotificationAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewProgressBarNotificationAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeNewProgressBarParameters, nameof(localeNewProgressBarParameters));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var notificationId = Guid.NewGuid();
                var operation = new NotificationOperationInternal(
                        new NotificationParameters(pluginId, notificationId, sid),
                        localeNewProgressBarParameters.DefaultParameters,
                        notificationDuration,
                        localeNewProgressBarParameters.LocalizedParameters);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewProgressBarNotificationAsync failed");
                throw new NotificationPluginException("NewProgressBarNotificationAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewProgressBarNotificationAsync unlock");
            }
        }

        // Broadcast form of NewProgressBarNotificationWithButtonsAsync, with a null sid.
        public async Task<Guid> NewProgressBarNotificationWithButtonsForAllSidsAsync(Guid pluginId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters,
            NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewProgressBarNotificationWithButtonsAsync(pluginId,
                localeNewProgressBarWithButtonsParameters, notificationDuration, null, cancellationToken);
        }

        // Same flow as NewProgressBarNotificationAsync, with the button-carrying parameter type.
        public async Task<Guid> NewProgressBarNotificationWithButtonsAsync(Guid pluginId, LocaleNewProgressBarWithButtonsParameters localeNewProgressBarWithButtonsParameters,
            NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewProgressBarNotificationWithButtonsAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewProgressBarNotificationWithButtonsAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeNewProgressBarWithButtonsParameters, nameof(localeNewProgressBarWithButtonsParameters));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var notificationId = Guid.NewGuid();
                var operation = new NotificationOperationInternal(
                        new NotificationParameters(pluginId, notificationId, sid),
                        localeNewProgressBarWithButtonsParameters.DefaultParameters,
                        notificationDuration,
                        localeNewProgressBarWithButtonsParameters.LocalizedParameters);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewProgressBarNotificationWithButtonsAsync failed");
                throw new NotificationPluginException("NewProgressBarNotificationWithButtonsAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewProgressBarNotificationWithButtonsAsync unlock");
            }
        }

        // Broadcast form of UpdateProgressBarNotificationAsync, with a null sid.
        public async Task UpdateProgressBarNotificationForAllSidsAsync(Guid pluginId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters,
            CancellationToken cancellationToken)
        {
            await UpdateProgressBarNotificationAsync(pluginId, notificationId, localeUpdateProgressBarParameters, null, cancellationToken);
        }

        // Queues an update for an existing notification, so no new id is generated. Only pluginId
        // is checked against Guid.Empty; notificationId is passed through as given.
        public async Task UpdateProgressBarNotificationAsync(Guid pluginId, Guid notificationId, LocaleUpdateProgressBarParameters localeUpdateProgressBarParameters,
            string sid, CancellationToken cancellationToken)
        {
            Log.Info("UpdateProgressBarNotificationAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("UpdateProgressBarNotificationAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeUpdateProgressBarParameters, nameof(localeUpdateProgressBarParameters));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                // This constructor overload takes no duration, so an update carries only the ids
                // and the new default and localized parameters.
                var operation = new NotificationOperationInternal(
                        new NotificationParameters(pluginId, notificationId, sid),
                        localeUpdateProgressBarParameters.DefaultParameters,
                        localeUpdateProgressBarParameters.LocalizedParameters);
                await AddNotificationOperationAsync(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "UpdateProgressBarNotificationAsync failed");
                throw new NotificationPluginException("UpdateProgressBarNotificationAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("UpdateProgressBarNotificationAsync unlock");
            }
        }

        // Broadcast form of NewNotificationFromMetaDataAsync, with a null sid.
        public async Task<Guid> NewNotificationFromMetaDataForAllSidsAsync(Guid pluginId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData,
            NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewNotificationFromMetaDataAsync(pluginId, localeNewNotificationFromMetaData, notificationDuration, null, cancellationToken);
        }

        // Creates a notification described by an XML payload plus bind values, each in a default
        // and a localized form, and returns its new id.
        public async Task<Guid> NewNotificationFromMetaDataAsync(Guid pluginId, LocaleNewNotificationFromMetaData localeNewNotificationFromMetaData,
            NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewNotificationFromMetaDataAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewNotificationFromMetaDataAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeNewNotificationFromMetaData, nameof(localeNewNotificationFromMetaData));                
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var notificationId = Guid.NewGuid();
                // The payloads and bind values are passed in default, localized order, matching
                // how the other New methods pass their parameter sets.
                var operation = new NotificationOperationInternal(
                    new NotificationParameters(pluginId, notificationId, sid),
                        localeNewNotificationFromMetaData.DefaultXmlPayload,
                        notificationDuration,
                        localeNewNotificationFromMetaData.LocalizedXmlPayload,
                        localeNewNotificationFromMetaData.DefaultBindValues,
                        localeNewNotificationFromMetaData.LocalizedBindValues);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewNotificationFromMetaDataAsync failed");
                throw new NotificationPluginException("NewNotificationFromMetaDataAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewNotificationFromMetaDataAsync unlock");
            }
        }
        // Broadcast form of UpdateNotificationFromMetaDataAsync, with a null sid.
        public async Task UpdateNotificationFromMetaDataForAllSidsAsync(Guid pluginId, Guid notificationId,
            LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, CancellationToken cancellationToken)
        {
            await UpdateNotificationFromMetaDataAsync(pluginId, notificationId, localeUpdateNotificationFromMetaData, null, cancellationToken);
        }

        // Queues new bind values for an existing metadata notification; the XML payload is not
        // resent.
        public async Task UpdateNotificationFromMetaDataAsync(Guid pluginId, Guid notificationId,
            LocaleUpdateNotificationFromMetaData localeUpdateNotificationFromMetaData, string sid, CancellationToken cancellationToken)
        {
            Log.Info("UpdateNotificationFromMetaDataAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("UpdateNotificationFromMetaDataAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(localeUpdateNotificationFromMetaData, nameof(localeUpdateNotificationFromMetaData));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var operation = new NotificationOperationInternal(
                        new NotificationParameters(pluginId, notificationId, sid),
                        localeUpdateNotificationFromMetaData.DefaultBindValues,
                        localeUpdateNotificationFromMetaData.LocalizedBindValues);
                await AddNotificationOperationAsync(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "UpdateNotificationFromMetaDataAsync failed");
                throw new NotificationPluginException("UpdateNotificationFromMetaDataAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("UpdateNotificationFromMetaDataAsync unlock");
            }
        }

        // Broadcast form of NewCustomNotificationAsync, with a null sid.
        public async Task<Guid> NewCustomNotificationForAllSidsAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification,
            NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewCustomNotificationAsync(pluginId, sysTrayPluginId, customNotification, notificationDuration, null, cancellationToken);
        }

        // Queues a caller-built notification string addressed to a systray plugin id, typed as
        // CustomNotification. Both plugin ids must be non-empty.
        public async Task<Guid> NewCustomNotificationAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification,
            NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewCustomNotificationAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewCustomNotificationAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                // Creating rejects an empty string, while the update methods only reject null.
                Requires.NotNullOrEmpty(customNotification, nameof(customNotification));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                RequiresNonEmptyGuid(sysTrayPluginId, nameof(sysTrayPluginId));
                var notificationId = Guid.NewGuid();
                var operation = new NotificationOperation(
                        new NotificationParameters(pluginId, notificationId, sid),
                        sysTrayPluginId,
                        customNotification,
                        notificationDuration,
                        NotificationType.CustomNotification);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewCustomNotificationAsync failed");
                throw new NotificationPluginException("NewCustomNotificationAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewCustomNotificationAsync unlock");
            }
        }

        // Broadcast form of UpdateCustomNotificationAsync, with a null sid.
        public async Task UpdateCustomNotificationForAllSidsAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification,
            CancellationToken cancellationToken)
        {
            await UpdateCustomNotificationAsync(pluginId, notificationId, sysTrayPluginId, customNotification, null, cancellationToken);
        }

        // Reuses the caller's notificationId and sends no duration; the operation type stays
        // CustomNotification.
        public async Task UpdateCustomNotificationAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification,
            string sid, CancellationToken cancellationToken)
        {
            Log.Info("UpdateCustomNotificationAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("UpdateCustomNotificationAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(customNotification, nameof(customNotification));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                RequiresNonEmptyGuid(sysTrayPluginId, nameof(sysTrayPluginId));
                var operation = new NotificationOperation(
                        new NotificationParameters(pluginId, notificationId, sid),
                        sysTrayPluginId,
                        customNotification,
                        NotificationType.CustomNotification);
                await AddNotificationOperationAsync(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "UpdateCustomNotificationAsync failed");
                throw new NotificationPluginException("UpdateCustomNotificationAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("UpdateCustomNotificationAsync unlock");
            }
        }

        // Broadcast form of RemoveNotificationAsync, with a null sid.
        public async Task RemoveNotificationForAllSidsAsync(Guid pluginId, Guid notificationId, CancellationToken cancellationToken)
        {
            await RemoveNotificationAsync(pluginId, notificationId, null, cancellationToken);
        }

        // A removal is itself queued as an operation that carries only the ids and a type. It
        // takes the same cache, queue, launch and event path as additions.
        public async Task RemoveNotificationAsync(Guid pluginId, Guid notificationId, string sid, CancellationToken cancellationToken)
        {
            Log.Info("RemoveNotificationAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("RemoveNotificationAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var operation = new NotificationOperation(
                        new NotificationParameters(pluginId, notificationId, sid), NotificationType.CustomNotification);
                await AddNotificationOperationAsync(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "RemoveNotificationAsync failed");
                throw new NotificationPluginException("RemoveNotificationAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("RemoveNotificationAsync unlock");
            }
        }

        // Broadcast form of NewCustomPopupAsync, with a null sid.
        public async Task<Guid> NewCustomPopupForAllSidsAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification,
            NotificationDuration notificationDuration, CancellationToken cancellationToken)
        {
            return await NewCustomPopupAsync(pluginId, sysTrayPluginId, customNotification, notificationDuration, null, cancellationToken);
        }

        // Same as NewCustomNotificationAsync, except that the operation type is Popup.
        public async Task<Guid> NewCustomPopupAsync(Guid pluginId, Guid sysTrayPluginId, string customNotification,
            NotificationDuration notificationDuration, string sid, CancellationToken cancellationToken)
        {
            Log.Info("NewCustomPopupAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("NewCustomPopupAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNullOrEmpty(customNotification, nameof(customNotification));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                RequiresNonEmptyGuid(sysTrayPluginId, nameof(sysTrayPluginId));
                var notificationId = Guid.NewGuid();
                var operation = new NotificationOperation(
                        new NotificationParameters(pluginId, notificationId, sid),
                        sysTrayPluginId,
                        customNotification,
                        notificationDuration,
                        NotificationType.Popup);
                await AddNotificationOperationAsync(operation);
                return notificationId;
            }
            catch (Exception e)
            {
                Log.Error(e, "NewCustomPopupAsync failed");
                throw new NotificationPluginException("NewCustomPopupAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("NewCustomPopupAsync unlock");
            }
        }

        // Broadcast form of UpdateCustomPopupAsync, with a null sid.
        public async Task UpdateCustomPopupForAllSidsAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification,
            CancellationToken cancellationToken)
        {
            await UpdateCustomPopupAsync(pluginId, notificationId, sysTrayPluginId, customNotification, null, cancellationToken);
        }

        // Popup counterpart of UpdateCustomNotificationAsync; the existing id is reused and no
        // duration is sent.
        public async Task UpdateCustomPopupAsync(Guid pluginId, Guid notificationId, Guid sysTrayPluginId, string customNotification,
            string sid, CancellationToken cancellationToken)
        {
            Log.Info("UpdateCustomPopupAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            Log.Trace("UpdateCustomPopupAsync lock");
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                Requires.NotNull(customNotification, nameof(customNotification));
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                RequiresNonEmptyGuid(sysTrayPluginId, nameof(sysTrayPluginId));
                var operation = new NotificationOperation(
                        new NotificationParameters(pluginId, notificationId, sid),
                        sysTrayPluginId,
                        customNotification,
                        NotificationType.Popup);
                await AddNotificationOperationAsync(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "UpdateCustomPopupAsync failed");
                throw new NotificationPluginException("UpdateCustomPopupAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("UpdateCustomPopupAsync unlock");
            }
        }

        // Broadcast form of RemoveCustomPopupAsync, with a null sid.
        public async Task RemoveCustomPopupForAllSidsAsync(Guid pluginId, Guid notificationId, CancellationToken cancellationToken)
        {
            await RemoveCustomPopupAsync(pluginId, notificationId, null, cancellationToken);
        }

        // Queues a Popup-typed removal through the same path as the other requests.
        public async Task RemoveCustomPopupAsync(Guid pluginId, Guid notificationId, string sid, CancellationToken cancellationToken)
        {
            Log.Info("RemoveCustomPopupAsync started");
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            try
            {
                ThrowIfNotRunning();
                cancellationToken.ThrowIfCancellationRequested();
                RequiresNonEmptyGuid(pluginId, nameof(pluginId));
                var operation = new NotificationOperation(
                        new NotificationParameters(pluginId, notificationId, sid), NotificationType.Popup);
                await AddNotificationOperationAsync(operation);
            }
            catch (Exception e)
            {
                Log.Error(e, "RemoveCustomPopupAsync failed");
                throw new NotificationPluginException("RemoveCustomPopupAsync failed");
            }
            finally
            {
                _lock.Release();
            }
        }
        
        // Drops the SID's queue when the user's session ends. Its operations stay in
        // OperationCache, so if the same SID asks again, StartSessionAsync rebuilds the queue from
        // the unsent ones. Exceptions are not wrapped here, and after OnStopPlugin the wait throws
        // OperationCanceledException.
        public void StopSession(string sid)
        {
            Log.Info("StopSession start");
            _lock.Wait(CancellationToken);            
            Log.Trace("StopSession lock");
            try
            {
                Log.Trace($"StopSession: session for User Sid {sid} stopped");
                OperationQueueBySid.RemoveOperationQueue(sid);
            }
            finally
            {
                _lock.Release();
                Log.Trace("StopSession unlock");
            }
        }

        // Runs the response cache's queues for every plugin id under the lock. It does not check
        // IsRunning, so it also works before a restore has happened.
        public async Task DrainResponseCacheAsync()
        {
            Log.Info("DrainResponseCacheAsync started");
            await _lock.WaitAsync(CancellationToken);
            Log.Trace("DrainResponseCacheAsync lock");
            try
            {
                await ResponseCache.RunQueuesForAllPluginIdsAsync();
            }
            catch (Exception e)
            {
                Log.Error(e, "DrainResponseCacheAsync failed");
                throw new NotificationPluginException("DrainResponseCacheAsync failed");
            }
            finally
            {
                _lock.Release();
                Log.Trace("DrainResponseCacheAsync unlock");
            }
        }

        // Restores both caches once, then marks the plugin running and raises the event so that
        // connected users pull their work. For example, if the first call finds no storage plugin,
        // it throws a wrapped SecureStorageNotInitializedException; a second call returns false
        // without retrying, because IsFirst was already cleared.
        public async Task<bool> RestoreFromStorageAsyncIfNeeded()
        {
            Log.Info("RestoreFromStorageAsyncIfNeeded started");
            await _lock.WaitAsync(CancellationToken);
            Log.Trace("RestoreFromStorageAsyncIfNeeded lock");
            try
            {
                // Returning from inside the try block still runs the finally block, so the lock is
                // released on this path too.
                if (!IsFirst) { return false; }

                if (GetStoragePluginFunc.Invoke() == null)
                {
                    throw new SecureStorageNotInitializedException();
                }
                // The operation cache is restored before the response cache; if either throws,
                // IsRunning stays unchanged.
                await OperationCache.RestoreFromStorageAsync();
                await ResponseCache.RestoreFromStorageAsync();
                IsRunning = true;
                // Raised even when no user queue exists yet, unlike AddNotificationOperationAsync,
                // which checks UserCount first.
                InvokeEventAsync(new NewNotificationOperationEventArgs(true));
                return true;
            }
            catch (Exception e)
            {
                var message = "RestoreFromStorageAsyncIfNeeded failed: " + e.Message;
                Log.Error(e, message);
                throw new NotificationPluginException(message);
            }
            finally
            {
                if (IsFirst)
                {
                    IsFirst = false;
                }
                _lock.Release();
                Log.Trace("RestoreFromStorageAsyncIfNeeded unlock");
            }
        }

        // Throws ArgumentException for Guid.Empty; every caller runs it inside its try block, so
        // the caller receives that method's NotificationPluginException instead.
        private static void RequiresNonEmptyGuid(Guid guid, string name)
        {
            if (guid == Guid.Empty)
            {
                throw new ArgumentException(name + " should not be empty");
            }
        }

        // This method needs to be called under plugin lock.
        private async Task StartSessionAsync(string sid)
        {
            // Rebuilds the SID's queue from scratch: the old queue is discarded, a new one is
            // added, expired notifications are pruned from the cache, and the cache's unsent
            // operations for the SID are copied in. Calling it again is how
            // GetNextNotificationOperationForSidAsync gets rid of an expired entry at the head of
            // the queue.
            Log.Info($"StartSessionAsync: started with {nameof(sid)} {sid}");

            // Push operations from cache to this user session.
            OperationQueueBySid.RemoveOperationQueue(sid);
            OperationQueueBySid.AddNewOperationQueue(sid);
            // Pruning runs before the unsent operations are read, so anything it removes from the
            // cache is not queued.
            await OperationCache.RemoveExpiredNotificationsAsync();
            var operationsForSid = OperationQueueBySid.GetOperationQueue(sid);
            foreach (var operation in OperationCache.GetUnsentOperations(sid))
            {
                operationsForSid.Add(operation);
            }
        }

        private void RequestRequiredPluginTypes()
        {
            Log.Info($"RequestRequiredPluginTypes started");
            // Searches all plugins, not only started ones, for INotificationResponse
            // implementations, so that responders loaded before this plugin started are registered
            // too.
            var plugins = ((IPluginManagerExposer)Agent).PluginManager.FindPluginsByType(typeof(INotificationResponse), PluginResolution.AllPlugins);
            PluginsStartedStoppedEventHandler.AddAlreadyStartedResponses(plugins);
        }

        // This method needs to be called under plugin lock.
        private async Task AddNotificationOperationAsync(INotificationOperation notificationOperation)
        {
            // Writes to the cache first so that the operation survives queue rebuilds, then routes
            // it: a null or blank Sid goes to every existing queue, any other Sid goes to that
            // queue only. With no queues at all, the operation waits in the cache until a session
            // starts.
            Log.Info($"AddNotificationOperationAsync started");
            await OperationCache.AddAsync(notificationOperation);
            if (string.IsNullOrWhiteSpace(notificationOperation.NotificationParameters.Sid))
            {
                OperationQueueBySid.AddToAllOperationQueues(notificationOperation);
            }
            else
            {
                OperationQueueBySid.AddToOperationQueueBySid(notificationOperation.NotificationParameters.Sid, notificationOperation);
            }

            // Awaited under the lock on every add. If it throws, the operation is already cached
            // and queued, but no event is raised and the caller receives a
            // NotificationPluginException.
            await SystrayLauncher.LaunchAsync();//Launch systray Application

            // The event is raised only when at least one user queue exists to receive the
            // operation.
            if (OperationQueueBySid.UserCount > 0)
            {
                InvokeEventAsync(new NewNotificationOperationEventArgs(true));
            }
        }

        // This method needs to be called under plugin lock.
        private async Task<INotificationOperation> GetNextNotificationOperationForSidAsync(string sid)
        {
            // Returns null for unsubscribed users before any queue is touched, so their pending
            // operations stay cached. Otherwise it creates the queue on first use and takes the
            // next operation. If that is an expired new operation, it rebuilds the session and
            // returns whatever comes next, which may be null.
            Log.Info("GetNextNotificationOperationForSidAsync Started, User Sid : " + sid);
            if (await IsNotificationsUnSubscribed(sid))
            {
                Log.Info("User Sid : " + sid + " has unsubscribed for Notifications");
                return null;// We do not want to send anything, since the user has unsubscribed
            }
            if (!OperationQueueBySid.Contains(sid))
            {
                await StartSessionAsync(sid);
            }
            var operation = OperationQueueBySid.GetOperationQueue(sid).GetNext();
            if (operation != null && operation.IsExpiredNewOperation())
            {
                Log.Trace("GetNextNotificationOperationForSidAsync expired operation");
                // Restart the session to remove the expired operation.
                await StartSessionAsync(sid);
                operation = OperationQueueBySid.GetOperationQueue(sid).GetNext();// Return the next operation
            }

            return operation;
        }

        // Returns true only when the user's stored preference deserializes and has
        // ReceiveNotifications false. For example, stored JSON of {"ReceiveNotifications":false}
        // yields true. A missing preference plugin, a missing preference, JSON that deserializes
        // to null, or any exception all yield false, so such users keep receiving notifications.
        private async Task<bool> IsNotificationsUnSubscribed(string sid)
        {
            bool isUnsubscribed = false;
            Guid preferenceId = new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}");
            try
            {
                IPreference prefPlugin = GetPreferencePluginFunc.Invoke();

                if (prefPlugin == null)
                {
                    Log?.Error("IsNotificationsUnSubscribed failed:  Preference plugin not found");
                    return isUnsubscribed;
                }
                // The plugin is cast to IPreferenceUnelevated for each call; if it does not
                // implement that interface, the cast throws and the catch below returns false.
                if (!await ((IPreferenceUnelevated)prefPlugin).UserPreferenceExistAsync(sid, preferenceId))
                {
                    Log?.Trace("IsNotificationsUnSubscribed Notification Preference data doesn't exist");
                    return isUnsubscribed;
                }

                NotificationPreference notificationPref =
                    JsonConvert.DeserializeObject<NotificationPreference>(await ((IPreferenceUnelevated)prefPlugin).GetUserPreferenceAsync(sid, preferenceId));
                if (notificationPref != null)
                {
                    isUnsubscribed = !notificationPref.ReceiveNotifications;
                }
            }
            catch (Exception ex)
            {
                var message = "IsNotificationsUnSubscribed failed: " + ex.Message;
                Log?.Error(ex, message);
            }
            return isUnsubscribed;
        }

        // Returns null and operations whose NotificationSourceType is outside
        // LocaleHelper.LocaleSupportedOperations unchanged. Any other operation is cast to
        // NotificationOperationInternal and localized for the given culture; a failed cast throws
        // into the caller's catch block.
        private INotificationOperation GetLocaleNotificationOperation(INotificationOperation operation, CultureInfo locale)
        {
            Log.Info($"GetLocaleNotificationOperation started");
            if (operation == null || !LocaleHelper.LocaleSupportedOperations.Contains(operation.NotificationSourceType))
            {
                return operation;
            }

            operation = LocaleHelper.GetLocalizedNotification((NotificationOperationInternal)operation, locale, Log);
            return operation;
        }

        // Gives every request method one shared gate; the InvalidOperationException it throws is
        // logged and rewrapped by the caller.
        private void ThrowIfNotRunning()
        {
            Log.Info($"ThrowIfNotRunning started");
            if (!IsRunning)
            {
                throw new InvalidOperationException("NotificationPlugin is not running.");
            }
        }

        // Copies the delegate to a local first, so a handler removed between the null check and
        // the call cannot cause a NullReferenceException. Dispatch goes through the
        // AsyncFireAndForget extension with the plugin token and log, and this method does not
        // wait for the handlers.
        private void InvokeEventAsync(NewNotificationOperationEventArgs args)
        {
            Log.Info($"InvokeEventAsync started");
            var handler = NewNotificationOperation;
            handler?.AsyncFireAndForget(this, args, CancellationToken, Log);
        }
        // Disposes the parameters object, the token source and then the lock. It does not
        // unregister events or clear IsRunning; that is OnStopPlugin's job. Any later call that
        // waits on the lock or cancels the token source throws ObjectDisposedException.
        public void Dispose()
        {
            Log.Info("Dispose started");
            NotificationPluginParameters.Dispose();
            CancellationTokenSource.Dispose();
            Log.Trace($"Dispose complete");
            _lock.Dispose();
        }
    }
}
