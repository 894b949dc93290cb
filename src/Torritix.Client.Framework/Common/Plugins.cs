using System;
using System.Collections.Generic;

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Any plugin of the framework.
    /// </summary>
    public interface IFrameworkPlugin
    {
    }

    /// <summary>
    /// Which plugins a look-up considers.
    /// </summary>
    public enum PluginResolution
    {
        /// <summary>Started plugins only.</summary>
        Started,

        /// <summary>Every loaded plugin, started or not.</summary>
        Loaded,

        /// <summary>Every loaded plugin implementing the interface.</summary>
        ByInterface,

        /// <summary>Every loaded plugin.</summary>
        AllPlugins
    }

    /// <summary>
    /// What an agent plugin tells about itself.
    /// </summary>
    public class AgentPluginInfo
    {
        public string PluginName { get; set; }
        public Guid PluginGuid { get; set; }
        public string PluginVersion { get; set; }
        public string PluginDescription { get; set; }
        public string PluginApiVersion { get; set; }
        public bool PluginEnabled { get; set; }
    }

    /// <summary>
    /// Name and id of a loaded plugin.
    /// </summary>
    public class FrameworkPluginInfo
    {
        public FrameworkPluginInfo(string name, Guid id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }
        public Guid Id { get; }
    }

    /// <summary>
    /// Plugins whose state has just changed.
    /// </summary>
    public abstract class PluginsChangedEventArgs : EventArgs
    {
        protected PluginsChangedEventArgs(IReadOnlyCollection<IFrameworkPlugin> changedPlugins)
        {
            ChangedPlugins = changedPlugins;
        }

        public IReadOnlyCollection<IFrameworkPlugin> ChangedPlugins { get; }
    }

    public class PluginsStartedEventArgs : PluginsChangedEventArgs
    {
        public PluginsStartedEventArgs(IReadOnlyCollection<IFrameworkPlugin> changedPlugins) : base(changedPlugins)
        {
        }
    }

    public class PluginsStoppedEventArgs : PluginsChangedEventArgs
    {
        public PluginsStoppedEventArgs(IReadOnlyCollection<IFrameworkPlugin> changedPlugins) : base(changedPlugins)
        {
        }
    }

    /// <summary>
    /// Handles an agent event registered by name.
    /// </summary>
    public delegate void EventManagerHandler(object sender, EventManagerArgs e);

    /// <summary>
    /// Data of an agent event.
    /// </summary>
    public class EventManagerArgs : EventArgs
    {
        public new static readonly EventManagerArgs Empty = new EventManagerArgs();
    }
}
