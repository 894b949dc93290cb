using System;
using System.Threading.Tasks;

namespace Torritix.Client.Framework.Common.PluginConditions
{
    /// <summary>
    /// State a plug-in reports about itself.
    /// </summary>
    public abstract class PluginCondition
    {
    }

    /// <summary>The plug-in does its work.</summary>
    public class PluginRunningCondition : PluginCondition
    {
    }

    /// <summary>The plug-in cannot do its work.</summary>
    public class PluginErrorCondition : PluginCondition
    {
    }

    /// <summary>
    /// A plug-in that reports its condition and tells when it changes.
    /// </summary>
    public interface IFrameworkPluginConditionNotification
    {
        Task<PluginCondition> CurrentConditionAsync();

        /// <summary>Raised after the condition has changed; the sender is the plug-in.</summary>
        event EventHandler PluginConditionChangeHandler;
    }
}
