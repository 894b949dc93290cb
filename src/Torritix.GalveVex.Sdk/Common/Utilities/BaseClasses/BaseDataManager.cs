/*
 * Gives data managers a common base that waits for a DataStore plugin and then becomes ready for
 * use. Once the store arrives it can set up a client registration table and process deregistration
 * requests from a configuration key. It then starts a periodic cleanup loop and signals
 * initialization. Each public streaming or registration call checks that its feature was
 * requested, links the caller's token with the instance token source, waits for initialization,
 * and delegates to the nested StreamingSupport or RegistrationSupport. The database helpers and
 * the registration calls need _dataStore and the registration table, and both are null until the
 * DataStore callback has run.
 */
using System.Data;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.ClientRequestHandler;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.GalveVex.Sdk.Common.Utilities.Concurrency;
using Torritix.GalveVex.Sdk.Common.Utilities.Extensions;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;
using Torritix.GalveVex.Sdk.Exceptions;
using Torritix.GalveVex.Sdk.Exceptions.Configuration;
using Newtonsoft.Json;

namespace Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;

/// <summary>
///     This is the base class upon which DataManager implementations should be
///     built. It provides important goodies such as registration and streaming
///     support as well as DB utilities.
/// </summary>
public abstract class BaseDataManager : IStreamingSupport, IRegistrationSupport, IInitializationNotificationSupport
{
    /// <summary>
    /// Captured once at construction and handed to the plugin dependency helper below.
    /// </summary>
    protected readonly IAgent _agent = AgentInstance.Current;

    /// <summary>
    /// Backs every registration key operation: checking, creating, reading values, deleting values
    /// and watching for changes.
    /// </summary>
    private readonly IConfigurationManager
        _configurationManager = new ConfigurationManager();

    /// <summary>
    /// Time slept between two runs of PeriodicCleanupAsync. The first run happens as soon as
    /// initialization is signalled.
    /// </summary>
    protected readonly TimeSpan _cleanupInterval = TimeSpan.FromDays(3);
    /// <summary>
    /// Null until OnDataStoreInitialized assigns it, and its being non-null is one of the
    /// initialization conditions. The timestamp and parameter helpers dereference it, so they only
    /// work after that point.
    /// </summary>
    protected IDataStorePlugin _dataStore;
    protected readonly DebugEx DebugEx;
    protected readonly IDtpLog _log;
    private readonly PluginDependencyHelper _pluginHelper;
    private readonly string _registrationKey;
    /// <summary>
    /// Set in the finally block of CheckRegistrationAsync, even when reading values failed. It
    /// satisfies the second initialization condition when registration is enabled.
    /// </summary>
    private bool _registrationKeyChecked;
    /// <summary>
    /// Every public call and the cleanup loop link to this token, so cancelling it ends the cleanup
    /// loop and aborts any linked call still in flight.
    /// </summary>
    protected CancellationTokenSource _tokenSource = new();
    /// <summary>
    /// Handle for the registration key watcher. OnStop disposes it.
    /// </summary>
    private IDisposable _watchDispose;
    /// <summary>
    /// Holds the cleanup loop's task. Being non-null marks that cleanup and OnStart have already
    /// been started.
    /// </summary>
    private Task _scheduledCleanup;
    private readonly InitializationNotificationSupport _notificationSupport;

    /// <summary>
    ///     This is called by <see cref="PerformPeriodicCleanupAsync" /> and otherwise some
    ///     reasonable rate so implementations can do some cleanup work such as removing
    ///     really old sampling data.
    /// </summary>
    /// <param name="ct"></param>
    protected abstract Task PeriodicCleanupAsync(CancellationToken ct);

    /// <summary>
    /// Chains to the full constructor with no support flags, so streaming and registration calls
    /// throw NotImplementedException.
    /// </summary>
    protected BaseDataManager(string logId) : this(logId, SupportFlags.None)
    {
    }

    /// <summary>
    /// Passes a null subagent name, so combining this overload with SupportFlags.Registration
    /// throws ArgumentException.
    /// </summary>
    protected BaseDataManager(string logId, SupportFlags supportFlags) : this(logId, supportFlags, null)
    {
    }

