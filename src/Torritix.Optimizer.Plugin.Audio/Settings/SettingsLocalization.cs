using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;


namespace Torritix.Optimizer.Plugin.Audio.Settings
{
    /// <summary>
    /// Provide access to localized Settings metadata, based on the settings name.
    /// </summary>
    internal sealed class SettingsLocalization : ISettingsLocalization
    {
        /// <summary>
        /// Retrieve the localized Settings metadata.
        /// </summary>
        /// <param name="name">Settings name</param>
        /// <returns>Settings metadata</returns>
        public LocalizedSettingsItem Get(SettingsName name)
        {
            // Always returns null for every name, so no localized metadata is ever supplied from
            // here.
            return null;
        }
    }
}
