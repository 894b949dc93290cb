using System;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// The settings of one plugin, by names relative to its settings root.
    /// </summary>
    public interface IPluginSettings : ISettingsDescriptor<SettingsItem, Predicate<SettingsBaseItemMetadata>>
    {
    }
}
