/*
 * Keeps a persisted transmission queue in two parts: a table row holding each item's id and action
 * time, and a secure file store entry holding the serialized data unit under the same id.
 * Persisting adds the row and then the file, and removes the row again if the file step fails.
 * Removing drops the row and then the file, and writes the row back if the file step fails.
 * Reading lists every row and rebuilds each unit from its file, skipping items that cannot be
 * rebuilt. Row operations need the table, which exists only after the base reports Initialized,
 * the known apps are registered and the table is created; until then TransmissionQueue() throws.
 */
using System.Data;
using System.Text;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Exceptions;
using Torritix.GalveVex.Sdk.Exceptions.DataManager;
using Newtonsoft.Json;
using static Torritix.GalveVex.Common.PluginInformation.Transmission;

namespace Torritix.GalveVex.Transmission;

/// <summary>
/// Declares the plugin identity and the two plugins it depends on; DependencyKnownTypes names the
/// data store and secure file store interfaces, and the secure file store is looked up lazily
/// through SecureFileStorePlugin.
/// </summary>
[DtpPlugin("{755fa043-3b6c-45c6-8eb5-8b5a80e0ea14}", Name, Description)]
[DtpPublisher]
[PublishedInterface(typeof(IDataManager))]
[PluginRequires(Id = "{024189cd-e1fe-49a9-b07e-e0d9ac262945}", Version = "2.1.9.7434", AllowDynamicResolving = true)]
[PluginRequires(Id = "{c073f24f-5935-4be4-a5ad-ae7233b8e554}", Version = "2.1.9.7434", AllowDynamicResolving = true)]
[DependencyKnownTypes(typeof(IDataStorePlugin), typeof(ISecureFileStorePlugin))]
public sealed class TransmissionDataManager : BaseDataManager, IDataManager
{
    private const string Name = "Transmission Data Manager Plugin";
    private const string LogId = "TrnsData";
    private const string Description = "Provides access to transmission data and entity methods";

    /// <summary>
    /// Returns the fixed retention span, the same value passed to the secure file store for every
    /// stored data unit.
    /// </summary>
    public async ValueTask<TimeSpan> GetRetentionDurationAsync()
    {
        return _retentionDuration;
    }

    /// <summary>
    /// Set only by OnBaseInitialized; it is the first of the two conditions checked before
    /// initialization is signalled.
    /// </summary>
    private bool _baseInitialized = false;
    /// <summary>
    /// Holds the two readiness conditions and raises its own notification, which the constructor
    /// forwards to this class's InitializationStateNotification.
    /// </summary>
    private readonly InitializationNotificationSupport _notificationSupport;
    /// <summary>
    /// Registered through AddKnownAppsAsync during initialization: the shared KnownApplications
    /// list plus one extra entry.
    /// </summary>
    private readonly List<ClientApplication> _knownApplications =
        KnownApplications.Concat(new ClientApplication[]
        {
            new(new ClientAppId("{675f1370-b7ce-4113-8d6e-a128ee3bb74b}"), "SampleSubAgent")
        }).ToList();
    /// <summary>
    /// Passed when retrieving files, and also names the client folder that ReadPersistedQueueAsync
    /// deletes before retrying after an IO failure.
    /// </summary>
    private readonly ClientAppId _transmissionAppId = new("{85b1d067-d3df-4620-8db9-ae49f334715d}");

    private ISecureFileStorePlugin? _secureFileStorePlugin;
    private ISecureFileStorePlugin SecureFileStorePlugin
    {
        get
        {
            // The first access searches the plugin manager and caches the match; if none is found
            // the throw happens before the assignment, so the field stays null and the next access
            // searches again.
            _secureFileStorePlugin ??=
                ((IPluginManagerExposer)AgentInstance.Current).PluginManager.FindPluginByType(typeof(ISecureFileStorePlugin)) as
                    ISecureFileStorePlugin ??
                throw new UnavailablePluginDependencyException($"Failed to find {nameof(ISecureFileStorePlugin)}");
            return _secureFileStorePlugin;
        }
    }

