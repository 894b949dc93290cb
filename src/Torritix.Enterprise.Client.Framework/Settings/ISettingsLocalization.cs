using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// A public interface for C# code.
    /// </summary>
    public interface ISettingsLocalization
    {
        /// <summary>
        /// Gets the localized settings item.
        /// </summary>
        LocalizedSettingsItem Get(SettingsName name);
    }
}
