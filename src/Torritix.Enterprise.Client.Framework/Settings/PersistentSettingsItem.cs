using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// A stored setting whose flags are decided by expressions over it (see
    /// PersistentSettingsItemMetadata).
    /// </summary>
    internal sealed class PersistentSettingsItem
    {
        public SettingsName Name { get; set; }

        public object Value { get; set; }

        public PersistentSettingsItemMetadata Metadata { get; set; }
    }

    /// <summary>
    /// What a flag expression decides on.
    /// </summary>
    internal sealed class SettingsModifierContext
    {
        public PersistentSettingsItem Item { get; set; }
    }
}