    /// <summary>
    /// Null until CreateTransmissionTablesAsync finishes; TransmissionQueue() throws while it is
    /// null, and a non-null value is the second readiness condition.
    /// </summary>
    private RegisteredObject? _transmissionQueue;

    private readonly TimeSpan _retentionDuration = TimeSpan.FromDays(30);

    /// <summary>
    /// The agent's product key, which the base reads only on Windows; the registry it names works
    /// under Mono as well.
    /// </summary>
    protected override string SubAgentKey => AgentInstance.Current.RegKeyAppProduct.Name;

    /// <summary>
    /// The base receives the log id, registration and streaming support flags, and "Transmission".
    /// </summary>
    public TransmissionDataManager(IAgent agent) : base(LogId, SupportFlags.Registration | SupportFlags.Streaming, "Transmission")
    {
        // The conditions are lambdas, so each check reads the fields' current values rather than
        // their values at construction time.
        _notificationSupport = new InitializationNotificationSupport(this, _log, new Func<bool>[]
        {
            () => _baseInitialized, () => _transmissionQueue is not null
        });

        _notificationSupport.InitializationStateNotification +=
            (s, e) => InitializationStateNotification.SafeInvoke(s, e);

        // Runs on the thread pool so the constructor does not wait; subscribing before reading the
        // current state means an Initialized state reached in between is still seen.
        Task.Run(async () =>
        {
            base.InitializationStateNotification += (s, e) =>
            {
                OnBaseInitialized(e.CurrentState);
            };
            if (await base.GetCurrentInitializationStateAsync() == InitializationState.Initialized)
            {
                OnBaseInitialized(InitializationState.Initialized);
            }
        });

    }

    /// <summary>
    /// Writes the row before the file, so a file failure can be undone by deleting the row.
    /// Example: if the row insert works but the secure store throws, the row is deleted and the
    /// file error is thrown; if that delete also fails, both errors are thrown together in an
    /// AggregateException.
    /// </summary>
    public async Task PersistQueueItemAsync(DateTimeOffset actionTime, TransmissionDataUnit dataUnit,
        CancellationToken cancellationToken)
    {
        using var cts = LinkToken(cancellationToken);
        var ct = cts.Token;
        var id = dataUnit.Id;

        // A false result stops the method before any file is written, so nothing needs undoing.
        var (tableAdded, tableException) = await AddQueueItemToTableAsync(id, actionTime, ct);

        if (!tableAdded)
        {
            throw tableException is null
                ? GetGenericDataStoreException("An unknown failure occurred while adding the queue item to the table")
                : ExceptionToDataStoreException(tableException);
        }

        var (fileAdded, fileException) = await StoreDataUnitAsync(dataUnit, ct);

        if (fileAdded)
        {
            _log.Debug($"Successfully persisted an item to the queue: {id}");
            return;
        }

        // Undo the table add, and return a message about the failure
        var (tableRemoved, tableUndoException) = await RemoveItemFromTableAsync(id, ct);

        // Only a failed undo that returned an exception changes what is thrown; in the helpers
        // shown, every false result comes with an exception.
        if (!tableRemoved && (tableUndoException is not null))
        {
            throw (fileException is not null)
                ? new AggregateException(ExceptionToDataStoreException(fileException), ExceptionToDataStoreException(tableUndoException))
                : new DataStoreException(tableUndoException);
        }

        // Reached when the undo succeeded, so only the file error is reported and the table again
        // matches the file store.
        throw fileException is null
            ? GetGenericDataStoreException("An unknown failure occurred while adding the queue item to the table")
            : ExceptionToDataStoreException(fileException);
    }

