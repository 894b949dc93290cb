using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Agent
{
    /// <summary>
    /// Represents plugin sources manager interface for C# code.
    /// </summary>
    public interface IPluginSourcesManager
    {
        /// <summary>
        /// Returns list of bootstrap plugins.
        /// </summary>
        IEnumerable<string> GetBootstrapPlugins();

        /// <summary>
        /// Returns list of plugins.
        /// </summary>
        IEnumerable<string> GetPlugins();

        /// <summary>
        /// Returns a list of plugins to be licensed depending on the license type.
        /// </summary>
        IEnumerable<string> GetLicensedPlugins(LicenseType licenseType);

        /// <summary>
        /// Returns list of blocked plugins.
        /// </summary>
        IEnumerable<string> GetBlockedPlugins();
    }
}
