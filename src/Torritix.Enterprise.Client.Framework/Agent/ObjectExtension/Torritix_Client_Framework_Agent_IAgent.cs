using Torritix.Obviria.Scheduler;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Notification;
using System;

namespace Torritix.Enterprise.Client.Framework.Agent.ObjectExtension
{
    /// <summary>
    /// Represents extension class for IAgent interfaces.
    /// </summary>
    public static class Torritix_Client_Framework_Agent_IAgent
    {
        /// <summary>
        /// Finds plugin by contractName.
        /// </summary>
        public static IFrameworkPlugin FindPluginByContractName(this IAgent agent, string contractName, bool throwException)
        {
            // ContractManager resolves the name to a type; a name it cannot resolve is expected to
            // yield null, which the next call reports as an invalid contract rather than a missing
            // plugin.
            Type contractType = ContractManager.GetContract(contractName);

            return FindPluginByType(agent, contractType, throwException);
        }

        /// <summary>
        /// Finds plugin by contractType.
        /// </summary>
        public static IFrameworkPlugin FindPluginByType(this IAgent agent, Type contractType, bool throwException)
        {
            // Check contract type
            if (contractType != null)
            {
                // Get plugin by type
                IFrameworkPlugin plugin = agent.FindPluginByType(contractType);

                // Check that plugin is found
                if (plugin != null)
                {
                    return plugin;
                }

                // Check flag that if an exception must be thrown
                if (throwException)
                {
                    // Reached only when the type is valid but no plugin implements it; without the
                    // flag the method falls through and returns null.
                    throw new ContractNotFoundException("\"" + contractType.Name + "\" contract type is not found");
                }
            }

            // Check flag that if an exception must be thrown
            else if (throwException)
            {
                // A null contract type is reported as an invalid name, since the name overload
                // passes its lookup result here unchanged.
                throw new InvalidContractNameException("\"null\" contract type is not valid");
            }

            // Null is returned for both a missing plugin and a null type when throwException is
            // false.
            return null;
        }

        /// <summary>
        /// Sets agent property.
        /// </summary>
        internal static void SetProperty<T>(this IAgent agent, AgentProperty property, T value)
        {
            // The key is the enum member's name, so renaming a member orphans values stored under
            // the old name.
            agent.DynamicValueSet(property.ToString(), value);
        }

        /// <summary>
        /// Gets agent property.
        /// </summary>
        internal static T GetProperty<T>(this IAgent agent, AgentProperty property)
        {
            // The pattern match returns default(T) both when no value is stored and when the
            // stored value has another type, so callers cannot tell a missing service from a
            // mismatched one.
            return agent.DynamicValueGet(property.ToString()) is T value ? value : default(T);
        }

        /// <summary>
        /// Sets IPluginManager object.
        /// </summary>
        internal static void SetPluginManager(this IAgent agent, IPluginManager pluginManager)
        {
            // Stored as a dynamic value so GetPluginManager can read it back by the same key.
            agent.SetProperty(AgentProperty.PluginManager,pluginManager);
        }

        /// <summary>
        /// Sets IEventManager object.
        /// </summary>
        internal static void SetEventManager(this IAgent agent, IEventManager eventManager)
        {
            agent.SetProperty(AgentProperty.EventManager, eventManager);
        }

        /// <summary>
        /// Sets IScheduler object.
        /// </summary>
        internal static void SetScheduler(this IAgent agent, IScheduler scheduler)
        {
            agent.SetProperty(AgentProperty.Scheduler, scheduler);
        }

        #region Get Agent properties

        /// <summary>
        /// Returns IPluginManager object.
        /// </summary>
        internal static IPluginManager GetPluginManager(this IAgent agent)
        {
            return agent.GetProperty<IPluginManager>(AgentProperty.PluginManager);
        }

        /// <summary>
        /// Returns IEventManager object.
        /// </summary>
        internal static IEventManager GetEventManager(this IAgent agent)
        {
            return agent.GetProperty<IEventManager>(AgentProperty.EventManager);
        }

        /// <summary>
        /// Returns IScheduler object.
        /// </summary>
        internal static IScheduler GetScheduler(this IAgent agent)
        {
            return agent.GetProperty<IScheduler>(AgentProperty.Scheduler);
        }

        #endregion
    }
}