    protected BaseDataManager(string logId, SupportFlags supportFlags, string subagentName)
    {
        // Registration needs the subagent name because RegistrationSupport builds its table name
        // from it.
        if ((supportFlags & SupportFlags.Registration) == SupportFlags.Registration && subagentName == null)
            throw new ArgumentException("subagentName should be provided to support registration");

        // The log is created first because DebugEx, notification support and both support objects
        // all take it.
        _log = DtpLog.Create(logId);
        DebugEx = new DebugEx(_log);

        // Reads the virtual SubAgentKey while the base constructor is still running, so a derived
        // override runs before the derived constructor body. With the default getter, construction
        // throws NotSupportedException off Windows. A product name such as "Prod" gives
        // "Prod\Registration". The key is computed whatever flags are set.
        _registrationKey = !string.IsNullOrWhiteSpace(SubAgentKey)
            ? Path.Join(SubAgentKey, "Registration")
            : null;

        //If have conditions to be previously resolved: complete these condition definition below (lambda)
        _notificationSupport = new InitializationNotificationSupport(this, _log, new[]
        {
            new InitializationNotificationCondition("DataStore plugin ready",
                () => _dataStore != null),
            new InitializationNotificationCondition("Registration Key Checked",
                (() => _registrationKeyChecked || (supportFlags & SupportFlags.Registration) != SupportFlags.Registration))
        });

        // Initialization is signalled only when both conditions above hold. The helper's state
        // changes are re-raised through this class's own InitializationStateNotification event.
        _notificationSupport.InitializationStateNotification +=
            (s, e) => InitializationStateNotification.SafeInvoke(s, e);

        // Left null when not requested, which is what ThrowIfStreamingNotImplemented tests.
        Streaming = (supportFlags & SupportFlags.Streaming) == SupportFlags.Streaming
            ? new StreamingSupport(_log)
            : null;

        // Left null when not requested, and several code paths branch on that null.
        Registration = (supportFlags & SupportFlags.Registration) == SupportFlags.Registration
            ? new RegistrationSupport(_log, subagentName)
            : null;

        // Watches for the IDataStorePlugin dependency. Only the Initialized state leads to
        // OnDataStoreInitialized, and that method tolerates being called more than once.
        _pluginHelper = new PluginDependencyHelper(_agent, _log, new[] { typeof(IDataStorePlugin) },
            e =>
            {
                if (e.CurrentState != InitializationState.Initialized)
                    return;

                OnDataStoreInitialized(_pluginHelper.GetPlugin<IDataStorePlugin>());
            });
    }

    /// <summary>
    /// Root of the configuration key used for deregistration requests. Derived classes may override
    /// it, for example to work on other platforms.
    /// </summary>
    protected virtual string SubAgentKey
    {
        get
        {
            if (!OperatingSystem.IsWindows())
                throw new NotSupportedException();

            // Reads AgentInstance.Current at call time, not the _agent field.
            return AgentInstance.Current.RegKeyAppProduct.Name;
        }
    }

    /// <summary>
    /// Null unless SupportFlags.Streaming was passed.
    /// </summary>
    protected StreamingSupport Streaming { get; init; }

    /// <summary>
    /// Null unless SupportFlags.Registration was passed.
    /// </summary>
    protected RegistrationSupport Registration { get; init; }

    /// <summary>
    ///     Called right after the plugin is loaded when the DataStore plugin is available.
    /// </summary>
    protected virtual void OnStart()
    {
    }

    /// <summary>
    ///     Called just before plugin teardown.
    /// </summary>
    protected virtual void OnStop()
    {
        // Derived overrides should call the base so the registration watcher is released.
        _watchDispose?.Dispose();
    }

    #region IStreamingSupport Implementation

