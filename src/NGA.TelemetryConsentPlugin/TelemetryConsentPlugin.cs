/*
 * Keeps one system-wide telemetry consent flag in the preference plugin, copies it to the active
 * user's preferences and to a registry value, and lets other plugins read or change it through
 * elevated and unelevated interfaces. A Stateless state machine, driven only from one dedicated
 * thread, runs the startup sequence: wait until the preference plugin runs, check whether system
 * consent is stored, otherwise parse the OOBE files, then apply any consent override found in the
 * registry and wait for later override changes. Event handlers and entry actions never fire the
 * machine directly; they enqueue triggers through QueueTrigger, and StateMachineMain drains that
 * queue in order. Public get and update calls are serialized by a one-slot semaphore and are
 * rejected while the cached condition of the preference plugin is an error condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.Extensions;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using NGA.Common.Helpers;
using NGA.Manager.Interfaces;
using static NGA.TelemetryConsentPlugin.StateMachineDefinitions;
using Newtonsoft.Json;
using Stateless;

namespace NGA.TelemetryConsentPlugin
{
    /// <summary>
    /// The class is published under an elevated interface and an unelevated one; both update paths
    /// below run the same preference writes under the same semaphore and differ only in how they
    /// wrap exceptions.
    /// </summary>
    [Torritix.Client.Framework.Common.Annotations.Publisher(
        Name = PublisherCompany,
        Website = PublisherWebsite,
        Support = PublisherSupport)]
    [Plugin(PluginId, PluginName, PluginOrderGroupType.Default, Version = PluginVersion)]
    [Descriptor(Description = PluginDescription)]
    [PluginRequires(Id = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}", Version = PluginVersion, AllowDynamicResolving = true)]
    [PublishedUnelevatedInterface(typeof(ITelemetryConsentUpdateUnelevated))]
    [PublishedInterface(typeof(ITelemetryConsentUpdate), typeof(IFrameworkPluginConditionNotification))]
    public class TelemetryConsentPlugin : IAgentPlugin, ITelemetryConsentUpdate, ITelemetryConsentUpdateUnelevated, ITelemetryConsent, IFrameworkPluginConditionNotification
    {
        #region Plugin Constant Declarations
        /// <summary>
        /// Log identifier handed to TelemetryConsentPluginParams by the public constructor.
        /// </summary>
        private const string LogId = "TelmConsentPgn";
        private const string PluginName = "Telemetry Consent Plugin";
        /// <summary>
        /// One value serves as plugin version, plugin API version and the version required of the
        /// dependency declared in the attributes.
        /// </summary>
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// Parsed with new Guid in GetAgentPluginInfo, so it must stay a valid GUID string or that
        /// call throws FormatException.
        /// </summary>
        private const string PluginId = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}";
        private const string PluginDescription = "System level Telemetry Consent Plugin";
        private const string PublisherCompany = "Torritix Inc";
        private const string PublisherWebsite = "https://torritix.example";
        private const string PublisherSupport = "Contact DCF Team.";
        /// <summary>
        /// Consent value written when the OOBE file parse reports TelemetryParseResponse.Consent.
        /// </summary>
        private const bool ConsentConfirmed = true;
        private readonly IAgent _agent;
        private readonly ILog _log;
        private readonly ITelemetryConsentPluginRegistryHelper _telemetryConsentRegistryHelper;
        /// <summary>
        /// Token of _cancellationTokenSource, copied once in the constructor; StopOnEntry cancels
        /// it, after which GetTelemetryConsentAsync can no longer wait on _lock and condition
        /// refresh tasks are cancelled.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Preference id of the system-level record, a JSON-serialized TelemetryConsentPreference;
        /// UpdateSystemTelemetryConsent writes it and GetSystemTelemetryConsent and
        /// CheckSystemTelemetryConsentExists read it.
        /// </summary>
        private readonly Guid _telemetryConsentPreferenceId = new Guid("{82C4B570-CA3C-4657-A19B-5FB63DED76E7}");
        /// <summary>
        /// Preference id of the per-user record, a JSON-serialized TelemetryPreference written by
        /// UpdateUserTelemetryConsent for the active session's SID.
        /// </summary>
        private readonly Guid _telemetryPreferenceId = new Guid("{E458696A-82E3-4904-9391-784483F0B17E}");
        /// <summary>
        /// Guards only _pluginCondition, through the PluginCondition property.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLockSlim = new ReaderWriterLockSlim();
        /// <summary>
        /// One-slot semaphore that lets only one public get or update call at a time reach the
        /// preference plugin.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Kept so Dispose can unsubscribe from the preference plugin's condition change event.
        /// </summary>
        private IFrameworkPluginConditionNotification _preferencePluginCondition;
        private IPreference _preferencesPlugin;
        /// <summary>
        /// Starts as an error condition, so ValidatePreferencePlugin rejects all public calls until
        /// the preference plugin has been reported running.
        /// </summary>
        private PluginCondition _pluginCondition = new PluginErrorCondition();
        /// <summary>
        /// Invoked once in the constructor; a null result is filled in later by
        /// ResolvePreferencePlugin when the plugin manager reports the preference plugin started.
        /// </summary>
        private Func<IPreference> GetPreferencePluginFunc { get; }
        /// <summary>
        /// Maps a session id to a SID string; UpdateUserTelemetryConsent skips the user write when
        /// it returns null or whitespace.
        /// </summary>
        private Func<uint, string> GetSidForSessionIdFunc { get; }
        private bool _disposed;
        /// <summary>
        /// Registry override codes: 1 means consent yes and 2 means consent no; null or any other
        /// number counts as no override.
        /// </summary>
        private const int ConsentOverrideYesRegValue = 1;
        private const int ConsentOverrideNoRegValue = 2;
        private const bool ConsentOverrideYes = true;
        private const bool ConsentOverrideNo = false;
        #endregion

        private const string GraphFileName = "TelemetryConsentPluginGraph.dot";
        /// <summary>
        /// Defined our final state machine action
        /// </summary>
        private readonly StateMachine<TelemetryConsentPluginStates, Triggers> _stateMachine;
        /// <summary>
        /// AutoResetEvent used as trigger when to attempt to handle triggers in the queue.
        /// </summary>
        private readonly AutoResetEvent _stateMachineTrigger;
        /// <summary>
        /// Bool to track if plugin is stopped
        /// </summary>
        private bool _pluginStopped;
        /// <summary>
        /// Queue of triggers to be handled by the state machine logic
        /// </summary>
        private readonly Queue<Triggers> _stateMachineTriggerQueue;
        /// <summary>
        /// Thread for the state machine logic
        /// </summary>
        private Thread _stateMachineThread;

        /// <summary>
        /// Interface constructor injection for UnitTest/IOC
        /// </summary>
        /// <param name="agent"></param>
        public TelemetryConsentPlugin(IAgent agent) : this(agent, new TelemetryConsentPluginParams(agent, LogId))
        {

        }

        /// <summary>
        /// Constructor to initialize plugin
        /// </summary>
        /// <param name="agent">Framework interface to exposes API points to interact within the Framework</param>
        /// <param name="param"></param>
        internal TelemetryConsentPlugin(IAgent agent, ITelemetryConsentPluginParams param)
        {
            // Wires up all collaborators and configures the state machine, but starts nothing; the
            // machine thread is created only in OnStartPlugin, and triggers queued before that
            // wait in the queue.
            _agent = agent;
            _log = param.Log;

            // Subscribed before anything else so a preference plugin start reported at any later
            // point reaches PluginManager_PluginsStarted.
            _agent.PluginManager.PluginsStarted += PluginManager_PluginsStarted;

            _cancellationToken = _cancellationTokenSource.Token;

            GetPreferencePluginFunc = param.GetPreferencePluginFunc;
            // May be null here when the preference plugin has not been created yet; public calls
            // then fail in ValidatePreferencePlugin until it is resolved.
            _preferencesPlugin = GetPreferencePluginFunc.Invoke();

            GetSidForSessionIdFunc = param.GetSidForSessionIdFunc;

            _telemetryConsentRegistryHelper = param.RegistryHelper;
            // A change of the watched registry value queues
            // GoToEvaluateOverrideConsentRegistryValue through OnConsentOverrideRegValueChange.
            _telemetryConsentRegistryHelper.RegistryChangeDetected += OnConsentOverrideRegValueChange;

            _stateMachineTriggerQueue = new Queue<Triggers>();
            // Created signaled, so the first WaitOne in StateMachineMain returns at once and any
            // triggers queued before the thread started are drained without waiting for another
            // Set.
            _stateMachineTrigger = new AutoResetEvent(initialState: true);
            // The machine leaves Start only on GoToRunning or GoToStop.
            _stateMachine = new StateMachine<TelemetryConsentPluginStates, Triggers>(initialState: TelemetryConsentPluginStates.Start);

            // With this handler Stateless logs a trigger that the current state does not permit
            // instead of throwing, so a trigger arriving in the wrong state is dropped and the
            // state stays unchanged.
            _stateMachine.OnUnhandledTrigger(UnhandledTriggerAction);

            // Configure State Machine
            ConfigureStateMachine();

            // Each occurrence of this framework event copies the stored system consent into the
            // active user's preferences via OnSessionChangeEvent.
            _agent.RegisterForEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", OnSessionChangeEvent);
        }

        /// <summary>
        ///     Gets plugin information
        /// </summary>
        /// <returns>Returns plugin info</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Built fresh on each call from the constant fields; PluginApiVersion reuses
            // PluginVersion.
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
        /// Plugin Load
        /// </summary>
        public void OnStartPlugin()
        {
            // Called once by the framework; the machine thread created here is a foreground thread
            // by default, and its loop ends only after PluginStopped is set.
            _log.Info(nameof(OnStartPlugin) + " started");
            _stateMachineThread = new Thread(StateMachineMain);
            _stateMachineThread.Start();

            _log.Info($"{nameof(OnStartPlugin)} Current state machine state is: {_stateMachine.State}");
            // Until then the machine stays in Start, because only GoToRunning or GoToStop can move
            // it.
            _log.Info($"{nameof(OnStartPlugin)} State machine will transition to next state only when {_preferencesPlugin} is available and in running condition");
        }

        /// <summary>
        /// Plugin Stop
        /// </summary>
        public void OnStopPlugin()
        {
            // A second call finds PluginStopped set and returns at once, so stopping happens only
            // once.
            _log.Info(nameof(OnStopPlugin) + " started");
            if (PluginStopped)
            {
                _log.Info(nameof(OnStopPlugin) + " PluginStopped is already set, returning");
                return;
            }
            // Setting the flag queues GoToStop and signals the loop, which then fires the trigger
            // if it is next in the queue and leaves its loops once it sees the flag.
            PluginStopped = true;
            try
            {
                // A thread that already exited needs no wake-up or join; when OnStartPlugin was
                // never called the thread is null and the Set and Join below do nothing harmful.
                if (_stateMachineThread != null && !_stateMachineThread.IsAlive)
                {
                    return;
                }
                // Wakes the loop so it can observe PluginStopped; Join waits at most one second,
                // after which the reference is dropped whether or not the thread has ended.
                _stateMachineTrigger.Set();
                _stateMachineThread?.Join(1000);
                _stateMachineThread = null;
            }
            catch (ObjectDisposedException e)
            {
                _log.Error(e, $"{nameof(OnStopPlugin)} - Received a ObjectDisposedException stopping the StateMachineMain");
            }
            catch (ThreadStateException e)
            {
                _log.Error(e, $"{nameof(OnStopPlugin)} - Received a ThreadStateException stopping the StateMachineMain");
            }
            catch (Exception e)
            {
                _log.Error(e, $"Exception on {nameof(OnStopPlugin)}");
            }
        }

        /// <summary>
        /// Get the Telemetry Consent Preference
        /// </summary>
        public async Task<bool> GetTelemetryConsentAsync()
        {
            // Returns the system-level consent read from the preference store; a missing, blank or
            // unreadable record becomes GetTelemetryConsentException, while a null plugin or error
            // condition surfaces as the exception from ValidatePreferencePlugin.
            _log.Info(nameof(GetTelemetryConsentAsync) + " started");
            // Waits with the plugin's own token, so after StopOnEntry this throws
            // OperationCanceledException before the try block, and the finally never releases a
            // slot that was not taken.
            await _lock.WaitAsync(_cancellationToken);
            try
            {
                ValidatePreferencePlugin();

                // GetSystemTelemetryConsent returns null both for no record and for a failed read,
                // so both end in the exception below.
                var telemetryConsentPreferenceData = await GetSystemTelemetryConsent();
                _log.Info($"Preference data received from database {telemetryConsentPreferenceData}");

                if (telemetryConsentPreferenceData != null)
                {
                    return telemetryConsentPreferenceData.Value;
                }

                throw new GetTelemetryConsentException("No preference data available");
            }
            catch (GetTelemetryConsentException e)
            {
                // Both handlers log and rethrow the original exception unchanged.
                _log.Error(e, nameof(GetTelemetryConsentAsync) + " failed");
                throw;
            }
            catch (Exception e)
            {
                _log.Error(e, nameof(GetTelemetryConsentAsync) + " failed");
                throw;
            }
            finally
            {
                // Released on every path once the wait succeeded, including validation failures.
                _lock.Release();
                _log.Info($"{nameof(GetTelemetryConsentAsync)} unlock");;
            }
        }

        /// <summary>
        /// Event is raised when Consent Preferences gets changed.
        /// </summary>
        public event EventHandler TelemetryConsentChanged;

        /// <summary>
        /// Updates Telemetry Consent in System and user context to be used by this/other plugins.
        /// </summary>
        /// <param name="customerConsent"></param>
        /// <param name="cancellationToken"></param>
        public async Task UpdateTelemetryConsentAsync(bool customerConsent, CancellationToken cancellationToken)
        {
            // Writes the consent to the system and user preferences, updates the registry value
            // and notifies listeners, all while holding _lock.
            _log.Trace($"{nameof(UpdateTelemetryConsentAsync)} started, with customerConsent value {customerConsent}");
            // Checked once before waiting on the lock and again after acquiring it, since the wait
            // may last while another caller holds the lock.
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            try
            {
                ValidatePreferencePlugin();
                cancellationToken.ThrowIfCancellationRequested();
                // A user-level failure is logged and swallowed inside UpdateUserTelemetryConsent;
                // only a system-level failure reaches the catch below as
                // SetTelemetryConsentException.
                await UpdateTelemetryConsentPreference(customerConsent);
                // Reached only after the preference write succeeded; the helper is called with
                // true here whatever customerConsent is.
                _telemetryConsentRegistryHelper.UpdateTelemetryConsentRegistry(true);

                // Copied to a local so a concurrent unsubscribe cannot null the field between the
                // check and the call; handlers run fire-and-forget with CancellationToken.None, so
                // this method does not wait for them.
                var handler = TelemetryConsentChanged;
                handler?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
             
            }
            catch (SetTelemetryConsentException e)
            {
                // SetTelemetryConsentException is wrapped again under this method's name; any
                // other exception, including cancellation thrown after the lock was taken, is
                // rethrown as is.
                _log.Error(e, nameof(UpdateTelemetryConsentAsync) + " failed");
                throw new SetTelemetryConsentException(nameof(UpdateTelemetryConsentAsync) + " failed", e);
            }
            catch (Exception e)
            {
                _log.Error(e, nameof(UpdateTelemetryConsentAsync) + " failed");
                throw;
            }
            finally
            {
                _lock.Release();
                _log.Info($"{nameof(UpdateTelemetryConsentAsync)} unlock");;
            }
        }

        /// <summary>
        /// Updates Telemetry Consent in System and user context to be used by this/other plugins.
        /// </summary>
        /// <param name="customerConsent"></param>
        /// <param name="cancellationToken"></param>
        public async Task UpdateTelemetryConsentUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken)
        {
            // Same steps as UpdateTelemetryConsentAsync for callers of the unelevated interface;
            // the difference is in the catch blocks.
            _log.Trace($"{nameof(UpdateTelemetryConsentUnelevatedAsync)} started, with customerConsent value {customerConsent}");
            // Cancellation before the lock escapes as OperationCanceledException; cancellation
            // detected after the lock is taken is caught below and wrapped like any other failure.
            cancellationToken.ThrowIfCancellationRequested();
            await _lock.WaitAsync(cancellationToken);
            try
            {
                ValidatePreferencePlugin();
                cancellationToken.ThrowIfCancellationRequested();
                await UpdateTelemetryConsentPreference(customerConsent);
                _telemetryConsentRegistryHelper.UpdateTelemetryConsentRegistry(true);

                var handler = TelemetryConsentChanged;
                handler?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
            }
            catch (SetTelemetryConsentException e)
            {
                _log.Error(e, nameof(UpdateTelemetryConsentAsync) + " failed");
                throw new SetTelemetryConsentException(nameof(UpdateTelemetryConsentAsync) + " failed", e);
            }
            catch (Exception e)
            {
                // Every failure other than SetTelemetryConsentException is also turned into
                // SetTelemetryConsentException, so unelevated callers see one exception type after
                // the lock is acquired.
                _log.Error(e, nameof(UpdateTelemetryConsentUnelevatedAsync) + " failed");
                throw new SetTelemetryConsentException(nameof(UpdateTelemetryConsentUnelevatedAsync) + " failed", e);
            }
            finally
            {
                // Released on every path once the wait succeeded.
                _lock.Release();
                _log.Info($"{nameof(UpdateTelemetryConsentUnelevatedAsync)} unlock");;
            }
        }

        /// <summary>
        /// Notification that the framework plugin condition has changed
        /// </summary>
        public event EventHandler PluginConditionChangeHandler;

        /// <summary>
        /// Returns IFramework plugin condition
        /// </summary>
        /// <returns>Plugin condition</returns>
        public Task<PluginCondition> CurrentConditionAsync()
        {
            _log.Trace($"{nameof(CurrentConditionAsync)}: Started");
            // Returns the cached condition under the read lock without calling the preference
            // plugin; it mirrors the preference plugin's condition as last fetched by
            // UpGetPreferencePluginConditionAsync.
            return Task.FromResult(PluginCondition);
        }

        /// <summary>
        /// Validate the IPreference plugin status before proceeding with Telemetry Consent Operations.
        /// </summary>
        /// <returns></returns>
        private void ValidatePreferencePlugin()
        {
            // Throws NullReferenceException when no preference plugin has been obtained, either
            // from the constructor's function or from ResolvePreferencePlugin.
            if (_preferencesPlugin == null)
            {
                throw new NullReferenceException("ValidatePreferencePlugin failed, Preference Plugin is not available");
            }

            // The cached condition starts as an error condition and changes only when
            // UpGetPreferencePluginConditionAsync reports otherwise, so calls made before that
            // first refresh are rejected here.
            if (PluginCondition is PluginErrorCondition)
            {
                throw new InvalidOperationException("ValidatePreferencePlugin failed, Preference Plugin is in PluginErrorCondition");
            }

            return;
        }

        private void OnSessionChangeEvent(object sender, EventManagerArgs e)
        {
            _log.Info($"{nameof(OnSessionChangeEvent)} started");
            // Runs on the thread pool so the event dispatcher is not blocked; unlike the public
            // methods it neither takes _lock nor checks the plugin condition.
            Task.Run(async () =>
                {
                    try
                    {
                        _log.Info($"{nameof(OnSessionChangeEvent)} Updating user preference from system preference");
                        var systemConsent = await GetSystemTelemetryConsent();
                        // When no system consent is stored, or reading it failed, the user
                        // preference is left untouched.
                        if (systemConsent != null)
                        {
                            await UpdateUserTelemetryConsent(systemConsent.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions inside the task are logged here rather than left unobserved
                        // on the task.
                        _log.Error(nameof(OnSessionChangeEvent) + $" Updating User Telemetry Consent failed", e);
                    }
                });
        }

        /// <summary>
        /// Local PluginCondition reference storage
        /// </summary>
        private PluginCondition PluginCondition
        {
            // Reads take a read lock, so they can run alongside each other and alongside a setter
            // holding the upgradeable lock.
            get
            {
                try
                {
                    _readerWriterLockSlim.EnterReadLock();
                    return _pluginCondition;
                }
                finally
                {
                    _readerWriterLockSlim.ExitReadLock();
                }
            }
            set
            {
                try
                {
                    // Only one thread at a time can hold the upgradeable lock, so the compare and
                    // the write below cannot interleave with another setter.
                    _readerWriterLockSlim.EnterUpgradeableReadLock();
                    // Assigning a value that compares equal with == neither writes nor raises
                    // PluginConditionChangeHandler.
                    if (_pluginCondition == value)
                    {
                        return;
                    }

                    try
                    {
                        _readerWriterLockSlim.EnterWriteLock();
                        _pluginCondition = value;
                    }
                    finally
                    {
                        _readerWriterLockSlim.ExitWriteLock();
                    }

                    // Raised after the write lock is released but before the upgradeable lock is,
                    // so no other setter can change the value until the handlers return.
                    PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    _readerWriterLockSlim.ExitUpgradeableReadLock();
                }
            }
        }

        /// <summary>
        /// Listener for framework plugins started event.
        /// This listener will listen for Settings plugin starting and register for
        /// PluginConditionChangeHandler with Settings plugin
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="pluginsStartedEventArgs"></param>
        private void PluginManager_PluginsStarted(object sender, PluginsStartedEventArgs pluginsStartedEventArgs)
        {
            // Reacts only to a started batch that contains the preference plugin: resolves it,
            // subscribes to its condition changes when it offers them, and refreshes the cached
            // condition.
            _log.Trace("PluginManager_PluginsStarted Telemetry Consent Plugin started");

            // A null argument, null list or empty list ends the handler without any logging of
            // plugins.
            if (pluginsStartedEventArgs?.ChangedPlugins == null || !pluginsStartedEventArgs.ChangedPlugins.Any())
            {
                _log.Trace("PluginManager_PluginsStarted No plugins available.");
                return;
            }

            // This loop only logs each started plugin's name and id; it changes no state.
            foreach (IFrameworkPlugin plugin in pluginsStartedEventArgs.ChangedPlugins)
            {
                var pluginInfo = _agent.PluginManager.GetPluginInfo(plugin);
                if (pluginInfo != null)
                {
                    _log.Info($"{nameof(PluginManager_PluginsStarted)} changed plugin info: " +
                        $"Name: {pluginInfo.Name}, Id: {pluginInfo.Id}");
                }
            }

            // Batches that do not include an IPreference implementation are ignored.
            if (!pluginsStartedEventArgs.ChangedPlugins.OfType<IPreference>().Any())
            {
                return;
            }

            // Returns true at once when the plugin was already obtained in the constructor.
            if (!ResolvePreferencePlugin())
            {
                return;
            }

            // Each batch that contains the preference plugin reaches this point again and adds
            // another subscription to the same handler.
            if (_preferencesPlugin is IFrameworkPluginConditionNotification preferencePluginConditionNotification)
            {
                // Preference plugin exposes PluginCondition notification, so register for the condition change notification
                _preferencePluginCondition = preferencePluginConditionNotification;
                _preferencePluginCondition.PluginConditionChangeHandler += PreferencePluginCondition_PluginConditionChangeHandler;
            }

            // Runs even when the plugin offers no condition notification; in that case the refresh
            // treats the plugin as running.
            UpGetPreferencePluginConditionAsync();
        }

        /// <summary>
        /// Eventhandler to capture preference plugin condition change notifications
        /// </summary>
        private void PreferencePluginCondition_PluginConditionChangeHandler(object sender, EventArgs e)
        {
            // Every condition change reported by the preference plugin refreshes the cached
            // condition and may queue GoToRunning or GoToNotRunning.
            UpGetPreferencePluginConditionAsync();
        }

        /// <summary>
        /// Updates local plugin condition as soon as preference plugin notifies for the
        /// condition change notification.
        /// </summary>
        private void UpGetPreferencePluginConditionAsync()
        {
            // Fetches the preference plugin's condition on the thread pool, stores it in
            // PluginCondition and queues the matching trigger.
            _log.Info(nameof(UpGetPreferencePluginConditionAsync) + " started");
            // Update this plugin's condition as soon as possible.
            Task.Run(async () =>
            {
                // Both a missing plugin and a cancelled token mark the condition as error without
                // queuing a trigger, so the machine stays where it is.
                if (_preferencesPlugin == null || _cancellationToken.IsCancellationRequested)
                {
                    _log.Info("Preferences plugin is null/not available");
                    PluginCondition = new PluginErrorCondition();
                    return;
                }

                // Derived again from the current plugin reference on every refresh, replacing the
                // value set in PluginManager_PluginsStarted.
                _preferencePluginCondition = _preferencesPlugin as IFrameworkPluginConditionNotification;

                // A plugin without condition reporting is treated as running as soon as it exists.
                if(_preferencePluginCondition == null)
                {
                    // Preference plugin does not expose a condition, however actual plugin is available.
                    PluginCondition = new PluginRunningCondition();
                    _log.Info(nameof(UpGetPreferencePluginConditionAsync) + " preferences plugin is in running condition");
                    QueueTrigger(Triggers.GoToRunning);
                    return;
                }

                // The switch reads the property again; a condition that is neither error nor
                // running queues nothing.
                PluginCondition = await _preferencePluginCondition.CurrentConditionAsync();
                switch (PluginCondition)
                {
                    case PluginErrorCondition _:
                        _log.Info(nameof(UpGetPreferencePluginConditionAsync) + " preferences plugin is in error condition");
                        // GoToNotRunning is not permitted in Start, so before the first running
                        // report this trigger is logged as unhandled and the machine stays in
                        // Start.
                        QueueTrigger(Triggers.GoToNotRunning);
                        break;

                    case PluginRunningCondition _:
                        _log.Info(nameof(UpGetPreferencePluginConditionAsync) + " preferences plugin is in running condition");
                        // GoToRunning is not permitted in EvaluateTelemetryConsent or
                        // EvaluateConsentConfirmedRegistryValue; a repeat running report while in
                        // those states is logged as unhandled and ignored.
                        QueueTrigger(Triggers.GoToRunning);
                        break;
                }
            }, _cancellationToken);
        }

        /// <summary>
        /// Attempts to resolve preference plugin object.
        /// Returns null if plugin is not available.
        /// </summary>
        /// <returns>IPreference reference to the object</returns>
        private bool ResolvePreferencePlugin()
        {
            // A plugin already obtained is kept; the plugin manager is queried only while the
            // field is null.
            if (_preferencesPlugin != null)
            {
                return true;
            }

            // The as cast yields null when the found plugin does not implement IPreference, which
            // is handled like no plugin found.
            _preferencesPlugin = _agent.PluginManager.FindPluginByType(typeof(IPreference))
                as IPreference;

            if (_preferencesPlugin != null)
            {
                _log.Info("ResolvePreferencePlugin Preference plugin is available");
                return true;
            }

            _log.Info("ResolvePreferencePlugin Preference plugin is null/not available");
            return false;
        }

        /// <summary>
        /// Unsubscribing events
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) does the work; repeated calls do nothing after the first.
            Dispose(true);
            GC.SuppressFinalize(obj: this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // Only the explicit path unsubscribes and disposes; the helper received through the
            // constructor's params is disposed here.
            if (disposing)
            {
                _agent.PluginManager.PluginsStarted -= PluginManager_PluginsStarted;

                // Null when the preference plugin never offered condition notifications or was
                // never resolved.
                if (_preferencePluginCondition != null)
                {
                    _preferencePluginCondition.PluginConditionChangeHandler -= PreferencePluginCondition_PluginConditionChangeHandler;
                }

                _telemetryConsentRegistryHelper.RegistryChangeDetected -= OnConsentOverrideRegValueChange;
                _telemetryConsentRegistryHelper.Dispose();
            }
            // Set on both paths so a later call returns at the top.
            _disposed = true;
        }
        #region State Machine

        /// <summary>
        /// Event raised on state change
        /// </summary>
        internal event EventHandler<TelemetryConsentPluginStates> StateChangedEvent;
        /// <summary>
        /// Returns <see langword="true"/> if <see cref="OnStopPlugin"/> is called to stop NGA overall
        /// </summary>
        private bool PluginStopped
        {
            // Read by the machine loop on its own thread and by OnStopPlugin.
            get { return _pluginStopped; }
            set
            {
                // Only a change from false to true queues GoToStop; setting true again does
                // nothing, and setting false only clears the flag.
                if (value == _pluginStopped)
                    return;
                _pluginStopped = value;
                // Fire GoToStop to stop in any state
                if (value)
                    QueueTrigger(Triggers.GoToStop);
            }
        }

        /// <summary>
        /// Update System level Preferences with TelemetryConsent
        /// </summary>
        /// <param name="customerConsent"> </param>
        private async Task UpdateSystemTelemetryConsent(bool customerConsent)
        {
            // Serializes a TelemetryConsentPreference with Newtonsoft.Json and stores it under the
            // system consent id; any failure propagates to UpdateTelemetryConsentPreference.
            var telemetryConsentPref = new TelemetryConsentPreference()
            {
                ConsentConfirmed =  customerConsent
            };
            var telemetryConsentData = JsonConvert.SerializeObject(telemetryConsentPref);
            await _preferencesPlugin?.SetSystemPreferenceAsync(_telemetryConsentPreferenceId, telemetryConsentData);

            _log.Info($"{nameof(UpdateTelemetryConsentPreference)}" +
                      $" SetSystemPreferenceAsync succeeded for TelemetryPreferenceId: {_telemetryConsentPreferenceId}");
        }

        /// <summary>
        /// Update User level Preferences with TelemetryConsent
        /// </summary>
        /// <param name="customerConsent"> </param>
        private async Task UpdateUserTelemetryConsent(bool customerConsent)
        {
            // Writes the consent for the active user only; every failure is logged and swallowed,
            // so a system write done before it is not undone or reported.
            try
            {
                var telemetryPref = new TelemetryPreference()
                {
                    CustomerExperienceImprovement = customerConsent
                };
                var telemetryData = JsonConvert.SerializeObject(telemetryPref);
                // uint.MaxValue from the platform means no active user session.
                var sessionId = Torritix.Client.Framework.Common.Platform.Instance.GetActiveUserSessionId();

                _log.Info($"{nameof(UpdateUserTelemetryConsent)}" +
                    $" User session id for the current user is: {sessionId}");

                // Example: with nobody logged on the session id is uint.MaxValue and the method
                // returns without writing the user preference.
                if (sessionId == uint.MaxValue)
                {
                    _log.Info($"{nameof(UpdateUserTelemetryConsent)} Detected no user session, returning without updating user preference");
                    return;
                }

                // A null or whitespace SID skips the write silently.
                var sid = GetSidForSessionIdFunc.Invoke(sessionId);
                _log.Info("Sid of current user is: " + sid);

                if (!string.IsNullOrWhiteSpace(sid))
                {
                    //Set the user preference based on sid
                    await ((IPreferenceUnelevated)_preferencesPlugin)?.SetUserPreferenceAsync(sid, _telemetryPreferenceId, telemetryData);

                    _log.Trace($"{nameof(UpdateTelemetryConsentPreference)}" +
                        $" SetUserPreferenceAsync succeeded for user sid {sid} and " +
                        $"TelemetryPreferenceId : {_telemetryConsentPreferenceId}");
                }
            }
            catch (Exception e)
            {
                _log.Error($"{nameof(UpdateUserTelemetryConsent)}" + " failed", e);
            }
        }

        /// <summary>
        /// Updates System and user level Preferences with TelemetryConsent
        /// </summary>
        /// <param name="customerConsent"></param>
        private async Task UpdateTelemetryConsentPreference(bool customerConsent)
        {
            // System level first, then user level; when the system write throws, the user write is
            // not attempted.
            try
            {
                _log.Info($"{nameof(UpdateTelemetryConsentPreference)}" +
                    $" invoked with customerConsent as {customerConsent}");

                //System level
                await UpdateSystemTelemetryConsent(customerConsent);

                //User level
                await UpdateUserTelemetryConsent(customerConsent);
            }
            catch (Exception e)
            {
                // Every failure, whatever its type, becomes SetTelemetryConsentException, which
                // the public update methods catch by type.
                throw new SetTelemetryConsentException(nameof(UpdateTelemetryConsentPreference) + " failed", e);
            }
        }

        /// <summary>
        /// Gets System level Telemetry Consent data.
        /// </summary>
        private async Task<bool?> GetSystemTelemetryConsent()
        {
            // Returns true or false from the stored record, or null for no record, a blank record,
            // a record whose JSON deserializes to null, or any exception.
            try
            {
                var telemetryConsentPreferenceData = await ((IPreferenceUnelevated)_preferencesPlugin)?.GetSystemPreferenceAsync(_telemetryConsentPreferenceId);

                _log.Info($"{nameof(GetSystemTelemetryConsent)} Preference data received from database " + $"{telemetryConsentPreferenceData}");
                // Null and whitespace strings both count as no stored consent.
                if (string.IsNullOrWhiteSpace(telemetryConsentPreferenceData))
                {
                    _log.Info($"{nameof(GetSystemTelemetryConsent)} preferenceData is null");
                    return null;
                }

                var preference = JsonConvert.DeserializeObject<TelemetryConsentPreference>(telemetryConsentPreferenceData);
                return preference?.ConsentConfirmed;
            }
            catch (Exception e)
            {
                // Any failure, including a missing plugin, is logged and reported as null, so
                // callers cannot tell a failed read from an absent record.
                _log.Error(e, nameof(GetSystemTelemetryConsent) + " failed");
                return null;
            }
        }

        /// <summary>
        /// Checks if system level Telemetry Consent data exists.
        /// </summary>
        private async Task<bool> CheckSystemTelemetryConsentExists()
        {
            // Asks the preference store whether the system consent record exists; any exception is
            // logged and reported as false.
            try
            {
                var isSystemPreferenceExists = await ((IPreferenceUnelevated)_preferencesPlugin)?.SystemPreferenceExistAsync(_telemetryConsentPreferenceId);

                _log.Info($"{nameof(CheckSystemTelemetryConsentExists)}" +
                    $" - TelemetryConsent data exists received from database as" +
                    $" {isSystemPreferenceExists}");
                return isSystemPreferenceExists;
            }
            catch (Exception e)
            {
                // False here sends EvaluateConsentConfirmedRegistryValue on to ParseOOBEFiles,
                // just as if no record existed.
                _log.Error(e, nameof(CheckSystemTelemetryConsentExists) + " failed");
                return false;
            }
        }

        /// <summary>
        /// OnExit handler for Start State
        /// </summary>
        private void StartOnExit()
        {
            _log.Info($"{nameof(StartOnExit)} started");
        }

        /// <summary>
        /// OnEntry handler for EvaluateTelemetryConsent State
        /// </summary>
        private void EvaluateTelemetryConsentOnEntry()
        {
            _log.Info($"{nameof(EvaluateTelemetryConsentOnEntry)} started");
            // Work runs on the thread pool so Fire returns and the machine thread stays free; the
            // next trigger is queued when the read completes.
            Task.Run(async () =>
            {
                var systemConsent = await GetSystemTelemetryConsent();
                if (systemConsent is null)
                {
                    //Made sure to clean the registry if we don't have the system level preference.
                    _telemetryConsentRegistryHelper.RemoveRegistryKey(TelemetryConsentConstants.TelemetryRegKey, TelemetryConsentConstants.ConsentConfirmedRegValue);
                }
                // Queued whether or not consent was found, so evaluation always proceeds to the
                // existence check.
                QueueTrigger(Triggers.GoToEvaluateConsentConfirmedRegistryValue);
            });
        }

        /// <summary>
        /// OnEntry handler for EvaluateConsentConfirmedRegistryValue State
        /// </summary>
        private void EvaluateConsentConfirmedRegistryValueOnEntry()
        {
            _log.Info($"{nameof(EvaluateConsentConfirmedRegistryValueOnEntry)} started");
            // Example: a stored record queues GoToEvaluateOverrideConsentRegistryValue; a missing
            // record or a failed check queues GoToParseOOBEFiles.
            Task.Run(async () =>
            {
                var isSystemPreferenceExists = await CheckSystemTelemetryConsentExists();
                QueueTrigger(isSystemPreferenceExists ? Triggers.GoToEvaluateOverrideConsentRegistryValue : Triggers.GoToParseOOBEFiles);
            });
        }

        /// <summary>
        /// OnEntry handler for ParseOOBEFiles State
        /// </summary>
        private void ParseOOBEFilesOnEntry()
        {
            _log.Info($"{nameof(ParseOOBEFilesOnEntry)} started");

            // Runs synchronously on the machine thread, so no other trigger is handled until the
            // parse returns.
            TelemetryParseResponse telemetryParseResponse = TelemetryFileTracker.ParseTelemetryFiles(_log);
            _log.Info($"{nameof(ParseOOBEFilesOnEntry)}: ParseTelemetryFiles response is {telemetryParseResponse}");

            // PreferenceSet and NoPreference both skip any consent write; only Consent leads to
            // writing consent; a response outside these three cases queues nothing and the machine
            // waits in this state.
            switch (telemetryParseResponse)
            {
                case TelemetryParseResponse.PreferenceSet:
                    QueueTrigger(Triggers.GoToEvaluateOverrideConsentRegistryValue);
                    break;
                case TelemetryParseResponse.Consent:
                    QueueTrigger(Triggers.GoToUpdateTelemetryConsent);
                    break;
                case TelemetryParseResponse.NoPreference:
                    QueueTrigger(Triggers.GoToEvaluateOverrideConsentRegistryValue);
                    break;
            }
        }

        /// <summary>
        /// OnEntry handler for UpdateTelemetryConsent State
        /// </summary>
        private void UpdateTelemetryConsentOnEntry()
        {
            _log.Info($"{nameof(UpdateTelemetryConsentOnEntry)} started");
            // Writes consent true to system and user preferences and updates the registry value;
            // unlike the public update paths it raises no TelemetryConsentChanged event.
            Task.Run(async () =>
            {
                // If this throws, the exception stays in the task and no trigger is queued, so the
                // machine remains here until GoToRunning, GoToNotRunning or GoToStop arrives.
                await UpdateTelemetryConsentPreference(ConsentConfirmed);
                _telemetryConsentRegistryHelper.UpdateTelemetryConsentRegistry(true);
                QueueTrigger(Triggers.GoToEvaluateOverrideConsentRegistryValue);
            });
        }

        /// <summary>
        /// OnEntry handler for EvaluateOverrideConsentRegistryValue State
        /// </summary>
        private void EvaluateOverrideConsentRegistryValueOnEntry()
        {
            // Runs synchronously on the machine thread and only decides the next state; the
            // override value itself is applied in UpdateTelemetryConsentOverrideOnEntry.
            _log.Info($"{nameof(EvaluateOverrideConsentRegistryValueOnEntry)} started");

            try
            {

                int? consentOverrideVal = _telemetryConsentRegistryHelper.GetConsentOverrideRegistry();
                _log.Info($"ConsentOverride value from registry is {consentOverrideVal}");
                // Example: a registry value of 1 or 2 moves to UpdateTelemetryConsentOverride;
                // null or 3 moves to ListenForOverrideConsentRegistryValueChanged.
                if (consentOverrideVal is ConsentOverrideYesRegValue or ConsentOverrideNoRegValue)
                {
                    QueueTrigger(Triggers.GoToUpdateTelemetryConsentFromOverrideValue);
                }
                else
                {
                    //No override value set
                    QueueTrigger(Triggers.GoToListenForOverrideConsentRegistryChanges);
                    return;
                }
                
            }
            catch (Exception e)
            {
                // After a failed registry read no trigger is queued, and this state does not
                // accept GoToEvaluateOverrideConsentRegistryValue, so only GoToRunning,
                // GoToNotRunning or GoToStop moves the machine on.
                _log.Error(e, "Exception occurred in EvaluateOverrideConsentRegistryValueOnEntry ");
            }
        }
       
        /// <summary>
        /// OnEntry handler for UpdateTelemetryConsentOverride State
        /// </summary>
        private void UpdateTelemetryConsentOverrideOnEntry()
        {
            // Reads the override value again on the pool thread, so a value removed or changed
            // since the evaluation step is still handled correctly.
            Task.Run(async () =>
            {
                _log.Info($"{nameof(UpdateTelemetryConsentOverrideOnEntry)} started");
                int? consentOverrideVal = _telemetryConsentRegistryHelper.GetConsentOverrideRegistry();
                _log.Info($"{nameof(UpdateTelemetryConsentOverrideOnEntry)} consentOverrideVal value is {consentOverrideVal}");

                // Anything other than 1 or 2, including null, goes straight to listening without
                // writing preferences or the registry.
                if(consentOverrideVal is not (ConsentOverrideYesRegValue or ConsentOverrideNoRegValue))
                {
                    _log.Info($"{nameof(UpdateTelemetryConsentOverrideOnEntry)} consentOverrideVal value is {consentOverrideVal}, " +
                        $"so skipping updating preference db and update registry steps");
                    //move to next state as there is no override registry value
                    QueueTrigger(Triggers.GoToListenForOverrideConsentRegistryChanges);
                    return;
                }

                // Example: a value of 1 writes consent true, a value of 2 writes consent false, to
                // both system and user preferences.
                if(consentOverrideVal is ConsentOverrideYesRegValue)
                {
                    await UpdateTelemetryConsentPreference(ConsentOverrideYes);
                }
                else
                {
                    await UpdateTelemetryConsentPreference(ConsentOverrideNo);
                }                    
                
                // As in the public update paths, the helper is called with true whatever the
                // override value was.
                _telemetryConsentRegistryHelper.UpdateTelemetryConsentRegistry(true);

                // The override value is removed once applied, so a later evaluation finds none and
                // goes to listening instead of applying it again; if the removal is itself
                // reported as a registry change, the resulting evaluation takes that path.
                _telemetryConsentRegistryHelper.RemoveRegistryKey(TelemetryConsentConstants.TelemetryConsentOverridePath,
                    TelemetryConsentConstants.ConsentOverrideRegValue);

                // Listeners are notified fire-and-forget with CancellationToken.None, as in the
                // public update methods.
                var handler = TelemetryConsentChanged;
                handler?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, _log);
                               
                // If a preference write above throws, the task faults before this line and the
                // machine stays in UpdateTelemetryConsentOverride.
                QueueTrigger(Triggers.GoToListenForOverrideConsentRegistryChanges);
            });

        }

        /// <summary>
        /// OnEntry handler for ListenForOverrideConsentRegistryValueChanged State
        /// </summary>
        private void ListenForOverrideConsentRegistryValueChangedOnEntry()
        {
            // Idle state; the machine leaves it on a registry change, a condition change of the
            // preference plugin, or stop.
            _log.Info($"{nameof(ListenForOverrideConsentRegistryValueChangedOnEntry)} started");
        }

        /// <summary>
        /// Raised when user click on consent Yes/No then the consent override registry value
        /// is set.
        /// </summary>
        private void OnConsentOverrideRegValueChange(object sender, EventArgs e)
        {
            // Only queues a trigger; it is handled in EvaluateConsentConfirmedRegistryValue,
            // ParseOOBEFiles, UpdateTelemetryConsent, UpdateTelemetryConsentOverride and
            // ListenForOverrideConsentRegistryValueChanged, and logged as unhandled in any other
            // state.
            try
            {
                _log.Info($"Received registry change notification {nameof(OnConsentOverrideRegValueChange)}");
                QueueTrigger(Triggers.GoToEvaluateOverrideConsentRegistryValue);
            }
            catch (Exception exception)
            {
                _log.Error(exception, $"Exception occurred in {nameof(OnConsentOverrideRegValueChange)} ");
            }
        }

        /// <summary>
        /// OnEntry handler for PreferencePluginNotRunning State
        /// </summary>
        private void PreferencePluginNotRunningOnEntry()
        {
            // The machine waits here until GoToRunning restarts evaluation from
            // EvaluateTelemetryConsent, or GoToStop.
            _log.Info($"{nameof(PreferencePluginNotRunningOnEntry)} started");
        }

        /// <summary>
        /// OnEntry handler for Stop State
        /// </summary>
        private void StopOnEntry()
        {
            // Cancelling makes later waits on _lock in GetTelemetryConsentAsync throw and stops
            // condition refresh tasks that have not run yet.
            _log.Info(nameof(StopOnEntry) + " started");
            //Ensure we cancel any async operation in progress
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Configure state machine triggers, states and states graph
        /// </summary>
        private void ConfigureStateMachine()
        {
            // Example path: preference plugin running queues GoToRunning, Start moves to
            // EvaluateTelemetryConsent, no stored record leads to ParseOOBEFiles, a Consent
            // response to UpdateTelemetryConsent, then EvaluateOverrideConsentRegistryValue; a
            // registry value of 2 leads to UpdateTelemetryConsentOverride, which writes false, and
            // the machine ends in ListenForOverrideConsentRegistryValueChanged.
            _log.Info(nameof(ConfigureStateMachine) + " started");
            // OnTransitionCompleted runs after the destination's entry action, so state change
            // listeners hear of a state after its entry work has been started.
            _stateMachine.OnTransitionCompleted(OnTransitionedAction);
            // Start accepts only GoToRunning and GoToStop; every other trigger is logged and
            // ignored.
            _stateMachine
                .Configure(TelemetryConsentPluginStates.Start)
                .OnExit(StartOnExit)
                .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // GoToRunning is not listed here, so a running report while the consent is being
            // evaluated does not restart evaluation.
            _stateMachine
                .Configure(TelemetryConsentPluginStates.EvaluateTelemetryConsent)
                .OnEntry(EvaluateTelemetryConsentOnEntry)
                .Permit(Triggers.GoToEvaluateConsentConfirmedRegistryValue, TelemetryConsentPluginStates.EvaluateConsentConfirmedRegistryValue)
                .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            _stateMachine
                .Configure(TelemetryConsentPluginStates.EvaluateConsentConfirmedRegistryValue)
                .OnEntry(EvaluateConsentConfirmedRegistryValueOnEntry)
                .Permit(Triggers.GoToParseOOBEFiles, TelemetryConsentPluginStates.ParseOOBEFiles)
                .Permit(Triggers.GoToEvaluateOverrideConsentRegistryValue, TelemetryConsentPluginStates.EvaluateOverrideConsentRegistryValue)
                .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // From here on GoToRunning restarts the whole evaluation at EvaluateTelemetryConsent.
            _stateMachine
                .Configure(TelemetryConsentPluginStates.ParseOOBEFiles)
                .OnEntry(ParseOOBEFilesOnEntry)
                .Permit(Triggers.GoToUpdateTelemetryConsent, TelemetryConsentPluginStates.UpdateTelemetryConsent)
                .Permit(Triggers.GoToEvaluateOverrideConsentRegistryValue, TelemetryConsentPluginStates.EvaluateOverrideConsentRegistryValue)
                .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
                .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            _stateMachine
                .Configure(TelemetryConsentPluginStates.UpdateTelemetryConsent)
                .OnEntry(UpdateTelemetryConsentOnEntry)
                .Permit(Triggers.GoToEvaluateOverrideConsentRegistryValue, TelemetryConsentPluginStates.EvaluateOverrideConsentRegistryValue)
                .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
                .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // Accepts GoToEvaluateOverrideConsentRegistryValue, so a registry change during an
            // override write re-enters evaluation once the machine handles it.
            _stateMachine
                .Configure(TelemetryConsentPluginStates.UpdateTelemetryConsentOverride)
                .OnEntry(UpdateTelemetryConsentOverrideOnEntry)
                .Permit(Triggers.GoToEvaluateOverrideConsentRegistryValue, TelemetryConsentPluginStates.EvaluateOverrideConsentRegistryValue)
                .Permit(Triggers.GoToListenForOverrideConsentRegistryChanges, TelemetryConsentPluginStates.ListenForOverrideConsentRegistryValueChanged)
                .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
                .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // Does not accept its own evaluation trigger, so a registry change arriving while in
            // this state is logged as unhandled.
            _stateMachine
               .Configure(TelemetryConsentPluginStates.EvaluateOverrideConsentRegistryValue)
               .OnEntry(EvaluateOverrideConsentRegistryValueOnEntry)
               .Permit(Triggers.GoToUpdateTelemetryConsentFromOverrideValue, TelemetryConsentPluginStates.UpdateTelemetryConsentOverride)
               .Permit(Triggers.GoToListenForOverrideConsentRegistryChanges, TelemetryConsentPluginStates.ListenForOverrideConsentRegistryValueChanged)
               .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
               .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
               .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // The resting state after startup; a registry change sends it back to evaluating the
            // override value.
            _stateMachine
               .Configure(TelemetryConsentPluginStates.ListenForOverrideConsentRegistryValueChanged)
               .OnEntry(ListenForOverrideConsentRegistryValueChangedOnEntry)
               .Permit(Triggers.GoToEvaluateOverrideConsentRegistryValue, TelemetryConsentPluginStates.EvaluateOverrideConsentRegistryValue)
               .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
               .Permit(Triggers.GoToNotRunning, TelemetryConsentPluginStates.PreferencePluginNotRunning)
               .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // Accepts only GoToRunning and GoToStop; registry changes are ignored until the
            // preference plugin runs again.
            _stateMachine
                .Configure(TelemetryConsentPluginStates.PreferencePluginNotRunning)
                .OnEntry(PreferencePluginNotRunningOnEntry)
                .Permit(Triggers.GoToRunning, TelemetryConsentPluginStates.EvaluateTelemetryConsent)
                .Permit(Triggers.GoToStop, TelemetryConsentPluginStates.Stop);

            // No triggers are permitted out of Stop, so every later trigger is logged as unhandled
            // and the machine stays stopped.
            _stateMachine
                .Configure(TelemetryConsentPluginStates.Stop)
                .OnEntry(StopOnEntry);
                
        }

        /// <summary>
        /// Main method to handle state machine trigger operations.
        /// Once handled, this will fire state change event notification to any subscribing event listeners.
        /// </summary>
        private void StateMachineMain()
        {
            // Sole caller of Fire; it runs on the thread from OnStartPlugin, so entry actions
            // never run at the same time as each other.
            _log.Info($"{nameof(StateMachineMain)} started");
            try
            {
                while (!PluginStopped)
                {
                    // Reset on each wake-up so a wake with an empty queue fires nothing.
                    var pluginTrigger = Triggers.None;
                    var queueEntries = 0;
                    // An AutoResetEvent folds several Set calls into one wake-up, which is why the
                    // inner loop keeps draining until the queue is empty.
                    _stateMachineTrigger.WaitOne();
                    do
                    {
                        // Same lock object as QueueTrigger, so enqueue and dequeue never overlap.
                        lock (_stateMachineTriggerQueue)
                        {
                            if (_stateMachineTriggerQueue.Count > 0)
                            {
                                pluginTrigger = _stateMachineTriggerQueue.Dequeue();
                                // Count left after this dequeue; example: three queued triggers
                                // give 2, 1, 0, so all three are fired in order before waiting
                                // again.
                                queueEntries = _stateMachineTriggerQueue.Count;
                            }
                        }

                        try
                        {
                            // Fire runs the destination's entry action on this thread; pool-thread
                            // entry actions queue the next trigger later, which wakes this loop
                            // again.
                            if (pluginTrigger != Triggers.None)
                                _stateMachine?.Fire(pluginTrigger);
                        }
                        catch (Exception ex)
                        {
                            // A failure while handling one trigger is logged and the loop goes on
                            // to the next.
                            _log.Error(ex, $"Exception while handling state machine trigger \"{pluginTrigger}\"");
                        }

                    } while (queueEntries > 0 && !PluginStopped);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, nameof(StateMachineMain) + " - Exception while running main loop");
                // Rethrowing from the thread's start method leaves the exception unhandled, which
                // by default ends the process.
                throw;
            }
        }

        /// <summary>
        /// Event handler for tracking state transition done notification
        /// </summary>
        /// <param name="transition"></param>
        private void OnTransitionedAction(StateMachine<TelemetryConsentPluginStates, Triggers>.Transition transition)
        {
            // Runs on the machine thread after each completed transition.
            _log.Info($"{nameof(OnTransitionedAction)} Source : {transition.Source}, " +
                      $"Destination : {transition.Destination}, Trigger : {transition.Trigger}");

            // Handlers run synchronously on the machine thread, so a slow handler delays every
            // queued trigger.
            StateChangedEvent?.Invoke(this, transition.Destination);
        }

        /// <summary>
        /// Event handler for invalid or unhandled state machine trigger event
        /// </summary>
        /// <param name="state"></param>
        /// <param name="trigger"></param>
        private void UnhandledTriggerAction(TelemetryConsentPluginStates state, Triggers trigger)
        {
            // Called instead of throwing when the current state does not permit the trigger; the
            // state is left unchanged.
            _log.Warning($"{nameof(UnhandledTriggerAction)} - {nameof(TelemetryConsentPluginStates)}" +
                $" {state}, {nameof(Triggers)} {trigger}");
        }

        /// <summary>
        /// Helper handler to queue state machine trigger
        /// </summary>
        /// <param name="trigger"></param>
        private void QueueTrigger(Triggers trigger)
        {
            // Safe to call from any thread, including from within entry actions on the machine
            // thread; it only enqueues and signals and never fires the machine itself.
            _log.Trace(nameof(QueueTrigger) + " started");
            lock (_stateMachineTriggerQueue)
            {
                _log.Trace($"{nameof(QueueTrigger)} lock");
                _stateMachineTriggerQueue.Enqueue(trigger);
            }
            _log.Trace($"{nameof(QueueTrigger)} unlock");
            // Signaled after the lock is released; when the loop is busy, the trigger is still
            // picked up because the inner loop drains until the queue is empty.
            _stateMachineTrigger.Set();
        }
        #endregion
    }
}
