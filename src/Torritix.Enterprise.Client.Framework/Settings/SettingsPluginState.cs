using System.Xml.Serialization;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// A public interface for C# code.
    /// </summary>
    public enum SettingsPluginState
    {
        /// <summary>
        /// Plugin is enabled.
        /// </summary>
        Enabled = 0,

        /// <summary>
        /// Plugin is disabled.
        /// </summary>
        Disabled = 1
    }
}
