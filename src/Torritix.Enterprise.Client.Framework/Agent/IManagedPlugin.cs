using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// The agent manages the lifecycle of the plugin
    /// </summary>
    public interface IManagedPlugin
    {
        /// <summary>
        /// Gets the settings root name of the plugin.
        /// </summary>
        /// <value>
        /// The settings root name of the plugin.
        /// </value>
        string SettingsRootName { get; }

        /// <summary>
        /// Occurs when any PluginState property has been changed.
        /// </summary>
        event PluginStateChangedEventHandler PluginStateChanged;

        #region Properties
        
        /// <summary>
        /// Returns or sets plugin state.
        /// </summary>
        [System.Obsolete("This property will be removed soon. Please use PluginStateInfo instead.")]
        PluginState PluginState { get; set; }

        /// <summary>
        /// Returns or sets detailed plugin state information.
        /// </summary>
        PluginStateInfo PluginStateInfo { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// This method is called when the plugin is activated.
        /// </summary>
        void OnActivatePlugin();

        /// <summary>
        /// This method is called when the plugin is deactivated.
        /// </summary>
        void OnDeactivatePlugin();

        #endregion

    }
}
