using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Collects the settings of a config class as items: each described setting (one with
    /// SettingsMetadata) whose full name matches the pattern and whose metadata the filter takes.
    /// A setting's name is its scopes (nested config classes) and property name, without the
    /// config class itself when the root class name is skipped.
    /// </summary>
    public sealed class SettingsExporter : IConfigExporter
    {
        private readonly string _Pattern;
        private readonly Predicate<SettingsBaseItemMetadata> _MetadataFilter;
        private readonly SettingsItemBuilder _Builder;
        private readonly List<SettingsItem> _Items;
        private readonly bool _SkipRootClassName;
        private readonly List<string> _Scopes = new List<string>();

        public SettingsExporter(string pattern, Predicate<SettingsBaseItemMetadata> metadataFilter, SettingsItemBuilder builder, List<SettingsItem> items, bool skipRootClassName)
        {
            _Pattern = pattern;
            _MetadataFilter = metadataFilter ?? (metadata => true);
            _Builder = builder;
            _Items = items;
            _SkipRootClassName = skipRootClassName;
        }

        public void Start()
        {
            _Scopes.Clear();
        }

        public void EnterScope(string scopeName)
        {
            _Scopes.Add(scopeName);
        }

        public void Add(string propertyName, Type valueType, object propertyValue, bool isDefault, ConfigMetadata configMetadata)
        {
            if (!(configMetadata is SettingsMetadata metadata))
            {
                return;
            }

            var name = new SettingsName(string.Join(".", _Scopes.Skip(_SkipRootClassName ? 1 : 0).Concat(new[] { propertyName })));
            if (_Builder.IsMatch(_Pattern, name) && _MetadataFilter(metadata.ToBaseItemMetadata()))
            {
                _Items.Add(_Builder.Create(name, propertyValue, metadata));
            }
        }

        public void ExitScope(string scopeName)
        {
            _Scopes.RemoveAt(_Scopes.Count - 1);
        }

        public void Finish()
        {
        }
    }
}