    /// <summary>
    /// Requires an existing row: GetActionTimeByIdAsync throws for an unknown id before anything is
    /// removed.
    /// </summary>
    public async Task RemoveQueueItemAsync(TransmissionId id, CancellationToken cancellationToken)
    {
        using var cts = LinkToken(cancellationToken);
        var ct = cts.Token;

        // The row is removed first. If removing the file then fails, the row is written back so
        // the item stays listed in the queue; its action time is read before the row goes.
        var actionTime = await GetActionTimeByIdAsync(id, ct);
        var (tableRemoved, tableException) = await RemoveItemFromTableAsync(id, ct);

        if (!tableRemoved)
        {
            throw (tableException is null)
                ? GetGenericDataStoreException(
                    "An unknown failure occurred while removing a data unit reference from the table")
                : new DataStoreException(tableException);
        }

        // At this point the row is already gone, so a failure here leaves a file with no row until
        // the row is added back below.
        var (fileRemoved, fileException) = await RemoveFileFromStoreAsync(id, ct);

        if (fileRemoved)
        {
            _log.Debug($"Successfully removed item from the queue: {id}");
            return;
        }

        // Undo the table removal, and return a message about the failure
        var (rowAdded, rowException) = await AddQueueItemToTableAsync(id, actionTime, ct);

        if (!rowAdded)
        {

            // Four cases when the row cannot be written back: both errors known gives an
            // AggregateException of both; only the row error gives a DataStoreException wrapping
            // it; only the file error pairs it with a generic message; neither gives the generic
            // message alone.
            throw (rowException is not null)
                ? (fileException is not null)
                    ? new AggregateException(ExceptionToDataStoreException(fileException),
                        ExceptionToDataStoreException(rowException))
                    : new DataStoreException(rowException)
                : (fileException is not null)
                    ? new AggregateException(ExceptionToDataStoreException(fileException),
                        GetGenericDataStoreException(
                            "An unknown failure occurred while adding a queue item back to the table"))
                    : GetGenericDataStoreException(
                        "An unknown failure occurred while adding a queue item back to the table");
        }

        // The row was restored, so only the file-store failure is reported.
        throw fileException is null
            ? GetGenericDataStoreException(
                "An unknown failure occurred while removing a data unit from the file store")
            : new DataStoreException(fileException);
    }

    /// <summary>
    /// Returns the items that could be restored; rows whose files fail to load are logged and left
    /// out, and their rows stay in the table.
    /// </summary>
    public async Task<IEnumerable<StoredQueueItem>> ReadPersistedQueueAsync(CancellationToken cancellationToken)
    {
        using var cts = LinkToken(cancellationToken);
        var ct = cts.Token;

        // The null filter and joiner read every row of the queue table.
        var data = await _dataStore.ReadRecordByReferenceAsync(TransmissionQueue(), null, null, ct);

        // An empty or missing result set is treated as a failure, not as an empty queue.
        if (data is not {Tables.Count: > 0} || data.Tables[0].AsEnumerable() is null)
        {
            const string msg = "Failed to retrieve the transmission queue table";

            _log.Error(msg);
            throw GetGenericDataStoreException(msg);
        }

        var tableContent = data.Tables[0].AsEnumerable();

        var items = new List<StoredQueueItem>();
        foreach (var row in tableContent)
        {
            var id = new TransmissionId(row.Field<string>("TransmissionId")!);

            try
            {
                // ActionTime is read as a string and parsed through the data store's own date
                // format, the same path used by GetActionTimeByIdAsync.
                var actionTime = await _dataStore.ParseDateTimeDbFormatAsync(row.Field<string>("ActionTime")!, ct);

                // Rebuilds a unit from the layout StoreDataUnitAsync writes: configuration, client
                // info and creation time on the first three lines, then one serialized payload
                // unit per line.
                async Task<TransmissionDataUnit> RestoreItem(TransmissionId iid,
                    DateTimeOffset actionTime)
                {
                    var (tempFilePath, _) = await SecureFileStorePlugin.RetrieveFileAsync(
                        new SecureFileId(iid.ToString()),
                        _transmissionAppId, ct);

                    var lines = File.ReadAllLines(tempFilePath);
                    // Fewer than four lines means there is no payload line, so the file is
                    // rejected.
                    if (lines.Length < 4)
                    {
                        throw new DataStoreException($"Failed to load the data for {iid}");
                    }

                    var config = JsonConvert.DeserializeObject<TransmissionConfiguration>(lines[0])!;
                    var clientInfo = JsonConvert.DeserializeObject<ClientInformation>(lines[1])!;
                    var creationTime = JsonConvert.DeserializeObject<DateTimeOffset>(lines[2])!;

                    // All lines are already in memory, so deleting the temporary file afterwards
                    // does not affect the lazily parsed payload sequence.
                    var payloadUnits = lines.Skip(3).Select(l => l.DeserializeFromDb());

                    var dUnit = new TransmissionDataUnit(new TransmissionData(clientInfo, config, payloadUnits), iid,
                        creationTime);

                    File.Delete(tempFilePath);
                    return dUnit;
                }

                try
                {
                    var dUnit = await RestoreItem(id, actionTime);
                    items.Add(new StoredQueueItem(actionTime, dUnit));
                }
                catch (DataStoreException ex) when (ex.InnerException is IOException)
                {
                    _log.Warning(ex, "Clean out our client folder");
                    var clientPath = Path.Combine(KnownFolders.Clients, _transmissionAppId.ToString());
                    if (Directory.Exists(clientPath))
                    {
                        Directory.Delete(clientPath, true);
                    }

                    var dUnit = await RestoreItem(id, actionTime);
                    items.Add(new StoredQueueItem(actionTime, dUnit));
                }
            }
            catch (Exception ex)
            {
                _log.Warning($"Failed to restore a queue item: {ex}");
            }
        }

        // This count can be lower than the number of rows when items were skipped.
        _log.Debug($"Successfully read {items.Count()} items from the queue");
        return items;

    }

