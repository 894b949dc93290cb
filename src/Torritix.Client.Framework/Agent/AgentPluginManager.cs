using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// The plugins an agent has loaded, in load order, and those of them that are started, in
    /// start order.
    /// </summary>
    internal sealed class AgentPluginManager : IFrameworkPluginManager
    {
        private readonly object _sync = new object();
        private readonly List<IAgentPlugin> _loaded = new List<IAgentPlugin>();
        private readonly List<IAgentPlugin> _started = new List<IAgentPlugin>();
        private readonly ILog _log;

        internal AgentPluginManager(ILog log)
        {
            _log = log;
        }

        public event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        public event EventHandler<PluginsStoppedEventArgs> PluginsStopped;

        internal List<IAgentPlugin> Loaded
        {
            get { lock (_sync) return new List<IAgentPlugin>(_loaded); }
        }

        public IFrameworkPlugin FindPluginByType(Type type) => FindPluginByType(type, PluginResolution.Loaded);

        public IFrameworkPlugin FindPluginByType(Type type, PluginResolution resolution) => FindPluginsByType(type, resolution).FirstOrDefault();

        public T FindPluginByType<T>(PluginResolution resolution) => FindPluginsByType(typeof(T), resolution).OfType<T>().FirstOrDefault();

        public List<IFrameworkPlugin> FindPluginsByType(Type type, PluginResolution resolution)
        {
            lock (_sync)
            {
                return (resolution == PluginResolution.Started ? _started : _loaded).Where(type.IsInstanceOfType).Cast<IFrameworkPlugin>().ToList();
            }
        }

        public FrameworkPluginInfo GetPluginInfo(IFrameworkPlugin plugin)
        {
            var agentPlugin = plugin as IAgentPlugin;
            lock (_sync)
            {
                if (agentPlugin == null || !_loaded.Contains(agentPlugin))
                {
                    return null;
                }
            }

            AgentPluginInfo info = agentPlugin.GetAgentPluginInfo();
            return new FrameworkPluginInfo(info.PluginName, info.PluginGuid);
        }

        internal void AddLoaded(IEnumerable<IAgentPlugin> plugins)
        {
            lock (_sync) _loaded.AddRange(plugins);
        }

        internal void AddStarted(IAgentPlugin plugin)
        {
            lock (_sync) _started.Add(plugin);
        }

        /// <summary>Forgets the started plugins and returns them, last started first.</summary>
        internal List<IAgentPlugin> TakeStarted()
        {
            lock (_sync)
            {
                List<IAgentPlugin> started = Enumerable.Reverse(_started).ToList();
                _started.Clear();
                return started;
            }
        }

        internal void RaisePluginsStarted(IReadOnlyCollection<IFrameworkPlugin> plugins) => Raise(PluginsStarted, new PluginsStartedEventArgs(plugins));

        internal void RaisePluginsStopped(IReadOnlyCollection<IFrameworkPlugin> plugins) => Raise(PluginsStopped, new PluginsStoppedEventArgs(plugins));

        private void Raise<T>(EventHandler<T> handlers, T args) where T : PluginsChangedEventArgs
        {
            foreach (EventHandler<T> handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                try
                {
                    handler(this, args);
                }
                catch (Exception e)
                {
                    _log.Error(e, $"A {typeof(T).Name} handler failed");
                }
            }
        }
    }
}
