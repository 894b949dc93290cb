using System;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Common.PluginConditions
{
    /// <summary>
    /// State a plugin reports about itself.
    /// </summary>
    public abstract class PluginCondition
    {
    }

    /// <summary>The plugin does its work.</summary>
    public class PluginRunningCondition : PluginCondition
    {
    }

    /// <summary>The plugin cannot do its work.</summary>
    public class PluginErrorCondition : PluginCondition
    {
    }

    /// <summary>
    /// A plugin that reports its condition and tells when it changes.
    /// </summary>
    public interface IFrameworkPluginConditionNotification
    {
        Task<PluginCondition> CurrentConditionAsync();

        /// <summary>Raised after the condition has changed; the sender is the plugin.</summary>
        event EventHandler PluginConditionChangeHandler;
    }
}