    /// <summary>
    /// Declared with new, so this version is used only through a reference typed as this class.
    /// </summary>
    public new AgentPluginInfo GetAgentPluginInfo()
    {
        return new AgentPluginInfo
        {
            PluginName = Name,
            PluginGuid = PluginInformation.Transmission.DataManager.Guid,
            PluginVersion = "2.1.9.7434",
            PluginDescription = Description,
            PluginEnabled = true,
            PluginApiVersion = "2.1.9.7434"
        };
    }

    #region Framework Overrides
    public new void OnStartPlugin()
    {
        _log.Trace("OnStartPlugin: Starting...");
        // The Disposable runs its action when disposed at the end of the method, logging "Started"
        // on exit.
        using var disposable = new Disposable(() => { _log.Trace("OnStartPlugin: Started"); }, _log);
    }

    public new void OnStopPlugin()
    {
        _log.Trace("OnStopPlugin: Stopping...");
        using var disposable = new Disposable(() => { _log.Trace("OnStopPlugin: Stopped"); }, _log);
        // Cancels and then disposes the shared token source, which the initialization steps also
        // wait on.
        _tokenSource?.Cancel();
        _tokenSource?.Dispose();
        _tokenSource = null;
    }
    #endregion

        #region Initialization Support
    public event EventHandler<InitializationStateEventArgs>? InitializationStateNotification;

    /// <summary>
    /// Reports the combined state from the notification support, not the base state alone.
    /// </summary>
    public new async ValueTask<InitializationState> GetCurrentInitializationStateAsync()
    {
        return await _notificationSupport.GetCurrentInitializationStateAsync();
    }
    #endregion

    /// <summary>
    /// Ignores every state except Initialized. The steps run in order and block until each
    /// completes: known apps are registered before the table is created, and initialization is
    /// signalled only when both conditions hold. Any exception, cancellation included, is logged
    /// and no signal is sent.
    /// </summary>
    private void OnBaseInitialized(InitializationState state)
    {
        if (state != InitializationState.Initialized)
        {
            return;
        }

        _baseInitialized = state == InitializationState.Initialized;

        try
        {
            AddKnownAppsAsync(_knownApplications, _tokenSource!.Token).Wait(_tokenSource!.Token);

            CreateTransmissionTablesAsync(_tokenSource.Token).Wait(_tokenSource!.Token);

            if (_notificationSupport.InitializationConditionsMet())
            {
                _notificationSupport.SignalInitialization();
            }
        }
        catch (Exception e)
        {
            _log.Error("An exception occurred while initializing TransmissionDataManager").Debug(e);
        }
    }

