/*
 * Declares an internal store for persistent settings items, adding write and existence operations
 * to the descriptor it extends.
 */
using System;


using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// A working model for C# code.
    /// </summary>
    internal interface ISettingsStorage : ISettingsDescriptor<PersistentSettingsItem, System.Predicate<SettingsBaseItemMetadata>>
    {
        void Create(PersistentSettingsItem item);
        void Update(PersistentSettingsItem item);
        /// <summary>
        /// Delete and Exists take only the settings name, while Create and Update take the whole
        /// item.
        /// </summary>
        void Delete(SettingsName name);
        bool Exists(SettingsName name);
    }
}
