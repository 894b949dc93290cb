using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Ipc.EventedDcfIpc;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.PluginInterfaces;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Common.Utilities;
using Torritix.GalveVex.Common.Utilities.Extensions;
using Torritix.GalveVex.Common.Utilities.Logging;
using Torritix.GalveVex.Instrumentation.CollectionManager.Interfaces;
using Torritix.GalveVex.Metadata;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;
using Torritix.GalveVex.Sdk.Metadata;
using Google.Protobuf;
using Newtonsoft.Json;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Exceptions;

#pragma warning disable CA1031

namespace Torritix.GalveVex.Transmission;

[PluginRequires(
    Id = "{a7036587-de7b-46a5-a946-647c1916408d}",
    Version = "2.1.9.7434",
    AllowDynamicResolving = true)]
[PublishedInterface(typeof(ITransmissionManager))]
[DependencyKnownTypes(typeof(ICollectionManager), typeof(IDataManager))]
[DtpPublisher]
[DtpPlugin("{f92f513c-78cd-46ca-88a3-8dca12e24ae0}", "Transmission Manager Plugin", "Transmits DTP data")]
public partial class TransmissionManager : DebugExProperty, ITransmissionManager, IInitializationNotificationSupport, IAgentPlugin
{
    /// <summary>
    /// Name and Description feed both the plugin info reported to the agent and the log text, so
    /// changing them changes how this plugin is listed.
    /// </summary>
    private const string Name = "Transmission Manager Plugin";
    private const string LogId = "TransDataManager";
    private const string Description = "Transmits DTP data";

    private readonly IDtpLog _realLog;
    private readonly PrivilegedLog _privilegedLog;
    /// <summary>
    /// Chosen per access: when the current thread runs as the system user the plain log is used,
    /// otherwise the privileged wrapper around it.
    /// </summary>
    private IDtpLog _log =>
        UserImpersonator.GetCurrentUser().IsSystem ? _realLog : _privilegedLog;

    private bool _transmittersInitialized;

    /// <summary>
    /// Keyed by the transmitter kind, so at most one sender plugin can serve each kind; a second
    /// one is rejected in FindTransmitters.
    /// </summary>
    private readonly Dictionary<Transmitter, ITransmitter> _transmitters = new();

    /// <summary>
    /// Serializes transmitter initialization, which can be reached both from the dependency
    /// callback and from FindTransmitters.
    /// </summary>
    private readonly SemaphoreSlim _initSync = new SemaphoreSlim(1, 1);

    private readonly Torritix.Client.Framework.Common.AgentPluginInfo AgentPluginInfo = new()
    {
        PluginName = Name,
        PluginGuid = PluginInformation.Transmission.TransmissionManager.Guid,
        PluginVersion = "2.1.9.7434",
        PluginDescription = Description,
        PluginApiVersion = "2.1.9.7434",
        PluginEnabled = true
    };

    private readonly InitializationNotificationSupport _notificationSupport;
    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    /// <summary>
    /// Resolved on every access, so either of these can be null until the dependency has loaded;
    /// callers check before use or rely on initialization having completed.
    /// </summary>
    private ICollectionManager? _collectionManager => _pluginHelper.GetPlugin<ICollectionManager>();
    private IDataManager? _dataManager => _pluginHelper.GetPlugin<IDataManager>();

    private readonly PluginDependencyHelper _pluginHelper;

    // The app Id the TM uses to identify itself in requests to the CM
    private ClientAppId _appId = new("{11f16b1d-d979-490c-9f0b-a118d6b58017}");

    // Used to terminate processing when the OnStopPlugin is called.
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    // A thread-safe w/time-based queue of TransmissionData objects
    private ScheduledQueue<TransmissionDataUnit> _dataQueue = new ScheduledQueue<TransmissionDataUnit>();
    private readonly object _queueSync = new object();

    // A state-store of transmission state variables
    private readonly Dictionary<(ClientAppId,TransmissionId), TransmissionState> _currentTransmissionState = new();

    // Make sure we only deal with a single proxy at a time
    private readonly object _proxySync = new object();
    private IWebProxy? _currentProxy;

    private readonly SemaphoreSlim _offloadSem = new SemaphoreSlim(1, 1);

    private ITimeManager _timeManager = new TimeManager();
    private INetworkHelper _networkHelper = new NetworkHelper();

