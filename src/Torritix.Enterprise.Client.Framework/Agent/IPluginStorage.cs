using Torritix.Obviria.Scheduler;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Notification;
using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Agent
{
    /// <summary>
    /// Represents plugin storage interface.
    /// </summary>
    public interface IPluginStorage
    {
        /// <summary>
        /// Load plugin list into the storage.
        /// </summary>
        /// <param name="sourceList">The source plugin list.</param>
        List<IContract> LoadPlugins(IEnumerable<PluginSource> sourceList);

        /// <summary>
        /// Start the plugin.
        /// </summary>
        /// <param name="agentPlugin">The plugin.</param>
        bool StartPlugin(IContract agentPlugin);

        /// <summary>
        /// Finds plugin by contract type.
        /// </summary>
        /// <param name="type">The contract type.</param>
        IContract FindPluginByType(Type type);

        /// <summary>
        /// Finds all the plugins which satisfy the search criteria.
        /// </summary>
        /// <param name="type">The contract type.</param>
        IEnumerable<IContract> FindPluginsByType(Type type);

        /// <summary>
        /// Finds plugin by contract type.
        /// </summary>
        /// <param name="contractType">The contract type.</param>
        /// <param name="throwException">The flag that if an exception must be thrown.</param>
        IContract FindPluginByType(Type contractType, bool throwException);

        /// <summary>
        /// Finds plugin by contract name.
        /// </summary>
        /// <param name="contractName">The contract name.</param>
        /// <param name="throwException">The flag that if an exception must be thrown.</param>
        IContract FindPluginByContractName(string contractName, bool throwException);

        /// <summary>
        /// Registers specified event to be handled.
        /// </summary>
        /// <param name="eventName">The event name.</param>
        /// <param name="handler">The event handler.</param>
        void RegisterForEvent(string eventName, EventManagerHandler handler);

        /// <summary>
        /// Tries to activate plugin.
        /// </summary>
        /// <param name="contractType">The plugin contract type.</param>
        /// <param name="managedPlugin">The managed plugin object.</param>
        /// <returns>True if the plugin is activated. Otherwise false.</returns>
        bool TryActivatePlugin(Type contractType, out IManagedPlugin managedPlugin);

        /// <summary>
        /// Activates plugin.
        /// </summary>
        /// <param name="contractType">The plugin contract type.</param>
        /// <returns>The managed plugin object.</returns>
        IManagedPlugin ActivatePlugin(Type contractType);

        /// <summary>
        /// Returns plugin manager object.
        /// </summary>
        IPluginManager GetPluginManager();

        /// <summary>
        /// Returns event manager object.
        /// </summary>
        IEventManager GetEventManager();

        /// <summary>
        /// Returns scheduler object.
        /// </summary>
        IScheduler GetScheduler();
    }
}
