using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// The description of a setting: its text, the values it takes and its flags. The other
    /// constructors take the words some plugins use for the same flags.
    /// </summary>
    public sealed class SettingsMetadata : ConfigMetadata
    {
        public string Description { get; }

        public string[] SupportedValues { get; }

        public bool IsReadOnly { get; }

        public bool IsInternal { get; }

        public bool IsLocked { get; }

        public bool RebootRequired { get; }

        public SettingsMetadata(string description, string[] supportedValues = null, bool isReadOnly = false, bool isInternal = false, bool isLocked = false, bool rebootRequired = false)
        {
            Description = description;
            SupportedValues = supportedValues;
            IsReadOnly = isReadOnly;
            IsInternal = isInternal;
            IsLocked = isLocked;
            RebootRequired = rebootRequired;
        }

        /// <summary>
        /// A value not shown in the installer is internal; an override that is suppressed is locked.
        /// </summary>
        public SettingsMetadata(string description, string[] genericOptions, bool? valueShouldBeVisibleInInstaller, bool? defaultValueShouldBeVisibleInInstaller, bool? suppressOverride)
            : this(description, genericOptions, isInternal: valueShouldBeVisibleInInstaller == false, isLocked: suppressOverride == true)
        {
        }

        /// <summary>
        /// A hidden setting is internal.
        /// </summary>
        public SettingsMetadata(string description, string[] allowedValues, bool allowValuesNotInDiscreteList, bool? readOnly, bool? hidden)
            : this(description, allowValuesNotInDiscreteList ? null : allowedValues, readOnly == true, hidden == true)
        {
        }

        /// <summary>
        /// A setting that is not visible is internal; an enforced one is locked.
        /// </summary>
        public SettingsMetadata(object description = null, string[] supportedValues = null, bool dynamic = false, bool enforced = false, bool visibility = true)
            : this((string)description, supportedValues, isInternal: !visibility, isLocked: enforced)
        {
        }

        /// <summary>
        /// This metadata with the parts the change holds.
        /// </summary>
        public SettingsMetadata Update(SettingsBaseItemMetadata metadata)
        {
            return new SettingsMetadata(
                metadata.Description.HasValue ? metadata.Description.Value : Description,
                metadata.SupportedValues.HasValue ? metadata.SupportedValues.Value : SupportedValues,
                metadata.IsReadOnly.HasValue ? metadata.IsReadOnly.Value : IsReadOnly,
                metadata.IsInternal.HasValue ? metadata.IsInternal.Value : IsInternal,
                metadata.IsLocked.HasValue ? metadata.IsLocked.Value : IsLocked,
                RebootRequired);
        }

        internal SettingsBaseItemMetadata ToBaseItemMetadata()
        {
            return new SettingsBaseItemMetadata(description: Description, supportedValues: SupportedValues, isReadOnly: IsReadOnly, isInternal: IsInternal, isLocked: IsLocked);
        }
    }
}