    private readonly TransmissionConfiguration _configuration = new TransmissionConfiguration();

    // An observer per client awaiting notifications
    private readonly Dictionary<ClientAppId, IObserver<TransmissionStatus>> _observers = new Dictionary<ClientAppId, IObserver<TransmissionStatus>>();

    #region Interface Implementations

    /// <summary>
    /// Constructs the TransmissionManager instance
    /// </summary>
    /// <param name="agent">The DCF agent</param>
    public TransmissionManager(IAgent agent)
    {
        _realLog = DtpLog.Create(LogId);
        _privilegedLog = new PrivilegedLog(_realLog);

        // All four conditions must hold before initialization is signalled: at least one
        // transmitter initialized, both dependencies present, and the queue monitor started.
        _notificationSupport = new InitializationNotificationSupport(
            this,
            _log,
            new Func<bool>[]
            {
                () => _transmitters.Any() && _transmittersInitialized,
                () => _collectionManager != null,
                () => _dataQueue != null && _dataQueue.IsStarted,
                () => _dataManager != null
            });

        _notificationSupport.InitializationStateNotification += (s, e) => InitializationStateNotification.SafeInvoke(s, e);

        _pluginHelper = new PluginDependencyHelper(agent, _log, new[] { typeof(ICollectionManager), typeof(IDataManager) }, e =>
        {
            // Only runs once both dependencies report complete; earlier state changes are ignored.
            if (e.CurrentState != InitializationState.InitializationComplete) return;
                // ReSharper disable once MethodSupportsCancellation
            TryInitializeTransmittersAsync(_cts.Token).Wait(_cts.Token);
                // ReSharper disable once MethodSupportsCancellation
            TryRestoreDataQueueAsync(_cts.Token).Wait(_cts.Token);
            try
            {
                _configuration.Initialize();

                _log.Info($"Starting data queue with interval: {_configuration.QueueInterval}!" );
                // The queue monitor starts only after the queue has been restored, so restored
                // items are in place before the first tick.
                _dataQueue.StartMonitor(_configuration.QueueInterval, CheckNetworkAsync, _timeManager);

                // Only a QueueInterval change restarts the monitor. Returning false keeps the
                // watch handle registered; a true result would remove it from the watch table.
                _configuration.RuntimeConfigurationChanged += name =>
                {
                    if (name == nameof(_configuration.QueueInterval))
                    {
                        // Restart the monitor with the new queue interval
                        _log.Info($"Stopping data queue temporarily...");
                        _dataQueue.Stop(_cts.Token);
                        _log.Info($"Restarting data queue with interval: {_configuration.QueueInterval}!");
                        _dataQueue.StartMonitor(_configuration.QueueInterval, CheckNetworkAsync, _timeManager);
                    }
                    return false;
                };
            }
            catch (Exception ex)
            {
                _log.Fatal($"Failed to initialize configuration and start the queue: {ex}");
            }

            // Initialization can complete from here or from FindTransmitters, whichever finishes
            // last; both check every condition before signalling.
            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        });

        // Registered in the constructor, before the monitor starts, so no due item can be raised
        // without a handler.
        _dataQueue.QueueItemAvailable += OnQueueItemAvailableAsync;

        // I don't know if it would be best to register for this notification or the OnLoaded notification of IAgentStartupSupport... it should be minimal either way.
        ((IPluginManagerExposer)Torritix.Client.Framework.Agent.AgentInstance.Current).PluginManager.PluginsStarted += (s, e) => { FindTransmitters(e.ChangedPlugins); };

        // Replaces the wrapper built earlier. The new one wraps whichever log _log picks at this
        // moment, so it may wrap the earlier privileged wrapper rather than the real log.
        _privilegedLog = new PrivilegedLog(_log);
    }

    /// <summary>
    /// Returns true when the check itself throws, so a broken network probe never blocks sending;
    /// the transmitters report the real failure instead.
    /// </summary>
    private async Task<bool> CheckNetworkAsync()
    {
        try
        {
            return await _networkHelper.IsNetworkAvailableAsync(_configuration.NetworkCheckStrategy);
        }
        catch (Exception ex)
        {
            _log.Warning(ex, "Failed to check the network. Passing the work to the transmitters");
        }

        return true;
    }

