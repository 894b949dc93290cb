using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Ipc;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Finds the plugins of the dependency types among those the agent starts and follows their
    /// readiness; a dependency no plugin of the agent has is looked for among the interfaces that
    /// other agents publish (dynamic resolving), again every few seconds until found. The callback hears <see cref="InitializationState.Initialized"/> each time one
    /// dependency is ready (a plugin without readiness notification is ready once started), then
    /// <see cref="InitializationState.InitializationComplete"/> once all of them are.
    /// </summary>
    public sealed class PluginDependencyHelper
    {
        private static readonly TimeSpan RetryPeriod = TimeSpan.FromSeconds(5);
        private readonly IAgent _agent;
        private readonly IDtpLog _log;
        private readonly Type[] _dependencies;
        private readonly Action<InitializationStateEventArgs> _callback;
        private readonly object _sync = new object();
        private readonly HashSet<Type> _watched = new HashSet<Type>();
        private readonly Dictionary<Type, object> _ready = new Dictionary<Type, object>();
        private Timer _retry;

        public PluginDependencyHelper(IAgent agent, IDtpLog log, Type dependency, Action<InitializationStateEventArgs> callback)
            : this(agent, log, new[] { dependency }, callback)
        {
        }

        public PluginDependencyHelper(IAgent agent, IDtpLog log, Type[] dependencies, Action<InitializationStateEventArgs> callback)
        {
            _agent = agent ?? throw new ArgumentNullException(nameof(agent));
            _log = log;
            _dependencies = dependencies;
            _callback = callback;
            // The owner's plugin and its dependencies start together; they are looked for once the
            // agent reports started plugins.
            _agent.PluginManager.PluginsStarted += (s, e) => Resolve();
        }

        /// <summary>The ready dependency of the type, or null.</summary>
        public T GetPlugin<T>()
        {
            lock (_sync)
            {
                return _ready.Values.OfType<T>().FirstOrDefault();
            }
        }

        private void Resolve()
        {
            foreach (Type type in _dependencies)
            {
                object plugin;
                lock (_sync)
                {
                    if (_watched.Contains(type))
                    {
                        continue;
                    }

                    if ((plugin = _agent.PluginManager.FindPluginByType(type, PluginResolution.Started) ?? PublishedInterfaceClient.Find(type)) == null)
                    {
                        _retry = _retry ?? new Timer(state => Resolve(), null, RetryPeriod, RetryPeriod);
                        continue;
                    }

                    _watched.Add(type);
                    if (_watched.Count == _dependencies.Length)
                    {
                        _retry?.Dispose();
                    }
                }

                _log?.Trace($"Found dependency {type.Name}: {plugin.GetType().FullName}");
                if (plugin is IInitializationNotificationSupport notifying)
                {
                    notifying.InitializationStateNotification += (s, e) =>
                    {
                        if (e.CurrentState == InitializationState.Initialized)
                        {
                            OnReady(type, plugin);
                        }
                    };

                    if (notifying.GetCurrentInitializationStateAsync().Result != InitializationState.Initialized)
                    {
                        continue;
                    }
                }

                OnReady(type, plugin);
            }
        }

        private void OnReady(Type type, object plugin)
        {
            bool complete;
            lock (_sync)
            {
                if (_ready.ContainsKey(type))
                {
                    return;
                }

                _ready[type] = plugin;
                complete = _ready.Count == _dependencies.Length;
            }

            _log?.Trace($"Dependency {type.Name} is ready");
            _callback(new InitializationStateEventArgs(InitializationState.Initialized));
            if (complete)
            {
                _callback(new InitializationStateEventArgs(InitializationState.InitializationComplete));
            }
        }
    }
}
