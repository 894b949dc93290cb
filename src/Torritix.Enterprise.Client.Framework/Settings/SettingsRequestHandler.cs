#nullable enable
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    /// <summary>
    /// Serves a part of a plugin's settings. Names are relative to the plugin's settings root;
    /// items carry full names. A handler answers null for a name it does not hold.
    /// </summary>
    public abstract class SettingsRequestHandler
    {
        private IPluginSettingsAggregator? _Aggregator;

        /// <summary>Builds the items of the plugin the handler was created for.</summary>
        protected SettingsItemBuilder SettingsItemBuilder => _Aggregator?.SettingsItemBuilder ?? throw new InvalidOperationException("The settings handler is not created yet");

        protected internal virtual void OnCreate(IPluginSettingsAggregator aggregator)
        {
            _Aggregator = aggregator;
        }

        protected internal virtual void OnAdding(IPluginSettingsAggregator aggregator)
        {
        }

        protected internal virtual void OnAdded(IPluginSettingsAggregator aggregator)
        {
        }

        protected internal virtual void OnRemoving(IPluginSettingsAggregator aggregator)
        {
        }

        protected internal virtual void OnRemoved(IPluginSettingsAggregator aggregator)
        {
        }

        protected internal abstract Result? OnSetValue(SettingsName name, object? value);

        protected internal abstract Result? OnSetMetadata(SettingsName name, SettingsBaseItemMetadata metadata);

        protected internal abstract SettingsItem? OnGetItem(SettingsName name);

        /// <summary>The items whose full names match the pattern and whose metadata the filter takes.</summary>
        protected internal abstract IReadOnlyList<SettingsItem> OnGetItemList(string pattern, Predicate<SettingsBaseItemMetadata>? metadataFilter);
    }
}