    /// <summary>
    /// CreateNewOrOpenExisting opens the table if it already exists, so rows written before a
    /// restart are read back by ReadPersistedQueueAsync.
    /// </summary>
    private async Task CreateTransmissionTablesAsync(CancellationToken ct)
    {
        using var _ = DebugEx.TraceEntryAndExit();

        // TransmissionId is the primary key: a second item with the same id makes the insert fail
        // and AddQueueItemToTableAsync return false. Items of one queue slot share their action time.
        var transmissionQueueTableColumns = new ColumnInfo[]
        {
            new("TransmissionId", typeof(Guid), ColumnConstraint.PrimaryKey),
            new("ActionTime", typeof(DateTimeOffset), ColumnConstraint.None),
        };
        _transmissionQueue = await _dataStore.CreateTableReferenceAsync("TransmissionQueue",
            new VersionInfo(0, 0, 0, 1), transmissionQueueTableColumns, CreationDisposition.CreateNewOrOpenExisting,
            ct);
    }

    private RegisteredObject TransmissionQueue()
    {
        // Throws while the table reference has not been created yet.
        _ = _transmissionQueue ?? throw new NullReferenceException(nameof(_transmissionQueue));
        return _transmissionQueue;
    }

    /// <summary>
    /// Reports failure through the tuple instead of throwing, so callers can decide how to undo.
    /// Exactly one inserted record counts as success; any other count, such as a rejected duplicate
    /// id, becomes a DataStoreException that is caught and returned.
    /// </summary>
    private async Task<(bool Success, Exception? Exception)> AddQueueItemToTableAsync(TransmissionId id,
        DateTimeOffset actionTime, CancellationToken ct)
    {
        try
        {
            var parameters = new List<IDbDataParameter>
            {
                await CreateParameterAsync("TransmissionId", id, ct),
                await CreateParameterAsync("ActionTime", actionTime, ct)
            };

            var added =
                await _dataStore.CreateRecordByReferenceAsync(TransmissionQueue(), parameters.ToArray(), ct);

            if (added != 1)
            {
                throw new DataStoreException("Failed to add a record to the transmission queue");
            }

            return (true, null);
        }
        catch (DataStoreException ex)
        {
            _log.Error(
                $"A {nameof(DataStoreException)} exception occurred while persisting a queue reference ({id}): {ex}");
            return (false, ex);
        }
        catch (Exception ex)
        {
            _log.Error(
                $"An unexpected exception occurred while persisting a queue reference ({id}): {ex}");
            return (false, ex);
        }
    }

    /// <summary>
    /// Serializes the unit to a temporary file, one part per line, and hands that path to the
    /// secure file store under the unit's id with the retention span; the temporary file is then
    /// deleted.
    /// </summary>
    private async Task<(bool Success, Exception? Exception)> StoreDataUnitAsync(TransmissionDataUnit dataUnit,
        CancellationToken ct)
    {
        try
        {
            var data = new StringBuilder();
            data.AppendLine(JsonConvert.SerializeObject(dataUnit.Configuration));
            data.AppendLine(JsonConvert.SerializeObject(dataUnit.ClientInfo));
            data.AppendLine(JsonConvert.SerializeObject(dataUnit.CreationTime));
            foreach (var payloadUnit in dataUnit.PayloadUnits)
            {
                data.AppendLine(payloadUnit.SerializeForDb());
            }

            var contents = data.ToString();
            var tempFilePath = Path.GetTempFileName();
            await File.WriteAllTextAsync(tempFilePath, contents, ct);
            await SecureFileStorePlugin.StoreFileAsync(new SecureFileId(dataUnit.Id.ToString()), tempFilePath,
                _retentionDuration, ct);
            File.Delete(tempFilePath);

            return (true, null);
        }
        catch (DataStoreException ex)
        {
            _log.Error(
                $"A {nameof(DataStoreException)} exception occurred while persisting a queue item ({dataUnit.Id}): {ex}");
            return (false, ex);
        }
        catch (Exception ex)
        {
            _log.Error(
                $"An unexpected exception occurred while persisting a queue item ({dataUnit.Id}): {ex}");
            return (false, ex);
        }
    }

