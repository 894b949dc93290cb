/*
 * Manages the life cycle of agent plugins, keyed by contract type. Create must run first: it
 * registers every contract plugin already in the storage as a bootstrap plugin, loads and starts
 * one plugin per configured contract name from the plugin folder, starts a maintenance timer and
 * completes CreateTask. Every activation or deactivation operation throws until then. Activation
 * and deactivation requests look up the shared contract-type map and move the plugin through its
 * PluginState, waiting with fixed timeouts on transitions already underway. The timer deactivates
 * plugins idle for too long and resets plugins whose actions failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Agent
{
	public sealed class PluginManager : IPluginManager, IDisposable
	{
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginManager));

		/// <summary>
		/// Registered plugins by contract type, filled only during Create. A contract type can be
		/// added once, so a duplicate makes Dictionary.Add throw and Create fail.
		/// </summary>
		private readonly Dictionary<Type, PluginManager.PluginInfo> _ContractTypePluginInfoMap = new Dictionary<Type, PluginManager.PluginInfo>();
		/// <summary>
		/// Contract types registered from storage in AddBootstrapPlugins, activated first and in
		/// this order by ActivatePlugins.
		/// </summary>
		private readonly List<Type> _BootstrapPluginList = new List<Type>();
		private readonly string _PluginFolder;
		private readonly IPluginSourcesManager _PluginSourcesManager;
		private readonly System.Threading.Timer _UpdatePluginStateTimer;
		private IPluginStorage _Storage;
		/// <summary>
		/// 1 while a Create call owns the loading sequence, 0 otherwise; it is taken through
		/// Interlocked.CompareExchange so only one caller loads at a time.
		/// </summary>
		private int _IsCreateRunning;
		/// <summary>
		/// Completed with true once Create succeeds and never faulted, so a failed Create leaves it
		/// pending for a later attempt.
		/// </summary>
		private readonly TaskCompletionSource<bool> _CreateTaskCompletion;
		/// <summary>
		/// Maps each plugin's SettingsRootName to its contract type; the first plugin registered
		/// under a name keeps it.
		/// </summary>
		private readonly Dictionary<string, Type> _SettingsRootNameToContractTypeMap = new Dictionary<string, Type>();

		private static readonly TimeSpan ON_START_TIMEOUT = TimeSpan.FromSeconds(30d);
		private static readonly TimeSpan ON_ACTIVATE_TIMEOUT = TimeSpan.FromSeconds(30d);
		private static readonly TimeSpan ON_STOP_TIMEOUT = TimeSpan.FromSeconds(30d);
		private static readonly TimeSpan ON_DEACTIVATE_TIMEOUT = TimeSpan.FromSeconds(30d);
		/// <summary>
		/// With checks every UPDATE_PLUGIN_STATE_INTERVAL, an idle Inactive plugin is deactivated
		/// between 10 and 15 minutes after its last request.
		/// </summary>
		private static readonly TimeSpan PLUGIN_INACTIVATE_THRESHOLD = new TimeSpan(0, 10, 0);
		private static readonly TimeSpan UPDATE_PLUGIN_STATE_INTERVAL = new TimeSpan(0, 5, 0);

		public Task CreateTask
		{
			get
			{
				return _CreateTaskCompletion.Task;
			}
		}

		public bool IsCreated
		{
			get
			{
				return CreateTask.IsCompleted;
			}
		}

		public PluginManager(string configPathName, string pluginFolder, IList<string> exclusionList = null)
		{
			if (pluginFolder == null)
			{
				throw new ArgumentNullException("pluginFolder");
			}
			_CreateTaskCompletion = new TaskCompletionSource<bool>();
			_PluginFolder = pluginFolder;
			_PluginSourcesManager = new PluginSourcesManager(configPathName, exclusionList);
			// A due time and period of -1 create the timer disabled; Create starts it only after
			// loading succeeds.
			_UpdatePluginStateTimer = new System.Threading.Timer(new TimerCallback(UpdatePluginStateTimer_Elapsed), null, -1, -1);
		}

		public void Dispose()
		{
			_UpdatePluginStateTimer.Dispose();
		}

		public void Create(IPluginStorage pluginStorage)
		{
			// Cheap check first. A caller that loses the flag race returns at once without waiting
			// and can await CreateTask instead.
			if (!_CreateTaskCompletion.Task.IsCompleted && System.Threading.Interlocked.CompareExchange(ref _IsCreateRunning, 1, 0) == 0)
			{
				// Rechecked after taking the flag because another caller may have finished Create
				// between the first check and the exchange.
				if (!_CreateTaskCompletion.Task.IsCompleted)
				{
					try
					{
						_Storage = pluginStorage;
						AddBootstrapPlugins();
						LoadPlugins();
						_UpdatePluginStateTimer.Change(UPDATE_PLUGIN_STATE_INTERVAL, UPDATE_PLUGIN_STATE_INTERVAL);
						_CreateTaskCompletion.TrySetResult(true);
					}
					catch
					{
						// If loading throws, the partial maps are cleared so a later Create can
						// run the sequence again.
						_ContractTypePluginInfoMap.Clear();
						_BootstrapPluginList.Clear();
						_SettingsRootNameToContractTypeMap.Clear();
						throw;
					}
					finally
					{
						// Released on success and failure alike; once CreateTask is complete the
						// outer check stops any further run.
						_IsCreateRunning = 0;
					}
				}
			}
		}

		public IManagedPlugin ActivatePlugin(Type contractType)
		{
			IManagedPlugin managedPlugin;
			Exception exception;
			// Every false return sets exception. An unknown contract type throws
			// PluginNotFoundException from inside the call instead of returning false.
			if (!TryActivatePlugin(contractType, out managedPlugin, out exception))
			{
				throw exception;
			}
			return managedPlugin;
		}

		public bool TryActivatePlugin(Type contractType, out IManagedPlugin managedPlugin)
		{
			return TryActivatePlugin(contractType, out managedPlugin, out _);
		}

		public IManagedPlugin DeactivatePlugin(Type contractType)
		{
			IManagedPlugin managedPlugin;
			Exception exception;
			if (!TryDeactivatePlugin(contractType, out managedPlugin, out exception))
			{
				throw exception;
			}
			return managedPlugin;
		}

		public bool TryDeactivatePlugin(Type contractType, out IManagedPlugin managedPlugin)
		{
			return TryDeactivatePlugin(contractType, out managedPlugin, out _);
		}

		public void ActivatePlugins()
		{
			VerifyCreated();
			// Counters advance only on success, so the logged "n of m" counts successful
			// activations against the list size.
			int bootstrapIndex = 1;
			int bootstrapCount = _BootstrapPluginList.Count;
			IManagedPlugin managedPlugin;
			// Each failure is logged and the loop goes on, so one plugin cannot keep the rest from
			// activating.
			foreach (Type contractType in _BootstrapPluginList)
			{
				try
				{
					if (TryActivatePlugin(contractType, out managedPlugin))
					{
						_Logger.Info(string.Format("Activated {0}; {1} of {2}", contractType.Name, bootstrapIndex++, bootstrapCount));
					}
					else
					{
						_Logger.Warn("ActivatePlugins: activation of bootstrap plugin for " + contractType.Name + " contract failed.");
					}
				}
				catch (Exception ex)
				{
					_Logger.Error("ActivatePlugins: activation of bootstrap plugin for " + contractType.Name + " contract failed.", ex);
				}
			}
			List<string> list = _PluginSourcesManager.GetPlugins().ToList();
			int index = 1;
			int count = list.Count;
			foreach (string contractName in list)
			{
				Type contract = ContractManager.GetContract(contractName);
				// Names with no known contract type are skipped without a log entry.
				if (contract != null)
				{
					try
					{
						if (TryActivatePlugin(contract, out managedPlugin))
						{
							_Logger.Info(string.Format("Activated {0}; {1} of {2}", contractName, index++, count));
						}
						else
						{
							_Logger.Warn("ActivatePlugins: activation of plugin for " + contractName + " contract failed.");
						}
					}
					catch (Exception ex)
					{
						_Logger.Error("ActivatePlugins: activation of plugin for " + contractName + " contract failed.", ex);
					}
				}
			}
		}

		private bool TryActivatePlugin(Type contractType, out IManagedPlugin managedPlugin, out Exception exception)
		{
			PluginManager.PluginInfo pluginInfo;
			VerifyCreated();
			if (!_ContractTypePluginInfoMap.TryGetValue(contractType, out pluginInfo))
			{
				throw new PluginNotFoundException(string.Format("Plugin with contract type {0} does not exist", contractType));
			}
			managedPlugin = pluginInfo.ManagedPlugin;
			// Stamped before the lock on every request, including ones that fail; the timer's idle
			// check reads it.
			pluginInfo.LastRequestTimestamp = DateTime.UtcNow;
			// One activation of a plugin runs at a time: a concurrent caller waits here and then
			// finds the state the first activation left.
			lock (pluginInfo)
			{
				return TryActivatePlugin(pluginInfo, out exception);
			}
		}

		private bool TryActivatePlugin(PluginManager.PluginInfo pluginInfo, out Exception exception)
		{
			// Startable states break out to run OnActivatePlugin, failed or blocked states return
			// false at once, transitions underway are awaited, and running states report success
			// without touching the plugin.
			switch (pluginInfo.ManagedPlugin.PluginStateInfo.State)
			{
				case PluginState.Initial:
				case PluginState.OnActivateIgnored:
					break;
				// A plugin whose actions failed is deactivated first, so the activation below
				// starts from a reset.
				case PluginState.PluginActionsFailed:
					pluginInfo.ManagedPlugin.OnDeactivatePlugin();
					break;
				case PluginState.Failed:
				case PluginState.NotSupported:
				case PluginState.CommodityNotSupported:
				case PluginState.OutdatedGalveVex:
				case PluginState.ComponentNotInstalled:
				case PluginState.Blocked:
					exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
					return false;
				case PluginState.Activating:
					// Another activation is underway. Success means it reached Inactive within
					// ON_ACTIVATE_TIMEOUT, with no second OnActivatePlugin call.
					if (WaitForState(pluginInfo.ManagedPlugin, PluginState.Inactive, ON_ACTIVATE_TIMEOUT))
					{
						exception = null;
						return true;
					}
					exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
					return false;
				case PluginState.Deactivating:
					// Waits for the deactivation to reach Initial, then falls through to activate
					// again.
					if (!WaitForState(pluginInfo.ManagedPlugin, PluginState.Initial, ON_DEACTIVATE_TIMEOUT))
					{
						exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
						return false;
					}
					break;
				case PluginState.WarningHashMismatch:
				case PluginState.FatalHashMismatch:
					exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
					return false;
				case PluginState.Inactive:
				case PluginState.Active:
				case PluginState.Busy:
				case PluginState.OnStartIgnored:
					exception = null;
					return true;
				default:
					throw new ArgumentOutOfRangeException("PluginState");
			}
			if (!Execute(() => pluginInfo.ManagedPlugin.OnActivatePlugin(), ON_ACTIVATE_TIMEOUT))
			{
				// On timeout the plugin gets the IgnoredOnActivate state info; the activation task
				// is not cancelled and may still finish.
				pluginInfo.ManagedPlugin.PluginStateInfo = PluginStateInfo.IgnoredOnActivate;
				_Logger.Warn("LoadPlugins: OnActivate execution for " + pluginInfo.ContractName + " contract is timed out");
			}
			PluginStateInfo pluginStateInfo = pluginInfo.ManagedPlugin.PluginStateInfo;
			// Only Inactive, Active and Busy count as activated; any other state left by
			// OnActivatePlugin becomes an InvalidPluginStateException.
			if (pluginStateInfo.State == PluginState.Inactive || pluginStateInfo.State == PluginState.Active || pluginStateInfo.State == PluginState.Busy)
			{
				exception = null;
				return true;
			}
			exception = InvalidPluginStateException.Create(pluginStateInfo);
			return false;
		}

		private bool TryDeactivatePlugin(Type contractType, out IManagedPlugin managedPlugin, out Exception exception)
		{
			VerifyCreated();
			PluginManager.PluginInfo pluginInfo;
			if (!_ContractTypePluginInfoMap.TryGetValue(contractType, out pluginInfo))
			{
				throw new PluginNotFoundException(string.Format("Plugin with contract type {0} not exist", contractType));
			}
			managedPlugin = pluginInfo.ManagedPlugin;
			// Inactive and PluginActionsFailed plugins get OnDeactivatePlugin below; Initial,
			// Active, Busy and the two ignored states report success with no call.
			switch (pluginInfo.ManagedPlugin.PluginStateInfo.State)
			{
				case PluginState.Inactive:
				case PluginState.PluginActionsFailed:
					break;
				case PluginState.Failed:
				case PluginState.NotSupported:
				case PluginState.CommodityNotSupported:
				case PluginState.OutdatedGalveVex:
				case PluginState.ComponentNotInstalled:
				case PluginState.Blocked:
					exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
					return false;
				case PluginState.Activating:
					// An activation in progress is awaited until Inactive, then deactivated.
					if (!WaitForState(pluginInfo.ManagedPlugin, PluginState.Inactive, ON_ACTIVATE_TIMEOUT))
					{
						exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
						return false;
					}
					break;
				case PluginState.Deactivating:
					if (WaitForState(pluginInfo.ManagedPlugin, PluginState.Initial, ON_DEACTIVATE_TIMEOUT))
					{
						exception = null;
						return true;
					}
					exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
					return false;
				case PluginState.WarningHashMismatch:
				case PluginState.FatalHashMismatch:
					exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
					return false;
				case PluginState.Initial:
				case PluginState.Active:
				case PluginState.Busy:
				case PluginState.OnActivateIgnored:
				case PluginState.OnStartIgnored:
					exception = null;
					return true;
				default:
					throw new ArgumentOutOfRangeException("PluginState");
			}
			pluginInfo.ManagedPlugin.OnDeactivatePlugin();
			// Success requires the plugin to have reached Initial by the time OnDeactivatePlugin
			// returns.
			if (pluginInfo.ManagedPlugin.PluginStateInfo.State == PluginState.Initial)
			{
				exception = null;
				return true;
			}
			exception = InvalidPluginStateException.Create(pluginInfo.ManagedPlugin.PluginStateInfo);
			return false;
		}

		private void AddBootstrapPlugins()
		{
			string[] blockedPlugins = _PluginSourcesManager.GetBlockedPlugins().ToArray();
			// Every contract plugin already present in storage is registered as a bootstrap
			// plugin, blocked ones included.
			foreach (IContract contractPlugin in _Storage.FindPluginsByType(typeof(IContract)))
			{
				Type implementedContract = ContractManager.GetImplementedContract(contractPlugin);
				string name = implementedContract.Name;
				// A blocked plugin stays registered but gets the Blocked state, so later
				// activation attempts fail with InvalidPluginStateException.
				if (blockedPlugins.Contains(name))
				{
					((IManagedPlugin)contractPlugin).PluginStateInfo = PluginStateInfo.Blocked;
					_Logger.Warn("AddBootstrapPlugins: the plugin for " + name + " contract is blocked");
				}
				_ContractTypePluginInfoMap.Add(implementedContract, new PluginManager.PluginInfo()
				{
					ContractName = name,
					LastRequestTimestamp = DateTime.MinValue,
					ManagedPlugin = (IManagedPlugin)contractPlugin
				});
				_BootstrapPluginList.Add(implementedContract);
				if (!_SettingsRootNameToContractTypeMap.ContainsKey(((IManagedPlugin)contractPlugin).SettingsRootName))
				{
					_SettingsRootNameToContractTypeMap.Add(((IManagedPlugin)contractPlugin).SettingsRootName, implementedContract);
				}
			}
		}

		private void LoadPlugins()
		{
			// One plugin per configured contract name, found in _PluginFolder by file pattern.
			List<string> list = _PluginSourcesManager.GetPlugins().ToList();
			int index = 1;
			int count = list.Count;
			foreach (string contractName in list)
			{
				_Logger.Info(string.Format("{0}: {1}: {2} of {3}", "LoadPlugins", contractName, index++, count));
				// For example, "IFoo" becomes the pattern "Torritix.*.Plugin.Foo.dll".
				string pluginWildcard = ContractNameToPluginWildcard(contractName);
				DirectoryPluginSource directoryPluginSource = new DirectoryPluginSource(_PluginFolder, new string[1]
				{
					pluginWildcard
				}, null);
				List<IContract> contractList = _Storage.LoadPlugins(new PluginSource[1]
				{
					directoryPluginSource
				});
				// No match only logs a warning; unless a bootstrap plugin covers the contract,
				// later requests for it get PluginNotFoundException.
				if (contractList.Count < 1)
				{
					_Logger.Warn("LoadPlugins: No plugins found with \"" + pluginWildcard + "\" pattern");
				}
				else
				{
					if (contractList.Count > 1)
					{
						// An ambiguous match throws, which aborts Create and clears every map
						// filled so far.
						throw new InvalidOperationException("Agent found more than one plugin matching: " + pluginWildcard + ".");
					}
					IManagedPlugin managedPlugin = (IManagedPlugin)contractList.First();
					IContract contract = managedPlugin as IContract;
					if (contract != null)
					{
						// StartPlugin gets ON_START_TIMEOUT. On timeout the plugin is marked
						// IgnoredOnStart and loading moves on to the next name.
						if (!Execute(() => _Storage.StartPlugin(contract), ON_START_TIMEOUT))
						{
							managedPlugin.PluginStateInfo = PluginStateInfo.IgnoredOnStart;
							_Logger.Warn("LoadPlugins: " + contractName + " OnStart timed out");
						}
						_Logger.Info(string.Format("{0}: {1} State: {2}. Reason: {3}.", "LoadPlugins", contractName, managedPlugin.PluginStateInfo.State, managedPlugin.PluginStateInfo.Reason));
					}
					Type contractType = ContractManager.GetContract(contractName);
					// Without a contract type the plugin cannot be keyed, so it is left out of
					// both maps.
					if (contractType == null)
					{
						_Logger.Warn("LoadPlugins: no contract type found for " + contractName);
						continue;
					}
					// Add throws if the contract type was already registered from storage, failing
					// Create.
					_ContractTypePluginInfoMap.Add(contractType, new PluginManager.PluginInfo()
					{
						ContractName = contractName,
						LastRequestTimestamp = DateTime.MinValue,
						ManagedPlugin = managedPlugin
					});
					if (!_SettingsRootNameToContractTypeMap.ContainsKey(managedPlugin.SettingsRootName))
					{
						_SettingsRootNameToContractTypeMap.Add(managedPlugin.SettingsRootName, contractType);
					}
				}
			}
		}

		private void UpdatePluginStateTimer_Elapsed(object state)
		{
			// Skips a tick while the previous one is still running, so ticks never overlap.
			if (!Monitor.TryEnter(_UpdatePluginStateTimer))
			{
				return;
			}
			try
			{
				foreach (PluginManager.PluginInfo pluginInfo in _ContractTypePluginInfoMap.Select(keyValuePair => keyValuePair.Value))
				{
					switch (pluginInfo.ManagedPlugin.PluginStateInfo.State)
					{
						case PluginState.Inactive:
							// Example: a plugin last requested 11 minutes ago exceeds the
							// 10-minute threshold and is deactivated, while one requested 7
							// minutes ago waits for a later tick. A plugin never requested still
							// has DateTime.MinValue and always exceeds it.
							if (DateTime.UtcNow.Subtract(pluginInfo.LastRequestTimestamp) > PLUGIN_INACTIVATE_THRESHOLD)
							{
								_Logger.Info("UpdatePluginStateTimer_Elapsed: PluginManager will deactivate idle plugin " + pluginInfo.ContractName);
								pluginInfo.ManagedPlugin.OnDeactivatePlugin();
								continue;
							}
							continue;
						case PluginState.PluginActionsFailed:
							_Logger.Info("UpdatePluginStateTimer_Elapsed: PluginManager will reset plugin " + pluginInfo.ContractName);
							// The reset runs under the same per-plugin lock as TryActivatePlugin,
							// so it cannot interleave with a request.
							lock (pluginInfo)
							{
								pluginInfo.ManagedPlugin.OnDeactivatePlugin();
								pluginInfo.ManagedPlugin.OnActivatePlugin();
							}
							continue;
						default:
							continue;
					}
				}
			}
			finally
			{
				Monitor.Exit(_UpdatePluginStateTimer);
			}
		}

		private void VerifyCreated()
		{
			if (!IsCreated)
			{
				throw new InvalidOperationException("Plugin manager is not created");
			}
		}

		private bool Execute(Action action, TimeSpan timeout)
		{
			using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(timeout))
			{
				TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
				// When the timeout elapses the token completes this task, which ends the wait
				// below.
				CancellationTokenRegistration tokenRegistration = cancellationTokenSource.Token.Register(() => completion.TrySetResult(true));
				try
				{
					Task task = Task.Factory.StartNew(action);
					Task.WaitAny(new Task[2]
					{
						task,
						completion.Task
					});
					// True when the action finished first. IsCompleted is also true for a faulted
					// task, so a throwing action returns true. On timeout the action's task keeps
					// running uncancelled.
					return task.IsCompleted;
				}
				finally
				{
					tokenRegistration.Dispose();
				}
			}
		}

		private bool WaitForState(IManagedPlugin managedPlugin, PluginState state, TimeSpan timeout)
		{
			using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(timeout))
			{
				TaskCompletionSource<bool> completion = new TaskCompletionSource<bool>();
				// The timeout resolves the wait with false.
				CancellationTokenRegistration tokenRegistration = cancellationTokenSource.Token.Register(() => completion.TrySetResult(false));
				PluginStateChangedEventHandler stateChangedHandler = (sender, e) =>
				{
					try
					{
						// A transition into the requested state completes the wait.
						if (e.ValueTo.State != state)
							return;
						completion.TrySetResult(true);
					}
					catch (Exception ex)
					{
						completion.TrySetException(ex);
					}
				};
				try
				{
					managedPlugin.PluginStateChanged += stateChangedHandler;
					try
					{
						// A state reached before the subscription completes the wait as well.
						if (managedPlugin.PluginStateInfo.State == state)
						{
							completion.TrySetResult(true);
						}

						// Blocks the calling thread until the state arrives or the timeout fires;
						// an exception set by the handler surfaces here as an AggregateException.
						return completion.Task.Result;
					}
					finally
					{
						// Unsubscribing in finally keeps the handler from outliving the wait.
						managedPlugin.PluginStateChanged -= stateChangedHandler;
					}
				}
				finally
				{
					tokenRegistration.Dispose();
				}
			}
		}

		private string ContractNameToPluginWildcard(string contractName)
		{
			// Only one leading "I" is removed; names without it are used as they are.
			if (contractName.StartsWith("I"))
			{
				contractName = contractName.Substring(1);
			}

			return "Torritix.*.Plugin." + contractName + ".dll";
		}

		public Type FindContractTypeBySettingsRootName(string settingsRootName)
		{
			Type type;
			// Returns null when no plugin registered this settings root name.
			this._SettingsRootNameToContractTypeMap.TryGetValue(settingsRootName, out type);
			return type;
		}

		/// <summary>
		/// Per-plugin record kept in the map; the instance also serves as the lock guarding
		/// activation and resets.
		/// </summary>
		private class PluginInfo
		{
			public string ContractName { get; set; }

			public IManagedPlugin ManagedPlugin { get; set; }

			/// <summary>
			/// UTC time of the latest activation request, DateTime.MinValue until the first one.
			/// </summary>
			public DateTime LastRequestTimestamp { get; set; }
		}
	}

	[ExcludeFromCodeCoverage]
	public class PluginNotFoundException : Exception
	{
		public PluginNotFoundException()
		{
		}

		public PluginNotFoundException(string message)
			: base(message)
		{
		}

		public PluginNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