    /// <summary>
    /// Called with the bucket time the item was scheduled for; non-high items whose bucket hour is
    /// outside the allowed hours are rescheduled from now rather than sent.
    /// </summary>
    private async Task OnQueueItemAvailableAsync(DateTimeOffset actionTime, TransmissionDataUnit item)
    {
        try
        {
            // Make sure we aren't attempting to transmit disallowed times 
            if (((TransmissionData)item).Configuration.Priority != Priority.High &&
                !_configuration.AllowedUploadHours.Contains(actionTime.Hour))
            {
                await RequeueDataAsync(item, DateTimeOffset.UtcNow, _cts.Token);
                return;
            }

            // Clients with a routing entry go only to the matching transmitter; all other clients
            // go only to Astra. If no transmitter matches, the item stays popped and is not
            // requeued.
            var tasks = _transmitters
                .Where(kvp => _configuration.TransmitterRoutingConfiguration.TryGetValue(item.ClientInfo.ClientAppId, out var preferredTransmitter) ? kvp.Key.Equals(preferredTransmitter) : kvp.Key is Astra)
                .Select(kvp => TryTransmitAsync(kvp.Value, item, _cts.Token)).ToList();

            // Task.WhenAll on an empty list completes anyway; the fallback keeps the call uniform
            // when no transmitter matched.
            await Task.WhenAll(tasks.Any() ? tasks : new List<Task>{Task.CompletedTask});
        }
        catch (Exception ex)
        {
            _log.Warning($"Failed to transmit a data unit {item.Id}: {ex}");
        }
    }

    public Torritix.Client.Framework.Common.AgentPluginInfo GetAgentPluginInfo()
    {
        return AgentPluginInfo;
    }

    public void OnStartPlugin()
    {
    }

    /// <summary>
    /// Cancel must come before Dispose so that waits using the token observe the cancellation.
    /// </summary>
    public void OnStopPlugin()
    {
        _cts.Cancel();
        _cts.Dispose();
        _configuration.Dispose();
        _privilegedLog.Stop();
    }

    private void Log(Performance p, string timedData)
    {
        _log.Trace($"{timedData} took : {p.ExecutionTimeSpan:hh\\:mm\\:ss\\.fff}");
    }

    #region TransmitDataImpl

    /// <summary>
    /// Method allowing a client to request the TransmissionManager transmit the passed data in the background.
    /// </summary>
    /// <param name="data">The transmission data wrapper</param>
    /// <param name="ct">A cancellation token allowing the requestor to cancel the request</param>
    /// <returns>An identifier object, unique to this request, that can be passed to subsequent notification calls</returns>
    public async Task<TransmissionId> TransmitDataAsync(TransmissionData data, CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        _log.Trace($"{nameof(TransmitDataAsync)}: start queueing data...");

        var now = _timeManager.GetCurrentUtcTime();
        
        // High priority uses every bucket from the current slot onward; other priorities are
        // limited to the allowed upload hours.
        IEnumerable<DateTimeOffset> expectedTransmissionTimes = data.Configuration.Priority == Priority.High
            ? ComputeHighestPriorityBuckets(now)
            : ComputeLowPriorityBuckets(now);

        var dataUnit = new TransmissionDataUnit(data, GuidIdentifier<TransmissionId>.New(), DateTimeOffset.UtcNow);

        await WorkaroundTask(data);
        
        // Queueing comes before persistence so the stored action time is the bucket actually
        // chosen, which can be later than the first candidate when buckets are full.
        var inserted = AddToQueue(dataUnit, expectedTransmissionTimes);

        try
        {
            // Persist *after* inserting it in the queue in case that fails
            await _dataManager.PersistQueueItemAsync(inserted, dataUnit, ct);
        }
        catch (Exception ex)
        {
            // Undo the damage done in AddToQueue
            _dataQueue.RemoveWhere(d => d.Id == dataUnit.Id);

            _log.Error($"Failed to persist data queue item: {ex}");
            throw;
        }


        // With defaults of 100 and 25, reaching 100 queued items starts trimming the queue back
        // toward 25. The call is not awaited so the client is not held up.
        if (_dataQueue.Count() >= _configuration.HighWatermark)
        {
            OffloadDataFromQueueAsync();
        }

        // The status names the routed transmitter, or Astra when none is configured, to match the
        // routing used when sending.
        NotifyClient(dataUnit,
            _configuration.TransmitterRoutingConfiguration.TryGetValue(data.ClientInfo.ClientAppId, out var transmitter) ? transmitter : Transmitter.Astra,
            TransmissionState.Queued);

        return dataUnit.Id;

        static async Task WorkaroundTask(TransmissionData dataUnit)
        {
            await Task.Yield();
        }
    }