    /// <summary>
    /// Deletes rows whose TransmissionId equals the id; exactly one deleted row is success, so a
    /// missing row returns false with an exception.
    /// </summary>
    private async Task<(bool Success, Exception? Exception)> RemoveItemFromTableAsync(TransmissionId id,
        CancellationToken ct)
    {
        try
        {
            var removed = await _dataStore.DeleteRecordByReferenceAsync(TransmissionQueue(),
                await CreateParameterAsync("TransmissionId", id, ct), "=", null, null, null, ct);

            if (removed != 1)
            {
                throw new DataStoreException("Failed to remove a record from the transmission queue");
            }

            return (true, null);
        }
        catch (DataStoreException ex)
        {
            _log.Error(
                $"A {nameof(DataStoreException)} exception occurred while removing a queue item ({id}): {ex}");
            return (false, ex);
        }
        catch (Exception ex)
        {
            _log.Error(
                $"An unexpected exception occurred while removing a queue item ({id}): {ex}");
            return (false, ex);
        }
    }

    /// <summary>
    /// Any exception from the secure file store becomes a false result together with that
    /// exception.
    /// </summary>
    private async Task<(bool Success, Exception? Exception)> RemoveFileFromStoreAsync(TransmissionId id,
        CancellationToken ct)
    {
        try
        {
            await SecureFileStorePlugin.RemoveFileAsync(new SecureFileId(id.ToString()), ct);
            return (true, null);
        }
        catch (DataStoreException ex)
        {
            _log.Error(
                $"A {nameof(DataStoreException)} exception occurred while removing a data unit ({id}): {ex}");
            return (false, ex);
        }
        catch (Exception ex)
        {
            _log.Error(
                $"An unexpected exception occurred while removing a data unit ({id}): {ex}");
            return (false, ex);
        }
    }

    /// <summary>
    /// Unlike the other helpers it rethrows after logging, so RemoveQueueItemAsync stops before
    /// changing anything when the row cannot be read.
    /// </summary>
    private async Task<DateTimeOffset> GetActionTimeByIdAsync(TransmissionId id, CancellationToken ct)
    {
        try
        {
            var data = await _dataStore.ReadRecordByReferenceAsync(TransmissionQueue(),
                new[] { (await CreateParameterAsync("TransmissionId", id, ct), "=") }, "AND", ct);

            // A missing table, a null row sequence or zero rows all count as a missing record.
            if (data is not {Tables.Count: > 0} || data.Tables[0].AsEnumerable() is not {} ||
                data.Tables[0].AsEnumerable().Count() == 0)
            {
                var msg = $"Failed to retrieve the row for a record we previously inserted: {id}";
                _log.Error(msg);
                throw new DataStoreException(msg);
            }
            

            var tableContent = data.Tables[0].AsEnumerable();
            return await _dataStore.ParseDateTimeDbFormatAsync(tableContent.FirstOrDefault()!.Field<string>("ActionTime")!, ct);
        }
        catch (DataStoreException ex)
        {
            _log.Error(
                $"A {nameof(DataStoreException)} exception occurred while retrieving the action time ({id}): {ex}");
            throw;
        }
        catch (Exception ex)
        {
            _log.Error(
                $"An unexpected exception occurred while retrieving the action time ({id}): {ex}");
            throw;
        }
    }

    /// <summary>
    /// An existing DataStoreException is returned unchanged; any other exception is wrapped as the
    /// inner exception of a new one.
    /// </summary>
    private DataStoreException ExceptionToDataStoreException(Exception ex)
    {
        return ex as DataStoreException ?? new DataStoreException(ex);
    }

    private DataStoreException GetGenericDataStoreException(string msg)
    {
        return new DataStoreException(msg);
    }

    /// <summary>
    /// Does no cleanup work beyond logging a trace line.
    /// </summary>
    protected override async Task PeriodicCleanupAsync(CancellationToken ct)
    {
        _log.Trace("PeriodicCleanupAsync from TransmissionDataManager.");
        await Task.CompletedTask;
    }

}
