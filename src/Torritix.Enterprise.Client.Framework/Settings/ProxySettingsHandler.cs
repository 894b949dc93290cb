#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// A setting whose value lives elsewhere: reading and writing it calls the given delegates.
    /// </summary>
    public sealed class ProxySettingsItem
    {
        private readonly SetProxyValueDelegate _SetValue;
        private readonly GetProxyValueDelegate _GetValue;

        public ProxySettingsItem(SettingsName name, SetProxyValueDelegate setValue, GetProxyValueDelegate getValue, SettingsMetadata metadata)
        {
            Name = name;
            _SetValue = setValue;
            _GetValue = getValue;
            Metadata = metadata;
        }

        public SettingsName Name { get; }

        public SettingsMetadata Metadata { get; internal set; }

        public object GetValue() => _GetValue();

        /// <summary>
        /// A value sent as text (as WMI and clients without the value's type send it) is first
        /// brought to the type of the current value, which the setters cast to.
        /// </summary>
        public Result SetValue(object value) => _SetValue(value is string text && _GetValue() is object current && !(current is string) ? TypeDescriptor.GetConverter(current.GetType()).ConvertFromInvariantString(text) : value);
    }

    /// <summary>
    /// Serves a fixed set of proxy settings; with a metadata root name their names sit under it.
    /// </summary>
    public class ProxySettingsHandler : SettingsRequestHandler
    {
        private readonly ProxySettingsItem[] _Items;
        private readonly string? _MetadataRootName;

        public ProxySettingsHandler(ProxySettingsItem[] items, string? metadataRootName = null)
        {
            _Items = items ?? new ProxySettingsItem[0];
            _MetadataRootName = metadataRootName;
        }

        protected internal override Result? OnSetValue(SettingsName name, object? value)
        {
            return Find(name)?.SetValue(value!);
        }

        protected internal override Result? OnSetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            var item = Find(name);
            if (item == null)
            {
                return null;
            }

            item.Metadata = item.Metadata.Update(metadata);
            return SettingsChangeResult.Success();
        }

        protected internal override SettingsItem? OnGetItem(SettingsName name)
        {
            var item = Find(name);
            return item == null ? null : SettingsItemBuilder.Create(name, item.GetValue(), item.Metadata);
        }

        protected internal override IReadOnlyList<SettingsItem> OnGetItemList(string pattern, Predicate<SettingsBaseItemMetadata>? metadataFilter)
        {
            return _Items
                .Where(item => SettingsItemBuilder.IsMatch(pattern, NameOf(item)) && (metadataFilter == null || metadataFilter(item.Metadata.ToBaseItemMetadata())))
                .Select(item => SettingsItemBuilder.Create(NameOf(item), item.GetValue(), item.Metadata))
                .ToList();
        }

        private ProxySettingsItem? Find(SettingsName name)
        {
            return _Items.FirstOrDefault(item => string.Equals((string)NameOf(item), (string)name, StringComparison.OrdinalIgnoreCase));
        }

        private SettingsName NameOf(ProxySettingsItem item)
        {
            return _MetadataRootName == null ? item.Name : new SettingsName(_MetadataRootName + "." + (string)item.Name);
        }
    }
}