    #endregion
    #region Subscription and Monitoring

    /// <summary>
    /// Request from a client to subscribe to state change notifications from the TransmissionManager
    /// </summary>
    /// <param name="clientAppId"></param>
    /// <param name="observer"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task SubscribeForNotificationsAsync(
        ClientAppId clientAppId,
        IObserver<TransmissionStatus> observer,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // A second subscription from the same client replaces the first; only one observer per
        // client is kept.
        if (!_observers.TryAdd(clientAppId, observer))
        {
            _log.Warning($"Client is already subscribed - dropping old subscription");
            _observers.Remove(clientAppId);
            _observers.Add(clientAppId, observer);
        }

        await Task.Yield();
    }

    /// <summary>
    /// Request from a client to unsubscribe from state change notifications from the TransmissionManager
    /// </summary>
    /// <param name="clientAppId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task UnsubscribeForNotificationsAsync(
        ClientAppId clientAppId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // Unsubscribing a client that never subscribed is an error rather than a no-op.
        if (!_observers.ContainsKey(clientAppId))
        {
            throw new ArgumentException($"Cannot unsubscribe {clientAppId} that has not subscribed");
        }

        if (!_observers.Remove(clientAppId))
        {
            throw new InvalidOperationException($"Failed to remove {clientAppId} subscription");
        }

        await Task.Yield();
    }

    /// <summary>
    /// Request from a client to receive status data from the TransmissionManager about the current status of all
    /// transmissions it has queued, both completed and in-progress. This only returns the status data for currently
    /// active transmissions and can be called to add observers for transmissions that began before notification subscription.
    /// </summary>
    /// <param name="clientAppId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<IEnumerable<TransmissionStatus>> GetCurrentTransmissionStatusAsync(
        ClientAppId clientAppId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // The routed transmitter is looked up per client at query time, so a routing change also
        // changes the transmitter shown for past items.
        return _currentTransmissionState.Where(kvp => kvp.Key.Item1 == clientAppId).Select(kvp =>
        {
            var transmitter = _configuration.TransmitterRoutingConfiguration.TryGetValue(clientAppId, out var preferred)
                ? preferred
                : Transmitter.Astra;
            return new TransmissionStatus(kvp.Key.Item2, transmitter, kvp.Value);
        });
    }

    /// <summary>
    /// Request from a client to receive status data from the TransmissionManager about the current status
    /// of the transmission specified by TransmissionId
    /// </summary>
    /// <param name="clientAppId"></param>
    /// <param name="transmissionId"></param>
    /// <param name="ct"></param>
    /// <returns></returns>
    public async Task<TransmissionStatus> QueryCurrentTransmissionStatusAsync(
        ClientAppId clientAppId,
        TransmissionId transmissionId,
        CancellationToken ct)
    {
        await _notificationSupport.WaitForStartAsync(ct);

        // Only items that have had at least one notification have a state; anything else is
        // reported as unknown.
        if (!_currentTransmissionState.TryGetValue((clientAppId, transmissionId), out var state))
        {
            throw new ArgumentException($"Unknown transmissionId {transmissionId}");
        }

        var transmitter = _configuration.TransmitterRoutingConfiguration.TryGetValue(clientAppId, out var preferred)
            ? preferred
            : Transmitter.Astra;
        return new TransmissionStatus(transmissionId, transmitter, state);
    }
    #endregion
    #endregion


    /// <summary>
    /// async void because it runs as an event handler; every exception is caught here because none
    /// can reach a caller.
    /// </summary>
    private async void FindTransmitters(IReadOnlyCollection<IFrameworkPlugin> changedPlugins)
    {
        try
        {
            // A plugin must implement both interfaces; the IAgentPlugin cast is later used to get
            // its name for logging.
            var plugins = changedPlugins.Where(o => o is ITransmitter and IAgentPlugin);
            if (!plugins.Any()) return;

            _log.Info($"Found {plugins.Count()} transmitters");

            foreach (var o in plugins.Cast<ITransmitter>())
            {
                try
                {
                    _transmitters.Add(o.TransmitterSupport, o);
                }
                catch (ArgumentException ex)
                {
                    var errorMessage = $"More than one transmitter supporting {o.TransmitterSupport} is not allowed";
                    _log.Error(ex, errorMessage);
                }
            }

            await TryInitializeTransmittersAsync(_cts.Token);

            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception ex)
        {
            _log.Error($"An exception occurred while finding transmitters: {ex}");
        }
    }

    public ValueTask<InitializationState> GetCurrentInitializationStateAsync() =>
        _notificationSupport.GetCurrentInitializationStateAsync();

    private async Task<T> GetCollectedDataAsync<T>(CancellationToken ct) where T: class, IMessage<T>, IMetadataProvider<ICollectionDatatypeMetadata>, new()
    {
        var dataType = new T().Metadata.DatatypeId;
        var dataItem = (await _collectionManager!.CollectDatatypeUsingDefaultAgeAsync(_appId, dataType, ItemId.All, ct))?.FirstOrDefault();
        return dataItem?.SerializedBlob.Deserialize<T>() ?? throw new DtpException($"Failed to collect {typeof(T).Name}");
    }

    private async Task TryInitializeTransmittersAsync(CancellationToken ct)
    {
        using var _ = await _initSync.DisposableWaitAsync(ct);

        // Runs at most once. Transmitters found after the first successful run are not initialized
        // by this method.
        if (_transmittersInitialized || !_transmitters.Any() || _collectionManager == null)
        {
            return;
        }

        _log.Info($"Initializing {_transmitters.Count} transmitters");

        // Both system datatypes are fetched before any transmitter is initialized; if either
        // collection fails the exception leaves the flag unset so a later call can try again.
        var sysInfo = await GetCollectedDataAsync<global::Torritix.GalveVex.Datatypes.SystemInformation>(ct);
        var osInfo = await GetCollectedDataAsync<OperatingSystemInfo>(ct);


        foreach (var (_, transmitter) in _transmitters)
        {
            try
            {
                transmitter.Initialize(new SystemEnvelope(sysInfo, osInfo));
            }
            catch (Exception ex)
            {
                _log.Warning($"Failed to initialize {((IAgentPlugin)transmitter).GetAgentPluginInfo().PluginName}: {ex}");
            }
        }

        // Set even when some transmitters failed to initialize; those failures are only logged.
        _transmittersInitialized = true;
    }

    private async Task TryRestoreDataQueueAsync(CancellationToken ct)
    {
        if (_dataManager == null) return;

        try
        {
            var restored = await _dataManager.ReadPersistedQueueAsync(ct);

            foreach (var item in restored)
            {
                // Since this is the first call, it should be enqueueing a fresh queue from persistence
                _log.Debug($"Restoring {item.DataUnit.Id} for expected transmission time {item.ActionTime}");
                // Items go back to their persisted action time and skip the bucket capacity check
                // in AddToQueue.
                _dataQueue.Enqueue(item.ActionTime, item.DataUnit);
            }

            _log.Info($"Successfully restored {_dataQueue.SelectMany(kvp => kvp.Value).Count()} items out of {restored.Count()} to the queue");
        }
        catch (Exception ex)
        {
            _log.Warning($"Failed to restore the persisted data queue: {ex}");
        }
    }

    private IWebProxy GetWebProxy() => _networkHelper.GetWebProxy();
    #region Transmission worker
    private async Task TryTransmitAsync(
        ITransmitter transmitter,
        TransmissionDataUnit item, CancellationToken ct)
    {
        // Capped at 100 attempts whatever the configuration says.
        var retryCount = _configuration.MaxRetryCount;
        if (retryCount > 100)
        {
            _log.Warning($"Configuration specifies too large a retry count of {retryCount}. Using 100 retries.");
            retryCount = 100;
        }

        var interval = _configuration.ImmediateRetryInterval;
        // Keeps all immediate retries within one queue interval. Example with defaults: 25 retries
        // × 10 s = 250 s, under 15 min, so unchanged; with 100 retries of 10 s the interval
        // becomes 15 min / 100 = 9 s.
        if (TimeSpan.FromTicks(interval.Ticks * retryCount) > _configuration.QueueInterval)
        {
            var newInterval = TimeSpan.FromTicks(_configuration.QueueInterval.Ticks / retryCount);
            _log.Warning($"Configuration specifies too large an immediate retry interval that would in poor performance. Using {newInterval}");
            interval = newInterval;
        }
        // Our default is a pretty long queue interval (15 min) paired with a pretty short interval (10 sec). While we expect
        // most transmissions to succeed on the first try from the Transmission metafile, this is implemented primarily to 
        // handle the quickly fixed errors we encounter in the BU/proton with either proxy or S3 bucket problems. We only
        // want to retry a handful of times quickly. Smells like exponential backoff is in our future.
        for (var attempts = 0; attempts < retryCount; attempts++)
        {
            var performance = new Performance();
            try
            {
                if (!await CheckNetworkAsync())
                {
                    // With no network the item is rescheduled at least one queue interval out and
                    // the attempt loop ends.
                    await RequeueLaterAsync(new TransmissionAction.RetryLater { MinimumWaitTime = _configuration.QueueInterval });
                    return;
                }

                // Just set the proxy once - will be dynamically refreshed on retry
                _currentProxy ??= GetWebProxy();
                
                var result = await performance.MeasureExecutionAsync(async () => await transmitter.TransmitDataAsync(item, _currentProxy, ct));

                _log.Debug($"Transmission result attempt {attempts+1}/{retryCount} is {result}");

                // Catching a programmer error and getting those logs in the DTP
                if (result == null)
                {
                    throw new InvalidOperationException($"Transmitter supporting {transmitter.TransmitterSupport} returned null");
                }
                // Success - or move on - we're done!
                if (result is TransmissionAction.Success or TransmissionAction.Ignore)
                {
                    // Success and Ignore both remove the persisted item; Ignore reports the item
                    // as dropped instead of completed.
                    await _dataManager.RemoveQueueItemAsync(item.Id, ct);
                    NotifyClient(item, transmitter.TransmitterSupport, result is TransmissionAction.Success ? TransmissionState.Completed : TransmissionState.DroppedOrIgnored);
                    return;
                }
                // We need to just slug it out for a bit
                else if (result is TransmissionAction.RetryImmediately ri)
                {
                    // Fetch a new proxy (just in case) and sleep the stangos
                    if (ri.RefreshProxy)
                    {
                        _currentProxy = GetWebProxy();
                    }

                    // Not tied to the cancellation token, so stopping the plugin can still wait
                    // out one retry delay.
                    await Task.Delay(interval); // ReSharper disable once MethodSupportsCancellation
                    continue;
                }
                else if (result is TransmissionAction.RetryLater rl)
                {
                    if (rl.RefreshProxy)
                    {
                        _currentProxy = GetWebProxy();
                    }

                    await RequeueLaterAsync(rl);
                    return;
                }

                // An unknown result type uses up an attempt and waits the retry interval.
                _log.Error($"An invalid result type {result.GetType().Name} came back from {transmitter.TransmitterSupport}");
                await Task.Delay(interval); // ReSharper disable once MethodSupportsCancellation
            }
            catch (Exception ex)
            {
                // Exceptions also use up an attempt but, unlike RetryImmediately, are retried
                // straight away with no delay.
                _log.Warning(ex, $"An unexpected exception occurred during transmission attempt {attempts+1}/{retryCount}");
                // We have a problem we haven't handled in the transmitter - quick retry so we can smell the handling of it in the logs sooner.
            }
            finally
            {
                Log(performance, $"Transmitting Data for {item}");
            }
        }

        _log.Error($"Failed to transmit data after {retryCount} tries... Adding back to queue");
        // After all attempts fail, the item is rescheduled from the current time into the next
        // bucket its priority allows.
        await RequeueDataAsync(item, _timeManager.GetCurrentUtcTime(), ct);
        NotifyClient(item, transmitter.TransmitterSupport, TransmissionState.Deferred);

        async Task RequeueLaterAsync(TransmissionAction.RetryLater rl)
        {
            await RequeueDataAsync(item,
                _timeManager.GetCurrentUtcTime() + rl.MinimumWaitTime, ct);
            NotifyClient(item, transmitter.TransmitterSupport, TransmissionState.Deferred);
        }
    }

    /// <summary>
    /// The state is recorded even when no observer is subscribed, so later status queries can still
    /// return it.
    /// </summary>
    private void NotifyClient(TransmissionDataUnit item, Transmitter transmitter, TransmissionState state)
    {
        if (_observers.TryGetValue(item.ClientInfo.ClientAppId, out var observer))
        {
            observer.OnNext(new TransmissionStatus(item.Id, transmitter, state));
        }

        _currentTransmissionState[(item.ClientInfo.ClientAppId, item.Id)] = state;
    }

    #region Queue Actions

    private async Task RequeueDataAsync(TransmissionDataUnit item, DateTimeOffset startTime, CancellationToken ct)
    {
        // The old persisted entry is removed first so the item is stored once, under its new
        // bucket time.
        await _dataManager.RemoveQueueItemAsync(item.Id, ct);

        var buckets = item.Configuration.Priority == Priority.High
            ? ComputeHighestPriorityBuckets(startTime)
            : ComputeLowPriorityBuckets(startTime);
        var inserted = AddToQueue(item, buckets);

        await _dataManager.PersistQueueItemAsync(inserted, item, ct);
    }
    #endregion

    private IEnumerable<DateTimeOffset> ComputeHighestPriorityBuckets(DateTimeOffset now)
    {
        var bucketSize = _configuration.TimeSpanBucketSize;

        // Get now in whatever timezone it was provided in
        // Get the date of right now and use it to look at all possible 15 min time buckets of the day excluding already crossed time
        var now0 = now.ToDateOnly().ToLocalMidnight(_timeManager.GetTimeZoneOffset());
        // Snaps now down to the start of its bucket. Example with 15 min buckets: 10:37 local is
        // slot 42 (10:30), so buckets run 10:30, 10:45, 11:00 and on.
        var slot = (int)((now - now0).Ticks / bucketSize.Ticks);
        var startTime = now0 + TimeSpan.FromTicks(slot * bucketSize.Ticks);

        // Yields forever; callers must stop at the first bucket they accept.
        for (var i = 0; ; i++)
        {
            yield return startTime + TimeSpan.FromTicks(bucketSize.Ticks * i);
        }
    }

    /// <summary>
    /// Goal is to compute 15 minutes time buckets following following the configuration schedule. Has to fit in allowed hours ex. 11, 12, 13, 19
    /// </summary>
    /// <param name="now">Current time</param>
    /// <returns>A sliding 15 minute time bucket</returns>
    private IEnumerable<DateTimeOffset> ComputeLowPriorityBuckets(DateTimeOffset now)
    {
        // Hour indexes taken from the configured mask, in ascending order; the default mask allows
        // 0–6 and 19–23.
        var hours = _configuration.AllowedUploadHours;
        var hoursCount = hours.Length;
        var offset = _timeManager.GetTimeZoneOffset();
        var local = now.ToLocalTime();

        // We could be on any timezone: check in CST a day that belongs to PST.
        // Ex. CST = 8 AM - 14: 00, PST 7 AM - 5 PM
        // This is based on the clients sliding time, so we could have some overlap of  x by design.
        var availableHoursToday = hours.Select(h => new DateTimeOffset(local.Year, local.Month, local.Day, h, 0, 0, offset))
            .ToList();

        // Start at the first threshold today, if we've crossed all today's thresholds, target first scheduled time on next day
        var current = availableHoursToday.FirstOrDefault(d => d.Hour >= local.Hour);
        if (current == default)
        {
            current = availableHoursToday.Min();
            current = current.AddDays(1);
        }

        var currentIdx = availableHoursToday.IndexOf(current);
        while (true)
        {
            yield return current;
            // Still the same hour - go!
            if (hours.Contains(current.Add(_configuration.TimeSpanBucketSize).Hour))
            {
                current = current.Add(_configuration.TimeSpanBucketSize);
                continue;
            }
            // Next hour is going to be ex. 0 -> 19 - or 19 -> 21
            currentIdx = availableHoursToday.FindIndex(d => d.Hour == current.Hour);
            var hourDiff = availableHoursToday.ElementAt((currentIdx + 1) % hoursCount).Hour - availableHoursToday.ElementAt(currentIdx).Hour;
            if (hourDiff <= 0) hourDiff += 24;
            current = current.AddHours(hourDiff);
        }
    }
    
    /// <summary>
    /// Indefinitely compute the next bucket we can slide into following the high priority buckets plus extra data (low priority data recently re-queued)
    /// </summary>
    /// <param name="dataUnit"></param>
    /// <param name="allowedTransmissionTimes"></param>
    /// <returns>The actual inserted data time that will be used to persist the item</returns>
    private DateTimeOffset AddToQueue(TransmissionDataUnit dataUnit,
        IEnumerable<DateTimeOffset> allowedTransmissionTimes)
    {
        // Make sure the read/write operations are safe
        lock (_queueSync)
        {
            // Takes the first candidate bucket holding fewer than BucketMaxTduCount items (50 by
            // default); the lock keeps the count and the enqueue together.
            var expectedTransmissionTime = allowedTransmissionTimes.First(t => _dataQueue.CountBucket(t) < _configuration.BucketMaxTduCount);
            _dataQueue.Enqueue(expectedTransmissionTime, dataUnit);
            _log.Trace($"{nameof(TransmitDataAsync)}: data queued successfully for transmission by {expectedTransmissionTime}: {dataUnit.Id}");

            return expectedTransmissionTime;
        }
    }

    private async Task OffloadDataFromQueueAsync()
    {
        // A zero timeout means a second concurrent trim just returns instead of waiting.
        if (!await _offloadSem.WaitAsync(TimeSpan.Zero))
        {
            return;
        }

        using var _ = new Disposable(() => _offloadSem.Release());

        // The first pass sends items early instead of dropping them, high priority first. A
        // negative count gives an empty range.
        var toOffload = _dataQueue.Count() - _configuration.LowWatermark;
        foreach (var i in Enumerable.Range(0, toOffload))
        {
            try
            {
                if (_cts.IsCancellationRequested)
                {
                    break;
                }
                    
                if (_dataQueue.TryPopWhere(p => p.Configuration.Priority == Priority.High, out var result))
                {
                    _log.Info($"Offloading high priority TDU {result.Item2.Id}");
                    await OnQueueItemAvailableAsync(result.Item1, result.Item2);
                    continue;
                }

                if (_dataQueue.TryPopWhere(p => p.Configuration.Priority != Priority.High, out var result2))
                {
                    _log.Info($"Offloading low priority TDU {result2.Item2.Id}");
                    await OnQueueItemAvailableAsync(result2.Item1, result2.Item2);
                    continue;
                }

                break;
            }
            catch (Exception ex)
            {
                _log.Warning($"Failed while offloading data at iteration {i}: {ex}");
            }
        }

        // Whatever is still above the low watermark after sending is then dropped, low priority
        // first.
        toOffload = _dataQueue.Count() - _configuration.LowWatermark;
        foreach (var i in Enumerable.Range(0, toOffload))
        {
            try
            {
                if (_cts.IsCancellationRequested)
                {
                    return;
                }
                    
                if (_dataQueue.TryPopWhere(p => p.Configuration.Priority != Priority.High, out var result))
                {
                    _log.Info($"Dropping low priority TDU {result.Item2.Id}");
                    await DropQueueItemAsync(result.Item2);
                    continue;
                }

                if (_dataQueue.TryPopWhere(p => p.Configuration.Priority == Priority.High,
                        out var result2))
                {
                    _log.Info($"Dropping high priority TDU {result2.Item2.Id}");
                    await DropQueueItemAsync(result2.Item2);
                    continue;
                }

                return;
            }
            catch (Exception ex)
            {
                _log.Warning($"Failed while offloading data at iteration {i}: {ex}");
            }
        }
    }

    private async Task DropQueueItemAsync(TransmissionDataUnit item)
    {
        await _dataManager.RemoveQueueItemAsync(item.Id, _cts.Token);
        NotifyClient(item,
            _configuration.TransmitterRoutingConfiguration.TryGetValue(item.ClientInfo.ClientAppId, out var transmitter) ? transmitter : Transmitter.Astra,
            TransmissionState.DroppedOrIgnored);
    }

    private int GetDataQueueCount()
    {
        return _dataQueue.Count();
    }
    #endregion
}
