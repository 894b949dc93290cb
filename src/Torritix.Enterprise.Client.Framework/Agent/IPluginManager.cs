using System;
using System.Threading.Tasks;
using Torritix.Enterprise.Client.Framework.Agent;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// Represents plugin manager interface.
    /// </summary>
    public interface IPluginManager : IDisposable
    {
        /// <summary>
        /// Gets create task.
        /// </summary>
        Task CreateTask { get; }

        /// <summary>
        /// Returns true if plugin manager is created.
        /// </summary>
        bool IsCreated { get; }

        /// <summary>
        /// Create plugin manager.
        /// </summary>
        /// <param name="pluginStorage">The plugin storage.</param>
        void Create(IPluginStorage pluginStorage);

        /// <summary>
        /// Activates plugin.
        /// </summary>
        /// <param name="contractType">The plugin contract type.</param>
        /// <returns>The managed plugin object.</returns>
        IManagedPlugin ActivatePlugin(Type contractType);

        /// <summary>
        /// Tries to activate plugin.
        /// </summary>
        /// <param name="contractType">The plugin contract type.</param>
        /// <param name="managedPlugin">The managed plugin object.</param>
        /// <returns>True if the plugin is activated. Otherwise false.</returns>
        bool TryActivatePlugin(Type contractType, out IManagedPlugin managedPlugin);

        /// <summary>
        /// Deactivates plugin.
        /// </summary>
        /// <param name="contractType">The plugin contract type.</param>
        /// <returns>The deactivated managed plugin object.</returns>
        IManagedPlugin DeactivatePlugin(Type contractType);

        /// <summary>
        /// Tries to deactivate plugin.
        /// </summary>
        /// <param name="contractType">The plugin contract type.</param>
        /// <param name="managedPlugin">The managed plugin object.</param>
        /// <returns>True if the plugin is deactivated. Otherwise false.</returns>
        bool TryDeactivatePlugin(Type contractType, out IManagedPlugin managedPlugin);

        /// <summary>
        /// Activates all plugins in plugin manager using collected order history.
        /// </summary>
        void ActivatePlugins();

        /// <summary>
        /// Returns the contract type by setting root name.
        /// </summary>
        /// <param name="settingsRootName">Settings root name of a plugin.</param>
        Type FindContractTypeBySettingsRootName(string settingsRootName);
    }
}
