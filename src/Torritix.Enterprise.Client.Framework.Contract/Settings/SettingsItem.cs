using System.Linq;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Enterprise.Client.Framework.Contract.Settings
{
    public enum SettingsOwner
    {
        User,
    }

    /// <summary>
    /// A setting as a client sees it: name, value and metadata, each with its display text.
    /// </summary>
    public class SettingsItem
    {
        public SettingsOwner Owner { get; }

        public DisplayableValue<SettingsName> Name { get; }

        public DisplayableValue<object> Value { get; }

        public SettingsItemMetadata Metadata { get; }

        public SettingsItem(SettingsOwner owner, DisplayableValue<SettingsName> name, DisplayableValue<object> value, SettingsItemMetadata metadata)
        {
            Owner = owner;
            Name = name;
            Value = value;
            Metadata = metadata;
        }
    }

    public sealed class SettingsItemMetadata
    {
        public DisplayableValue<string> Description { get; }

        public DisplayableValue<string>[] SupportedValues { get; }

        public bool IsReadOnly { get; }

        public bool IsInternal { get; }

        public bool IsLocked { get; }

        /// <summary>
        /// A flag that is left out counts as false.
        /// </summary>
        public SettingsItemMetadata(DisplayableValue<string> description, DisplayableValue<string>[] supportedValues, Optional<bool> isReadOnly, Optional<bool> isInternal, Optional<bool> isLocked)
        {
            Description = description;
            SupportedValues = supportedValues;
            IsReadOnly = isReadOnly.HasValue && isReadOnly.Value;
            IsInternal = isInternal.HasValue && isInternal.Value;
            IsLocked = isLocked.HasValue && isLocked.Value;
        }
    }

    /// <summary>
    /// A change of metadata: only the parts that hold a value are changed.
    /// </summary>
    public sealed class SettingsBaseItemMetadata
    {
        public Optional<string> Description { get; }

        public Optional<string[]> SupportedValues { get; }

        public Optional<bool> IsReadOnly { get; }

        public Optional<bool> IsInternal { get; }

        public Optional<bool> IsLocked { get; }

        public SettingsBaseItemMetadata(Optional<string> description = default, Optional<string[]> supportedValues = default, Optional<bool> isReadOnly = default, Optional<bool> isInternal = default, Optional<bool> isLocked = default)
        {
            Description = description;
            SupportedValues = supportedValues;
            IsReadOnly = isReadOnly;
            IsInternal = isInternal;
            IsLocked = isLocked;
        }

        /// <summary>
        /// Offers the possible values; a setting that needs a restart before it can change is
        /// read-only until then.
        /// </summary>
        public SettingsBaseItemMetadata(Optional<string[]> possibleValues = default, Optional<bool> requiresRestart = default)
            : this(supportedValues: possibleValues, isReadOnly: requiresRestart)
        {
        }
    }
}