    /// <summary>
    /// Every public streaming and registration method follows the same order: guard, link tokens,
    /// wait for initialization, delegate. Calls made before the DataStore is ready therefore block
    /// until initialization completes or a token is cancelled.
    /// </summary>
    public async Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId,
        DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer,
        CancellationToken cancellationToken)
    {
        // Checked before waiting, so an unsupported call fails at once instead of blocking.
        ThrowIfStreamingNotImplemented();
        // The linked source is disposed when the method returns, so the token is not valid beyond
        // this call.
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Streaming.SubscribeToDatatypeAsync(clientAppId, datatypeId, itemId, observer, linkedTokenSource.Token);
    }

    /// <summary>
    ///     Convenience function to stream a collection of items
    /// </summary>
    /// <param name="datatypeId"></param>
    /// <param name="data"></param>
    /// <param name="ct"></param>
    protected async Task StreamDataAsync(DatatypeId datatypeId,
        IEnumerable<(ItemId itemId, IEnumerable<IDatatypeItem> items)> data, CancellationToken ct)
    {
        // Throws NotImplementedException when streaming was not requested.
        ThrowIfStreamingNotImplemented();
        using var linkedTokenSource = LinkToken(ct);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        await Streaming.StreamDataAsync(datatypeId, data, linkedTokenSource.Token);
    }

    #endregion

    #region IRegistrationSupport Implementation

    /// <summary>
    /// Throws ClientAlreadyRegisteredException for an app that is already registered, and
    /// ArgumentException for an app that was never added as known.
    /// </summary>
    public async Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Registration.SaveClientRegistrationAsync(clientAppId, linkedTokenSource.Token);
    }

    public async Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Registration.IsClientRegisteredAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <summary>
    /// Throws ClientNotRegisteredException unless the app is currently registered. The table row is
    /// kept and only its state changes.
    /// </summary>
    public async Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Registration.RemoveClientRegistrationAsync(clientAppId, linkedTokenSource.Token);
    }

    public async ValueTask<IEnumerable<(ClientAppId clientAppId, string clientAppName)>> GetKnownApplicationsAsync(
        CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Registration.GetKnownApplicationsAsync(linkedTokenSource.Token);
    }

    /// <summary>
    /// Throws ArgumentException when the id is not among the known applications.
    /// </summary>
    public async Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Registration.GetClientApplicationNameAsync(clientAppId, linkedTokenSource.Token);
    }

    /// <summary>
    /// Returns only the apps whose stored state is Registered, not every known app.
    /// </summary>
    public async Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken cancellationToken)
    {
        ThrowIfRegistrationNotImplemented();
        using var linkedTokenSource = LinkToken(cancellationToken);
        await _notificationSupport.WaitForStartAsync(linkedTokenSource.Token);
        return await Registration.GetRegisteredAppsAsync(linkedTokenSource.Token);
    }

    #endregion

    #region IInitializationNotificationSupport Implementation

    /// <summary>
    /// Raised whenever the internal notification helper raises its own event.
    /// </summary>
    public event EventHandler<InitializationStateEventArgs> InitializationStateNotification;
    //Let plugin discover if its initialized without depend exclusively to InitializationStateNotification
    public async ValueTask<InitializationState> GetCurrentInitializationStateAsync() => await _notificationSupport.GetCurrentInitializationStateAsync();

    #endregion

    #region Utilities

    /// <summary>
    /// The returned source cancels when either the instance token or ct cancels. The caller owns it
    /// and must dispose it.
    /// </summary>
    protected CancellationTokenSource LinkToken(CancellationToken ct)
    {
        return CancellationTokenSource.CreateLinkedTokenSource(_tokenSource.Token, ct);
    }

    /// <summary>
    ///     Convenience function to retrieve a quality timestamp based on the Timestamp and TimeZoneOffset columns
    /// </summary>
    /// <param name="row"></param>
    /// <returns></returns>
    /// <exception cref="DtpException"></exception>
    protected async Task<DateTimeOffset> GetTimestampWithOffsetAsync(DataRow row, CancellationToken ct)
    {
        // Reads both values from the row as strings and uses the row's table name only in error
        // messages.
        return await GetTimestampWithOffsetAsync(row.Table.TableName, row.Field<string>("Timestamp"),
            row.Field<string>("TimeZoneOffset"), ct);
    }


    /// <summary>
    ///     Convenience function to retrieve a quality timestamp
    /// </summary>
    /// <returns></returns>
    /// <exception cref="DtpException"></exception>
    protected async Task<DateTimeOffset> GetTimestampWithOffsetAsync(string tableName, string timestampColumnValue,
        string timeZoneOffsetColumnValue, CancellationToken ct)
    {
        // Parsing the database timestamp format is left to the DataStore plugin, so this needs
        // _dataStore to be set already.
        var timestamp = await _dataStore.ParseDateTimeDbFormatAsync(timestampColumnValue, ct);

        // For example, "02:00:00" parses to two hours and ToOffset shows the same instant at
        // +02:00. ToOffset throws ArgumentException for offsets that are not whole minutes or that
        // fall outside ±14 hours.
        if (TimeSpan.TryParse(timeZoneOffsetColumnValue, out var tzo))
            return timestamp.ToOffset(tzo);

        var message = $"Cannot parse the Time Zone Offset column in the {tableName} table. " +
                      $"Value is \"{timeZoneOffsetColumnValue ?? string.Empty}\"";

        // The error is logged whether or not the method goes on to throw.
        _log.Error(message);

        // If the value has a value but that value is borked. I am
        // not sure how much sense this makes. If this is a
        // failure, does it really matter what the user wants to do
        // in this scenario??
        if (!string.IsNullOrWhiteSpace(timeZoneOffsetColumnValue))
            throw new DtpException(message);

        // Reached only when the offset column was null or blank. The timestamp is then returned
        // with the offset the parser gave it.
        return timestamp;
    }

    /// <summary>
    /// Every typed overload below ends here, so the data store plugin decides how the boxed value
    /// is converted.
    /// </summary>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, object value, DbType dbType,
        CancellationToken ct)
    {
        return await _dataStore.CreateParameterAsync(name, value, dbType, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, string value, CancellationToken ct)
    {
        return await _dataStore.CreateParameterAsync(name, value, DbType.String, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, DateTimeOffset value,
        CancellationToken ct)
    {
        return await _dataStore.CreateParameterAsync(name, value, DbType.DateTimeOffset, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, TimeSpan value, CancellationToken ct)
    {
        return await _dataStore.CreateParameterAsync(name, value, DbType.Time, ct);
    }

    /// <summary>
    /// This and the following identifier overloads bind to the object overload with a fixed DbType.
    /// Most identifiers map to Guid, while Version and ItemId map to String.
    /// </summary>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, Guid value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, Version value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.String, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, byte[] value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Binary, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, AlertId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, AnalysisId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, ClientAppId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CollectionId value,
        CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CollectionRequestId value,
        CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CommodityEventSubscriptionId value,
        CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CommodityInterfaceId value,
        CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, CustomAlertRequestId value,
        CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, DatatypeId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, DatatypeSubscriptionId value,
        CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    /// <summary>
    /// Item ids go in as String, unlike the Guid-based identifiers around it.
    /// </summary>
    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, ItemId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.String, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, ProfileId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, SecureFileId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }

    protected async ValueTask<IDbDataParameter> CreateParameterAsync(string name, TransmissionId value, CancellationToken ct)
    {
        return await CreateParameterAsync(name, value, DbType.Guid, ct);
    }
    #endregion

    #region Helpers

    /// <summary>
    ///     Save known applications to storage (if any) and also restore.
    /// </summary>
    /// <param name="knownApps"></param>
    /// <returns></returns>
    protected async Task AddKnownAppsAsync(IEnumerable<ClientApplication> knownApps, CancellationToken ct)
    {
        // Unlike the public registration methods, this neither checks the registration flag nor
        // waits for initialization. It needs Registration to be non-null and its table to exist
        // already.
        using var linkedTokenSource = LinkToken(ct);
        await Registration.AddKnownAppsAsync(knownApps, linkedTokenSource.Token);
    }

    #endregion

    #region IDataStoreAware

    /// <summary>
    /// Runs on each Initialized notification of the DataStore dependency. The order is store,
    /// registration table, registration check and watcher, then cleanup and OnStart, then the
    /// initialization signal.
    /// </summary>
    private void OnDataStoreInitialized(IDataStorePlugin support)
    {
        try
        {
            _log.Trace("Received OnDataStoreInitialized event");

            // Assigned first so that the DataStore condition holds even if a later step fails.
            _dataStore = support;
            if (Registration != null)
            {
                // The store must be handed over before table creation, because RegistrationSupport
                // calls it directly.
                Registration.DataStore = _dataStore;
                // Blocks the callback thread until the table reference exists. If creation fails,
                // control jumps to the outer catch, _registrationKeyChecked stays false and
                // initialization is never signalled.
                Registration.CreateRegistrationTablesAsync(_tokenSource.Token).Wait(_tokenSource.Token);
                // Processes any deregistration requests already stored before the watcher starts
                // listening for new ones.
                CheckRegistrationAsync().Wait(_tokenSource.Token);
                try
                {
                    // A failure here is only logged, so the manager still initializes without live
                    // deregistration.
                    WatchSubAgentRegistration();
                }
                catch (Exception e)
                {
                    _log.Error("An exception occurred while setting up the watcher for subagent registration")
                        .Debug(e);
                }
            }

            // The null check keeps a repeated Initialized notification from starting a second
            // cleanup loop or calling OnStart again.
            if (_scheduledCleanup == null)
            {
                // Start periodic cleanup - it will never return so we can't wait on it
                _scheduledCleanup = PerformPeriodicCleanupAsync();
                // Runs after the cleanup task is created. The loop itself waits for the
                // initialization signal, so cleanup never runs before the data store is ready.
                OnStart();
            }

            //Notify InitalizationState.Initalized if minumum conditions are not null 
            if (_notificationSupport.InitializationConditionsMet())
                _notificationSupport.SignalInitialization();
        }
        catch (Exception e)
        {
            // Any failure ends up here. The method returns without signalling, and callers waiting
            // on WaitForStartAsync keep waiting.
            _log.Error("An exception occurred while finding the DataStore").Debug(e);
        }
    }



    #endregion

    /// <summary>
    ///     Guard for functions are only available if registration is supported
    /// </summary>
    /// <exception cref="NotImplementedException"></exception>
    private void ThrowIfRegistrationNotImplemented()
    {
        // Thrown when the manager was built without SupportFlags.Registration.
        if (Registration == null)
            throw new NotImplementedException();
    }

    /// <summary>
    ///     Guard for functions are only available if streaming is supported
    /// </summary>
    /// <exception cref="NotImplementedException"></exception>
    private void ThrowIfStreamingNotImplemented()
    {
        // Thrown when the manager was built without SupportFlags.Streaming.
        if (Streaming == null)
            throw new NotImplementedException();
    }

    /// <summary>
    /// This throw sits outside the try block, so a blank key leaves _registrationKeyChecked false
    /// and initialization is never signalled.
    /// </summary>
    private async Task CheckRegistrationAsync()
    {
        if (string.IsNullOrWhiteSpace(_registrationKey))
            throw new InvalidOperationException(
                "Cannot check registration on a Data Manager that does not support registration");

        try
        {
            //If registration key not exists on registry . 
            if (!_configurationManager.ExistsKey(_registrationKey))
            {
                // A new key has no values to process, so the method returns straight after
                // creating it.
                _configurationManager.CreateKey(_registrationKey);
                return;
            }

            // Each value name is treated as a client app id and its data as the requested action.
            var valueNames = _configurationManager.GetValueNames(_registrationKey);

            foreach (var valueName in valueNames)
                try
                {
                    // A null value is skipped, and a non-string value fails the cast below. Both
                    // cases affect only that one value.
                    var valueData = _configurationManager.GetValue(_registrationKey, valueName, null);
                    if (valueData == null)
                        continue;

                    // A failure is logged per value, so one bad entry does not stop the others
                    // from being processed.
                    await UpdateRegistrationAsync(valueName, (string)valueData);
                }
                catch (Exception e)
                {
                    _log.Error($"{nameof(CheckRegistrationAsync)} on {_registrationKey}:{valueName} failed")
                        .Debug(e);
                }
        }
        finally
        {
            // Set even when reading the key throws, so a configuration problem does not hold up
            // initialization.
            _registrationKeyChecked = true;
        }
    }

    /// <summary>
    /// Handles a single deregistration request, whether it comes from the startup scan or from the
    /// watcher.
    /// </summary>
    private async Task UpdateRegistrationAsync(string valueName, string valueData)
    {
        // Only the exact, case-sensitive string "Deregister" acts. Any other data is left in place
        // and only logged.
        if (!string.Equals(valueData, "Deregister"))
        {
            _log.Debug("ClientAppId: " + valueName + " does not have Deregister as Data");
            return;
        }

        try
        {
            // An unparsable name throws here, is caught below, and its value remains in the key.
            var clientAppId = new ClientAppId(valueName);
            // Uses CancellationToken.None and calls RegistrationSupport directly, without waiting
            // for initialization. It runs during initialization itself.
            if (await Registration.IsClientRegisteredAsync(clientAppId, CancellationToken.None))
                await Registration.RemoveClientRegistrationAsync(clientAppId, CancellationToken.None);

            // The request is removed even when the app was not registered, so it is only acted on
            // once.
            _configurationManager.DeleteValue(_registrationKey, valueName);
        }
        catch (Exception e)
        {
            _log.Error($"{nameof(UpdateRegistrationAsync)} on {_registrationKey}:{valueName} failed").Debug(e);
        }
    }

    private void WatchSubAgentRegistration()
    {
        // Fires for changes under the registration key. Each non-null new value is handled
        // synchronously, blocking the watcher's callback until it is done.
        _watchDispose = _configurationManager.Watch(_registrationKey, null,
            (keyName, valueName, newValue) =>
            {
                if (newValue == null)
                    return;

                UpdateRegistrationAsync(valueName, (string)newValue).Wait();
            });
    }

    /// <summary>
    ///     This function will periodically call <see cref="PeriodicCleanupAsync" />  forever. The delay
    ///     value is controlled by <see cref="_cleanupInterval" />
    /// </summary>
    private async Task PerformPeriodicCleanupAsync()
    {
        //Data Manager should obbey subagent state  
        await _notificationSupport.WaitForStartAsync(_tokenSource.Token);
        // A cancellation during the delay makes Task.Delay throw, which ends the loop and the task
        // instead of reaching this check. For example, with initialization signalled at time T,
        // the second run starts about three days after the first run finishes.
        while (!_tokenSource.IsCancellationRequested)
        {
            _log.Trace("Starting PerformPeriodicCleanupAsync...");
            try
            {
                // Exceptions from the derived cleanup, cancellation included, are logged and the
                // loop continues.
                await PeriodicCleanupAsync(_tokenSource.Token);
            }
            catch (Exception e)
            {
                _log.Error("PerformPeriodicCleanupAsync failed").Debug(e);
            }

            await Task.Delay(_cleanupInterval, _tokenSource.Token);
        }
    }

    /// <summary>
    ///     Subscriptions are identified by their datatype and the item ID they're associated with.
    /// </summary>
    protected record SubscriptionsKey(DatatypeId DatatypeId, ItemId ItemId);

    /// <summary>
    /// Maps each datatype and item pair to the observers subscribed to it, one per client. It
    /// pushes data to those observers on thread pool tasks.
    /// </summary>
    protected class StreamingSupport : DebugExProperty, IStreamingSupport
    {
        private readonly IDtpLog _log;

        /// <summary>
        /// Guards Subscriptions. Subscribe, unsubscribe and streaming all take it with a 30 second
        /// timeout.
        /// </summary>
        public AsyncSpinLock SubscriptionsAccess { get; private init; }

        /// <summary>
        /// The outer key is the datatype and item pair, and the inner dictionary holds at most one
        /// observer per client.
        /// </summary>
        public Dictionary<SubscriptionsKey, Dictionary<ClientAppId, IObserver<DatatypeStreamingArg>>> Subscriptions
        {
            get;
            private init;
        }

        public StreamingSupport(IDtpLog log) : base(log)
        {
            _log = log;
            Subscriptions = new();
            SubscriptionsAccess = new AsyncSpinLock(_log);
        }

        public async Task<IMarshalableDisposable> SubscribeToDatatypeAsync(ClientAppId clientAppId,
            DatatypeId datatypeId, ItemId itemId, IObserver<DatatypeStreamingArg> observer,
            CancellationToken cancellationToken)
        {
            // The lock is released when the method returns, after the entry has been added.
            using var _ = await SubscriptionsAccess.SpinAsync(TimeSpan.FromSeconds(30), cancellationToken);

            var subscriptionsKey = new SubscriptionsKey(datatypeId, itemId);
            // The inner dictionary is only created for the first subscriber to a key.
            Subscriptions.TryAdd(subscriptionsKey, new Dictionary<ClientAppId, IObserver<DatatypeStreamingArg>>());
            // The same client subscribing twice to the same datatype and item throws. A
            // subscription to ItemId.All is a separate key from specific items.
            if (!Subscriptions[subscriptionsKey].TryAdd(clientAppId, observer))
                throw new DuplicateSubscriptionException(subscriptionsKey.ToString());

            _log.Verbose(
                $"Added client subscription for datatype {datatypeId} with {(itemId.IsAll ? "all items" : $"item {itemId}")}.");
            // Disposing the returned object takes the lock synchronously, because dispose cannot
            // be awaited.
            return new MarshalableDisposable(() =>
            {
                using var _ = SubscriptionsAccess.Spin(TimeSpan.FromSeconds(30), cancellationToken);

                var subscriptionsKey = new SubscriptionsKey(datatypeId, itemId);
                // Only this client's subscription is removed. The key is removed once no client
                // remains. A second disposal throws NotSubscribedException.
                if (!Subscriptions.TryGetValue(subscriptionsKey, out var clients) || !clients.Remove(clientAppId))
                    throw new NotSubscribedException(subscriptionsKey.ToString());
                // Dropping empty keys keeps streaming from finding keys that have no observers.
                if (clients.Count == 0)
                    Subscriptions.Remove(subscriptionsKey);
            });
        }

        public async Task StreamDataAsync(DatatypeId datatypeId,
            IEnumerable<(ItemId itemId, IEnumerable<IDatatypeItem> items)> itemIdAndDatatypeItemCollection,
            CancellationToken ct)
        {
            // The sequence is enumerated up to three times here, so a lazily built sequence is
            // evaluated more than once.
            if (!itemIdAndDatatypeItemCollection.Any())
                return;

            // For input [(A,[x,y]), (B,[z])], ItemId.All subscribers get one argument holding x, y
            // and z. A subscribers then get x and y, and B subscribers get z.
            await StreamToOneDataTypeAsync(datatypeId, ItemId.All,
                itemIdAndDatatypeItemCollection.SelectMany(o => o.items), ct);

            foreach (var (itemId, itemCollection) in itemIdAndDatatypeItemCollection)
                await StreamToOneDataTypeAsync(datatypeId, itemId, itemCollection, ct);
        }

        private async Task StreamToOneDataTypeAsync(DatatypeId datatypeId, ItemId itemId,
            IEnumerable<IDatatypeItem> items, CancellationToken ct)
        {
            // Subscriptions is read under SubscriptionsAccess, like subscribe and unsubscribe,
            // and the observers are copied so they are called outside the lock.
            List<KeyValuePair<ClientAppId, IObserver<DatatypeStreamingArg>>> subscriptionIdsAndObserversCollection;
            using (await SubscriptionsAccess.SpinAsync(TimeSpan.FromSeconds(30), ct))
            {
                if (!Subscriptions.TryGetValue(new SubscriptionsKey(datatypeId, itemId), out var observers))
                    return;
                // The snapshot lets subscriptions change while observers run, and keeps a slow
                // observer from holding the lock.
                subscriptionIdsAndObserversCollection = observers.ToList();
            }

            // DataStream with the same streamingArg
            var dataStreamTasks = new List<Task>();
            // One argument object is shared by every observer of this key.
            DatatypeStreamingArg datatypeStreamingArg = new(datatypeId, itemId, items);
            foreach (var (client, observer) in subscriptionIdsAndObserversCollection)
                dataStreamTasks.Add(Task.Run(() =>
                {
                    try
                    {
                        observer.OnNext(datatypeStreamingArg);
                    }
                    catch (Exception e)
                    {
                        // An observer's exception is logged and does not affect the other
                        // observers.
                        _log.Error(e, $"Failed to stream one or more {datatypeId}'s items to client {client}");
                    }
                }, ct));

            // Keys are streamed one after another, but the observers of one key run in parallel.
            await Task.WhenAll(dataStreamTasks);
        }
    }

    /// <summary>
    /// Stores known client apps and their registration state in a table created through the
    /// DataStore plugin. Every query loads or filters rows of that table.
    /// </summary>
    protected class RegistrationSupport : DebugExProperty, IRegistrationSupport
    {
        private readonly IDtpLog _log;
        private readonly string _subagentName;
        /// <summary>
        /// Null until CreateRegistrationTablesAsync completes. ClientApps() throws while it is
        /// null.
        /// </summary>
        private RegisteredObject _clientApps;

        /// <summary>
        /// Assigned by the base class before table creation, and must be set before any other
        /// member is called.
        /// </summary>
        public IDataStorePlugin DataStore { get; set; }

        public RegistrationSupport(IDtpLog log, string subagentName) : base(log)
        {
            _log = log;
            _subagentName = subagentName;
        }

        public async Task CreateRegistrationTablesAsync(CancellationToken ct)
        {
            // The version and disposition are passed through unchanged, and their meaning is up to
            // the DataStore plugin.
            var configurationProfileVersion = new VersionInfo(0, 0, 0, 2);
            const CreationDisposition conditionProfileDisposition = CreationDisposition.RecreateIfNecessary;

            _log.Trace("Creating client request handler tables");

            // The unique name column means two apps cannot share a name, in addition to the
            // primary key on the id.
            ColumnInfo[] conditionProfileColumns =
            {
                new("ClientAppId", typeof(Guid), ColumnConstraint.PrimaryKey),
                new("ClientAppName", typeof(string), ColumnConstraint.Unique),
                new("RegistrationState", typeof(int), ColumnConstraint.NotNull)
            };

            // The table name is the subagent name plus "Registrations". For example, "Net" gives
            // "NetRegistrations".
            _clientApps = await DataStore.CreateTableReferenceAsync(_subagentName + "Registrations",
                configurationProfileVersion, conditionProfileColumns, conditionProfileDisposition, ct);

            _log.Trace("Created registration table");
        }

        /// <summary>
        ///     Get client application name from the client id
        /// </summary>
        /// <param name="clientAppId">the client application identifier</param>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <exception cref="ArgumentException">in case of app ID not found</exception>
        /// <returns>the client application name </returns>
        public async Task<string> GetClientApplicationNameAsync(ClientAppId clientAppId,
            CancellationToken cancellationToken)
        {
            // Loads every known app and searches them in memory. When nothing matches,
            // FirstOrDefault yields the default tuple, which the null check below catches.
            var (appId, name) = (await GetKnownApplicationsAsync(cancellationToken)).FirstOrDefault(x =>
                x.clientAppId == clientAppId);

            if (appId == null && name == null)
                throw new ArgumentException("app ID not found", nameof(clientAppId));

            return name;
        }

        #region IRegistrationSupport

        public async ValueTask<IEnumerable<(ClientAppId clientAppId, string clientAppName)>> GetKnownApplicationsAsync(
            CancellationToken ct)
        {
            _log.Trace($"{nameof(GetKnownApplicationsAsync)}: Restoring known applications...");
            // Materialized with ToList, so the caller gets a fixed snapshot of the table.
            return (await LoadKnownAppsAsync(ct)).Select(x => (x.app.Id, x.app.Name)).ToList();
        }

        public async Task<List<ClientAppId>> GetRegisteredAppsAsync(CancellationToken ct)
        {
            _log.Trace($"{nameof(GetRegisteredAppsAsync)}: Loading registered apps...");
            // Keeps only rows whose state is Registered. Rows reset to Unknown by deregistration
            // are left out.
            return (await LoadKnownAppsAsync(ct)).Where(x => x.state == RegistrationState.Registered)
                .Select(x => x.app.Id).ToList();
        }

        /// <summary>
        ///     Is client registration available in the underlying database?
        /// </summary>
        /// <returns>true/false indicating if the client ID has been registered</returns>
        public async Task<bool> IsClientRegisteredAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            _log.Trace(
                $"{nameof(IsClientRegisteredAsync)}: Checking if clientAppId: {clientAppId} is already registered");

            // Each filter is a parameter paired with the comparison operator the data store
            // applies.
            var parameters = new[]
            {
                (await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken),
                    "=")
            };

            // Find existing adapter
            var dataSet = await DataStore.ReadRecordByReferenceAsync(ClientApps(), parameters, null, cancellationToken);
            // A client with no row at all counts as not registered.
            if (dataSet.Tables[0].Rows.Count == 0)
                return false;

            var stateValue = dataSet.Tables[0].Rows[0].GetIntegerField("RegistrationState");
            var isRegistered = (RegistrationState)stateValue == RegistrationState.Registered;

            _log.Debug($"ClientAppId {clientAppId} is {(isRegistered ? "already" : "not")} registered.");
            return isRegistered;
        }

        /// <summary>
        ///     Remove client ID entry from the underlying database
        /// </summary>
        /// <returns>Status of request execution </returns>
        public async Task<bool> RemoveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            if (!await IsClientRegisteredAsync(clientAppId, cancellationToken))
                throw new ClientNotRegisteredException(clientAppId);

            _log.Trace($"{nameof(RemoveClientRegistrationAsync)}: Unregistering clientAppId: {clientAppId}");

            var paramClientAppId =
                await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken);
            // Deregistration resets the state to Unknown instead of deleting the row, so the app
            // stays known.
            var paramState = await DataStore.CreateParameterAsync("RegistrationState",
                (int)RegistrationState.Unknown, DbType.Int64, cancellationToken);

            IDbDataParameter[] updateValuesParams = { paramState };

            // Updates the row whose ClientAppId matches. Success needs exactly one updated row.
            if (await DataStore.UpdateRecordByReferenceAsync(ClientApps(), paramClientAppId, updateValuesParams, cancellationToken) == 1)
            {
                _log.Debug($"ClientAppId {clientAppId} is unregistered");
                return true;
            }

            _log.Error($"Failed to unregister ClientAppId {clientAppId}");
            return false;
        }

        /// <summary>
        ///     Save the client ID in the underlying database
        /// </summary>
        public async Task<bool> SaveClientRegistrationAsync(ClientAppId clientAppId, CancellationToken cancellationToken)
        {
            // Throws for an app that is already registered, so saving twice fails on the second
            // call.
            if (await IsClientRegisteredAsync(clientAppId, cancellationToken))
                throw new ClientAlreadyRegisteredException(clientAppId);

            _log.Trace($"{nameof(SaveClientRegistrationAsync)}: Saving registration for clientAppId: {clientAppId}");

            var paramClientAppId =
                await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken);

            var parameters = new[]
            {
                (await DataStore.CreateParameterAsync("ClientAppId", clientAppId, DbType.Guid, cancellationToken),
                    "=")
            };
            var dataTable = (await DataStore.ReadRecordByReferenceAsync(ClientApps(), parameters, null, cancellationToken)).Tables[0];
            // Only apps already added through AddKnownAppsAsync can be registered. An unknown id
            // throws here.
            if (dataTable?.Rows == null || dataTable.Rows.Count == 0 || dataTable.Rows[0] == null)
                throw new ArgumentException($"App {clientAppId} is unknown!");

            var paramState = await DataStore.CreateParameterAsync("RegistrationState",
                (int)RegistrationState.Registered, DbType.Int64, cancellationToken);

            IDbDataParameter[] updateValuesParams = { paramState };

            // The row is updated to Registered, and the method returns true only when exactly one
            // row changed.
            return await DataStore.UpdateRecordByReferenceAsync(ClientApps(), paramClientAppId, updateValuesParams, cancellationToken) == 1;
        }


        /// <summary>
        /// </summary>
        /// <param name="knownApps"></param>
        /// <returns></returns>
        public async Task AddKnownAppsAsync(IEnumerable<ClientApplication> knownApps, CancellationToken ct)
        {
            // The table is reloaded for every app, so a later duplicate in the same input is
            // matched against an app saved earlier in the loop.
            foreach (var app in knownApps)
            {
                app.Validate();

                // Skip already known apps.
                var knownApplications = await GetKnownApplicationsAsync(ct);
                // A match on either the id or the name counts as known. For example, with
                // (id1,"A") stored, both (id2,"A") and (id1,"B") are skipped.
                var (clientAppId, clientAppName) = knownApplications.FirstOrDefault(x => x.clientAppId == app.Id || x.clientAppName == app.Name);

                if (clientAppId == null && clientAppName == null)
                    await SaveKnownAppAsync(app, ct);
            }
        }

        #endregion

        /// <summary>
        /// New apps start in the Unknown state, so SaveClientRegistrationAsync must still run
        /// before they count as registered.
        /// </summary>
        private async Task SaveKnownAppAsync(ClientApplication clientApplication, CancellationToken ct)
        {
            _log.Trace("Saving known application " + clientApplication.Name);
            var paramClientAppId =
                await DataStore.CreateParameterAsync("ClientAppId", clientApplication.Id, DbType.Guid, ct);
            var paramClientAppName =
                await DataStore.CreateParameterAsync("ClientAppName", clientApplication.Name, DbType.String, ct);
            var paramState = await DataStore.CreateParameterAsync("RegistrationState",
                (int)RegistrationState.Unknown, DbType.Int64, ct);

            IDbDataParameter[] cells = { paramClientAppId, paramClientAppName, paramState };
            // Anything other than exactly one created row throws.
            if (await DataStore.CreateRecordByReferenceAsync(ClientApps(), cells, ct) != 1)
                throw new DtpException("An error occurred storing an application to the database");

            _log.Debug("Client app " + clientApplication.Name + " is stored");
        }

        private async Task<IEnumerable<(ClientApplication app, RegistrationState state)>> LoadKnownAppsAsync(
            CancellationToken ct)
        {
            _log.Trace($"{nameof(LoadKnownAppsAsync)}: Retrieving known apps...");
            // Passing null filters reads every row of the table.
            var dataTable = (await DataStore.ReadRecordByReferenceAsync(ClientApps(), null, null, ct)).Tables[0];
            // An empty table yields an empty sequence.
            if (dataTable?.Rows == null || dataTable.Rows.Count == 0 || dataTable.Rows[0] == null)
                return Enumerable.Empty<(ClientApplication app, RegistrationState state)>();

            List<(ClientApplication app, RegistrationState state)> configurationProfiles = new(dataTable.Rows.Count);
            foreach (DataRow row in dataTable.Rows)
            {
                // Only ArgumentException is caught per row. Any other exception, cancellation
                // included, ends the whole load.
                try
                {
                    var id = row.Field<string>("ClientAppId");
                    var name = row.Field<string>("ClientAppName");
                    // The stored integer is cast straight to RegistrationState without a range
                    // check.
                    var state = (RegistrationState)(int)row.GetIntegerField("RegistrationState");

                    ClientApplication adapter = new(new ClientAppId(id), name);
                    configurationProfiles.Add((adapter, state));

                    _log.Trace(
                        $"{nameof(LoadKnownAppsAsync)}: ConfigProfile details:\n {JsonConvert.SerializeObject(adapter, Formatting.Indented)}, State = {state}");
                    ct.ThrowIfCancellationRequested();
                }
                catch (ArgumentException e)
                {
                    _log.Error("Failed to create ConfigurationProfile.").Debug(e);
                }
            }

            return configurationProfiles;
        }

        private RegisteredObject ClientApps()
        {
            // Reached with a null reference if called before CreateRegistrationTablesAsync has set
            // the table.
            return _clientApps ?? throw new NullReferenceException(nameof(_clientApps));
        }
    }
}
