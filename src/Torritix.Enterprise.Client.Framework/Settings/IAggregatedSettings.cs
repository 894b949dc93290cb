using System;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// A public interface for C# code.
    /// </summary>
    public interface IAggregatedSettings : ISettingsDescriptor<SettingsItem, System.Predicate<SettingsBaseItemMetadata>>
    {
        /// <summary>
        /// Checks by contract name, while the inherited descriptor members work on settings items
        /// and metadata predicates.
        /// </summary>
        bool Exists(string contractName);
    }
}
