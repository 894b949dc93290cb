using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Interfaces.AgentEvents;
using Torritix.Client.Framework.Ipc;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// Host of an agent program. <see cref="Run"/> loads the validly signed plugins that match the
    /// configured wildcards from the agent's own folder, starts them in the order their
    /// requirements give, publishes the configured plugins and blocks until the agent is stopped
    /// (<see cref="Stop"/>, SIGINT/SIGTERM under Mono, Ctrl+C elsewhere); then it stops them.
    /// </summary>
    public sealed class Agent : IAgent, IDisposable
    {
        private readonly IUnifiedAgentConfig _config;
        private readonly TextWriter _logWriter;
        private readonly ILog _log;
        private readonly AgentPluginManager _plugins;
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();
        private readonly ConcurrentDictionary<string, EventManagerHandler> _events = new ConcurrentDictionary<string, EventManagerHandler>();
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);
        private readonly object _lifecycle = new object();
        private RegistryKey _regKeyAppProduct;
        private PublishedInterfaceServer _endpoint;
        private bool _disposed;

        /// <summary>
        /// Opens the agent's log: {LogPrefixName}.log in LogDirectory, or else in the Logs folder
        /// of LogRootFolder.
        /// </summary>
        public Agent(IUnifiedAgentConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            string logDirectory = config.LogDirectory ?? Path.Combine(config.LogRootFolder ?? config.AgentDataDirectory ?? AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(logDirectory);
            var stream = new FileStream(Path.Combine(logDirectory, (config.LogPrefixName ?? config.ProductName) + ".log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _logWriter = TextWriter.Synchronized(new StreamWriter(stream) { AutoFlush = true });
            _log = CreateLogger("Agent", typeof(Agent));
            _plugins = new AgentPluginManager(_log);
            AgentInstance.Current = this;
        }

        public IFrameworkPluginManager PluginManager => _plugins;

        public string AgentDataDirectory => _config.AgentDataDirectory;

        public RegistryKey RegKeyAppProduct => _regKeyAppProduct ?? (_regKeyAppProduct = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\" + _config.ProductName));

        public void DynamicValueSet(string name, object value) => _values[name] = value;

        public object DynamicValueGet(string name) => _values.TryGetValue(name, out object value) ? value : null;

        public ILog CreateLogger(string logId, Type type) => new FileLog(_logWriter, logId + " " + type.Name);

        /// <summary>
        /// Runs the agent until it is stopped. Returns at once, without loading anything, when the
        /// configuration forbids running unelevated and the process is not elevated.
        /// </summary>
        public void Run()
        {
            lock (_lifecycle)
            {
                _log.Info($"{_config.ProductName} {_config.ProductVersion} (agent {_config.AgentGuid:B}) starting");
                if (!_config.AllowUnelevatedExecution && !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    _log.Error($"{_config.ProductName} must run elevated; the agent does not start");
                    return;
                }

                WatchStopSignals();
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                string[] wildcards = _config.PluginWildcards ?? new string[0];
                List<IAgentPlugin> loaded = LoadPlugins<IAgentPlugin>(new PluginSource.PluginSourcesBuilder<IAgentPlugin>(_log).AddDirectory(folder, wildcards).Build());
                if (loaded.Count == 0)
                {
                    _log.Warning($"No plugin matching {string.Join(", ", wildcards)} was loaded from {folder}; the agent runs without plugins");
                }

                List<IFrameworkPlugin> started = loaded.Where(StartOne).Cast<IFrameworkPlugin>().ToList();
                if (started.Count > 0)
                {
                    _plugins.RaisePluginsStarted(started);
                }

                Publish();
                ReportActiveSession();
                _log.Info($"Agent running with {started.Count} plugin(s)");
                _stop.WaitOne();
                _log.Info("Agent stopping");
                _endpoint?.Dispose();
                StopPlugins();
            }
        }

        /// <summary>Makes <see cref="Run"/> stop the plugins and return.</summary>
        public void Stop() => _stop.Set();

        public List<T> LoadPlugins<T>(IEnumerable<IPluginSource> sources) where T : IAgentPlugin
        {
            var created = new List<T>();
            foreach (IPluginSource source in sources)
            {
                foreach (string file in source.GetPluginFiles())
                {
                    string refusal = PluginValidator.GetRefusal(file, _config);
                    if (refusal != null)
                    {
                        _log.Error($"Refused plugin assembly {file}: {refusal}");
                        continue;
                    }

                    Type[] types;
                    try
                    {
                        types = Assembly.LoadFrom(file).GetExportedTypes();
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, $"Cannot load plugin assembly {file}");
                        continue;
                    }

                    foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t) && (source.ExternalInterfaceType == null || source.ExternalInterfaceType.IsAssignableFrom(t))))
                    {
                        ConstructorInfo constructor = type.GetConstructor(new[] { typeof(IAgent) });
                        if (constructor == null)
                        {
                            _log.Warning($"Plugin {type.FullName} has no (IAgent) constructor");
                            continue;
                        }

                        try
                        {
                            created.Add((T)constructor.Invoke(new object[] { this }));
                            _log.Info($"Loaded plugin {type.FullName} from {file}");
                        }
                        catch (TargetInvocationException e)
                        {
                            _log.Error(e.InnerException, $"Plugin {type.FullName} failed to construct");
                        }
                    }
                }
            }

            List<T> ordered = OrderByRequirements(created);
            _plugins.AddLoaded(ordered.Cast<IAgentPlugin>());
            return ordered;
        }

        public bool StartPlugin(IAgentPlugin plugin)
        {
            if (!StartOne(plugin))
            {
                return false;
            }

            _plugins.RaisePluginsStarted(new IFrameworkPlugin[] { plugin });
            return true;
        }

        public IFrameworkPlugin FindPluginByType(Type type) => _plugins.FindPluginByType(type);

        public IEnumerable<IFrameworkPlugin> FindPluginsByType(Type type) => _plugins.FindPluginsByType(type, PluginResolution.Loaded);

        public void RegisterForEvent(string eventName, EventManagerHandler handler) => _events.AddOrUpdate(eventName, handler, (name, handlers) => handlers + handler);

        public void UnregisterForEvent(string eventName, EventManagerHandler handler) => _events.AddOrUpdate(eventName, (EventManagerHandler)null, (name, handlers) => handlers - handler);

        /// <summary>Delivers an event to the handlers registered for its name.</summary>
        public void RaiseEvent(string eventName, object sender, EventManagerArgs args)
        {
            if (_events.TryGetValue(eventName, out EventManagerHandler handlers))
            {
                handlers?.Invoke(sender, args);
            }
        }

        /// <summary>Stops the plugins that are still started and disposes every loaded plugin.</summary>
        public void Dispose()
        {
            Stop();
            lock (_lifecycle)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _endpoint?.Dispose();
                StopPlugins();
                foreach (IAgentPlugin plugin in _plugins.Loaded)
                {
                    try
                    {
                        (plugin as IDisposable)?.Dispose();
                    }
                    catch (Exception e)
                    {
                        _log.Error(e, $"Plugin {plugin.GetType().FullName} failed to dispose");
                    }
                }

                _regKeyAppProduct?.Dispose();
                if (AgentInstance.Current == this)
                {
                    AgentInstance.Current = null;
                }

                _log.Info("Agent stopped");
                _logWriter.Dispose();
            }
        }

        private bool StartOne(IAgentPlugin plugin)
        {
            try
            {
                plugin.OnStartPlugin();
                _plugins.AddStarted(plugin);
                _log.Info($"Started plugin {plugin.GetType().FullName}");
                return true;
            }
            catch (Exception e)
            {
                _log.Error(e, $"Plugin {plugin.GetType().FullName} failed to start");
                return false;
            }
        }

        private void StopPlugins()
        {
            List<IAgentPlugin> stopped = _plugins.TakeStarted();
            foreach (IAgentPlugin plugin in stopped)
            {
                try
                {
                    plugin.OnStopPlugin();
                    _log.Info($"Stopped plugin {plugin.GetType().FullName}");
                }
                catch (Exception e)
                {
                    _log.Error(e, $"Plugin {plugin.GetType().FullName} failed to stop");
                }
            }

            if (stopped.Count > 0)
            {
                _plugins.RaisePluginsStopped(stopped.Cast<IFrameworkPlugin>().ToList());
            }
        }

        /// <summary>
        /// Puts each plugin after the plugins it requires (by id) among those loaded together;
        /// otherwise keeps the load order.
        /// </summary>
        private List<T> OrderByRequirements<T>(List<T> plugins) where T : IAgentPlugin
        {
            var byId = new Dictionary<Guid, T>();
            foreach (T plugin in plugins)
            {
                byId[IdOf(plugin)] = plugin;
            }

            var ordered = new List<T>();
            var visited = new HashSet<IAgentPlugin>();
            void Visit(T plugin)
            {
                if (!visited.Add(plugin))
                {
                    return;
                }

                foreach (PluginRequiresAttribute requirement in plugin.GetType().GetCustomAttributes(typeof(PluginRequiresAttribute), true))
                {
                    Guid.TryParse(requirement.Id, out Guid id);
                    if (byId.TryGetValue(id, out T required))
                    {
                        Visit(required);
                    }
                    else if (!requirement.AllowDynamicResolving && _plugins.Loaded.All(loaded => IdOf(loaded) != id))
                    {
                        _log.Warning($"Plugin {plugin.GetType().FullName} requires plugin {requirement.Id}, which is not loaded");
                    }
                }

                ordered.Add(plugin);
            }

            plugins.ForEach(Visit);
            return ordered;
        }

        /// <summary>
        /// Offers the interfaces of each plugin to publish to the local processes, on the agent's
        /// endpoint (see <see cref="PublishedInterfaceServer"/>): to elevated and to user session
        /// clients.
        /// </summary>
        private void Publish()
        {
            if (!(_config.PluginsToPublish?.Count > 0))
            {
                return;
            }

            var endpoint = new PublishedInterfaceServer(_config.ProductName, _log);
            foreach (Guid id in _config.PluginsToPublish)
            {
                IAgentPlugin plugin = _plugins.Loaded.FirstOrDefault(loaded => IdOf(loaded) == id);
                if (plugin == null)
                {
                    _log.Warning($"Plugin {id:B} to publish is not loaded");
                    continue;
                }

                Type type = plugin.GetType();
                IEnumerable<Type> elevated = type.GetCustomAttributes<PublishedInterfaceAttribute>().SelectMany(a => a.Interfaces);
                IEnumerable<Type> unelevated = type.GetCustomAttributes<PublishedUnelevatedInterfaceAttribute>().SelectMany(a => a.Interfaces);
                endpoint.Publish(plugin, elevated, unelevated);
                _log.Info($"Published plugin {type.FullName}: {string.Join(", ", elevated.Select(t => t.Name))}; unelevated: {string.Join(", ", unelevated.Select(t => t.Name))}");
            }

            try
            {
                endpoint.Start();
                _endpoint = endpoint;
            }
            catch (Exception e)
            {
                _log.Error(e, "Cannot open the agent's endpoint; its interfaces are offered to no other process");
            }
        }

        /// <summary>
        /// Raises the session change event ({B1F1608F-D309-4190-BDC0-80EBF85FD4BD}) for the logon
        /// of the active user's session: the session change the agent sees at its start.
        /// </summary>
        private void ReportActiveSession()
        {
            try
            {
                uint sessionId = Platform.Instance.GetActiveUserSessionId();
                if (sessionId == uint.MaxValue)
                {
                    _log.Info("No user session is active");
                    return;
                }

                _log.Info($"Session {sessionId} is logged on");
                RaiseEvent("{B1F1608F-D309-4190-BDC0-80EBF85FD4BD}", this, new SessionChangeEventArgs(new SessionChangeInfo(SessionChangeEventType.SESSION_LOGON, (int)sessionId)));
            }
            catch (Exception e)
            {
                _log.Error(e, "Cannot report the active user's session");
            }
        }

        private static Guid IdOf(IAgentPlugin plugin)
        {
            try
            {
                return plugin.GetAgentPluginInfo()?.PluginGuid ?? Guid.Empty;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Stops the agent on SIGINT or SIGTERM under Mono (through Mono.Posix, loaded when there),
        /// and on Ctrl+C elsewhere.
        /// </summary>
        private void WatchStopSignals()
        {
            Type unixSignal = Type.GetType("Mono.Unix.UnixSignal, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (unixSignal == null)
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    Stop();
                };
                return;
            }

            Type signum = unixSignal.Assembly.GetType("Mono.Unix.Native.Signum");
            string[] names = { "SIGINT", "SIGTERM" };
            Array signals = Array.CreateInstance(unixSignal, names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                signals.SetValue(Activator.CreateInstance(unixSignal, Enum.Parse(signum, names[i])), i);
            }

            MethodInfo waitAny = unixSignal.GetMethod("WaitAny", new[] { signals.GetType(), typeof(int) });
            new Thread(() =>
            {
                while (!_stop.WaitOne(0))
                {
                    // Returns the index of the signal received, or the timeout when none was.
                    int index = (int)waitAny.Invoke(null, new object[] { signals, 500 });
                    if (index < names.Length)
                    {
                        _log.Info(names[index] + " received");
                        Stop();
                    }
                }

                foreach (IDisposable signal in signals)
                {
                    signal.Dispose();
                }
            }) { IsBackground = true, Name = "Agent stop signals" }.Start();
        }
    }
}
