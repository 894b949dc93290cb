using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Request;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// The settings of one plugin over its handlers, asked in the order they were added. A change
    /// is refused when the setting is locked, read-only, internal (to an external client) or not
    /// one of its supported values; it can be cancelled by a Changing handler.
    /// </summary>
    internal sealed class PluginSettingsAggregator : IPluginSettingsWirable, IPluginSettingsAggregator
    {
        private readonly PluginPrinciple _Plugin;
        private readonly List<SettingsRequestHandler> _Handlers = new List<SettingsRequestHandler>();
        private SettingsItemBuilder _SettingsItemBuilder;

        public PluginSettingsAggregator(PluginPrinciple plugin)
        {
            _Plugin = plugin;
        }

        public event ValueChangingEventHandler ValueChanging;
        public event ValueChangedEventHandler ValueChanged;
        public event MetadataChangingEventHandler MetadataChanging;
        public event MetadataChangedEventHandler MetadataChanged;
        public event ValueChangeDiagnosticEventHandler ValueChangeDiagnostic;

        public string ContractName => _Plugin.ContractType.Name;

        public string RootName => _Plugin.SettingsRootName;

        public SettingsItemBuilder SettingsItemBuilder => _SettingsItemBuilder ?? (_SettingsItemBuilder = new SettingsItemBuilder(RootName, _Plugin.SettingsLocalization));

        public void AddHandler(SettingsRequestHandler handler)
        {
            handler.OnCreate(this);
            handler.OnAdding(this);
            lock (_Handlers)
            {
                _Handlers.Add(handler);
            }

            handler.OnAdded(this);
        }

        public bool RemoveHandler(SettingsRequestHandler handler)
        {
            handler.OnRemoving(this);
            bool removed;
            lock (_Handlers)
            {
                removed = _Handlers.Remove(handler);
            }

            handler.OnRemoved(this);
            return removed;
        }

        public Result SetValue(SettingsName name, object value)
        {
            var item = GetItem(name) ?? throw PropertyNotFoundException.Create(name);
            if (item.Metadata.IsLocked)
            {
                throw PropertyLockedException.Create(name);
            }

            if (item.Metadata.IsInternal && RequestContext.IsExternal(out _))
            {
                throw InternalPropertyException.Create(name);
            }

            if (item.Metadata.IsReadOnly)
            {
                return SettingsChangeResult.ReadOnly();
            }

            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (item.Metadata.SupportedValues?.Length > 0 && !item.Metadata.SupportedValues.Any(supported => string.Equals(supported.Invariant, text, StringComparison.OrdinalIgnoreCase)))
            {
                throw new UnsupportedValueException(string.Format("\"{0}\" is not a supported value of settings property \"{1}\"", text, name));
            }

            var from = item.Value.Invariant;
            var changing = new ValueChangingEventArgs(name, from, value);
            ValueChanging?.Invoke(this, changing);
            Result result = changing.Cancel ? new CancelledChangeResult() : Handlers().Select(handler => handler.OnSetValue(name, value)).FirstOrDefault(handlerResult => handlerResult != null) ?? throw PropertyNotFoundException.Create(name);
            if (result.IsSucceeded())
            {
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(name, from, value));
            }

            ValueChangeDiagnostic?.Invoke(this, new ValueChangeDiagnosticEventArgs(CurrentRequestContext(), _Plugin.PluginName, name, from, value, result));
            return result;
        }

        public Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata)
        {
            var changing = new MetadataChangingEventArgs(name, metadata);
            MetadataChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                return new CancelledChangeResult();
            }

            var result = Handlers().Select(handler => handler.OnSetMetadata(name, metadata)).FirstOrDefault(handlerResult => handlerResult != null) ?? throw PropertyNotFoundException.Create(name);
            if (result.IsSucceeded())
            {
                MetadataChanged?.Invoke(this, new MetadataChangedEventArgs(name, metadata));
            }

            return result;
        }

        public object GetValue(SettingsName name)
        {
            return (GetItem(name) ?? throw PropertyNotFoundException.Create(name)).Value.Invariant;
        }

        public SettingsItem GetItem(SettingsName name)
        {
            return Handlers().Select(handler => handler.OnGetItem(name)).FirstOrDefault(item => item != null);
        }

        public IReadOnlyList<SettingsItem> GetItemList()
        {
            return GetItemList("*", null);
        }

        public IReadOnlyList<SettingsItem> GetItemList(string pattern)
        {
            return GetItemList(pattern, null);
        }

        public IReadOnlyList<SettingsItem> GetItemList(string pattern, Predicate<SettingsBaseItemMetadata> metadataFilter)
        {
            return Handlers().SelectMany(handler => handler.OnGetItemList(pattern, metadataFilter)).ToList();
        }

        private List<SettingsRequestHandler> Handlers()
        {
            lock (_Handlers)
            {
                return _Handlers.ToList();
            }
        }

        private static IRequestContext CurrentRequestContext()
        {
            if (RequestContext.IsExternal(out var external))
            {
                return external;
            }

            return RequestContext.IsInternal(out var @internal) ? @internal : null;
        }
    }
}
