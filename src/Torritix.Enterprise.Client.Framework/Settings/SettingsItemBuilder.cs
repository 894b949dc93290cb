using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Builds the items of one plugin: the name gets the plugin's settings root in front, and
    /// the texts come from the plugin's localization where it has one.
    /// </summary>
    public sealed class SettingsItemBuilder
    {
        private readonly string _RootName;
        private readonly ISettingsLocalization _Localization;

        internal SettingsItemBuilder(string rootName, ISettingsLocalization localization)
        {
            _RootName = rootName;
            _Localization = localization;
        }

        /// <summary>The full name of a name relative to the settings root.</summary>
        public string GetFullName(SettingsName name)
        {
            return _RootName + "." + (string)name;
        }

        /// <summary>
        /// True when the pattern matches the full name: '*' stands for any text, '?' for one
        /// character; case is ignored.
        /// </summary>
        public bool IsMatch(string pattern, SettingsName name)
        {
            var expression = "^" + Regex.Escape(pattern ?? "*").Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(GetFullName(name), expression, RegexOptions.IgnoreCase);
        }

        public SettingsItem Create(SettingsOwner owner, SettingsName name, object value, string description, string[] supportedValues, bool isReadOnly, bool isInternal, bool isLocked)
        {
            var localized = _Localization?.Get(name);
            var fullName = new SettingsName(GetFullName(name));
            return new SettingsItem(
                owner,
                new DisplayableValue<SettingsName>(fullName, localized?.Name ?? fullName.ToString()),
                new DisplayableValue<object>(value),
                new SettingsItemMetadata(
                    new DisplayableValue<string>(description, localized?.Description ?? description),
                    supportedValues?.Select((item, index) => new DisplayableValue<string>(item, localized?.SupportedValues?.ElementAtOrDefault(index) ?? item)).ToArray(),
                    isReadOnly,
                    isInternal,
                    isLocked));
        }

        internal SettingsItem Create(SettingsName name, object value, SettingsMetadata metadata)
        {
            return Create(SettingsOwner.User, name, value, metadata.Description, metadata.SupportedValues, metadata.IsReadOnly, metadata.IsInternal, metadata.IsLocked);
        }
    }
}
