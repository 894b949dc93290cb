using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent as its plugins see it; handed to each plugin's constructor.
    /// </summary>
    public interface IAgent : IPluginManagerExposer
    {
        string AgentDataDirectory { get; }

        /// <summary>The product's key under HKLM\SOFTWARE\Torritix.</summary>
        RegistryKey RegKeyAppProduct { get; }

        void DynamicValueSet(string name, object value);

        /// <summary>Returns the value set under the name, or null.</summary>
        object DynamicValueGet(string name);

        /// <summary>Returns a logger that writes into the agent's log.</summary>
        ILog CreateLogger(string logId, Type type);

        /// <summary>
        /// Loads the signed plugin assemblies the sources offer, creates every plugin class of
        /// type T through its (IAgent) constructor and returns them ordered by their requirements.
        /// </summary>
        List<T> LoadPlugins<T>(IEnumerable<IPluginSource> sources) where T : IAgentPlugin;

        /// <summary>Starts a loaded plugin; false when its start failed.</summary>
        bool StartPlugin(IAgentPlugin plugin);

        IFrameworkPlugin FindPluginByType(Type type);

        IEnumerable<IFrameworkPlugin> FindPluginsByType(Type type);

        void RegisterForEvent(string eventName, EventManagerHandler handler);

        void UnregisterForEvent(string eventName, EventManagerHandler handler);
    }

    /// <summary>
    /// A plugin hosted by an agent.
    /// </summary>
    public interface IAgentPlugin : IFrameworkPlugin
    {
        AgentPluginInfo GetAgentPluginInfo();

        /// <summary>Called once every plugin of the agent is loaded.</summary>
        void OnStartPlugin();

        /// <summary>Called when the agent stops.</summary>
        void OnStopPlugin();
    }

    /// <summary>
    /// Gives access to the plugin manager of an agent.
    /// </summary>
    public interface IPluginManagerExposer
    {
        IFrameworkPluginManager PluginManager { get; }
    }

    /// <summary>
    /// The plugins an agent has loaded and started.
    /// </summary>
    public interface IFrameworkPluginManager
    {
        /// <summary>Raised with the plugins that have just started.</summary>
        event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        /// <summary>Raised with the plugins that have just stopped.</summary>
        event EventHandler<PluginsStoppedEventArgs> PluginsStopped;

        /// <summary>Returns the first loaded plugin of the type, or null.</summary>
        IFrameworkPlugin FindPluginByType(Type type);

        IFrameworkPlugin FindPluginByType(Type type, PluginResolution resolution);

        T FindPluginByType<T>(PluginResolution resolution);

        List<IFrameworkPlugin> FindPluginsByType(Type type, PluginResolution resolution);

        /// <summary>Returns the name and id of a loaded plugin, or null.</summary>
        FrameworkPluginInfo GetPluginInfo(IFrameworkPlugin plugin);
    }
}
