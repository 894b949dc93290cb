/*
 * Serves plugin settings requests from a static Config<TSettings> type. OnCreate points that
 * config at an XML file named after the plugin and the settings type. The add and remove hooks
 * bracket the base handler with SettingsProxy calls. The get and set overrides translate the
 * incoming setting name to a config path and act only when that path exists, returning null when
 * the name does not translate or the path is absent.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Text;

using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.Scheduler;

using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public sealed class StaticSettingsHandler<TSettings> : SettingsRequestHandler
        where TSettings : Obviria.Configuration.Config<TSettings>, Obviria.Configuration.IConfig, new()
    {
        ///<summary>Creates a Settings Handler out of a <see cref="Obviria.Configuration.Config{TSettings}"/>.</summary>
        /// <param name="skipRootClassName">Denotes if the first part of the name should be skipped when looking up a setting.</param>
        public StaticSettingsHandler(bool skipRootClassName = true)
        {
            _SkipRootClassName = skipRootClassName;
        }


        protected internal override void OnCreate(IPluginSettingsAggregator aggregator)
        {
            base.OnCreate(aggregator);

            var pluginName = aggregator.RootName;
            var localPathName = new StringBuilder();
            // A leading "I" is dropped from the root name, so root name "IMailPlugin" with
            // TSettings named "MailSettings" gives "MailPlugin.MailSettings.cfg", which is then
            // resolved to a local application-data path.
            localPathName.Append(pluginName.StartsWith("I") ? pluginName.Substring(1) : pluginName);
            localPathName.Append(".");
            localPathName.Append(typeof(TSettings).Name);
            localPathName.Append(".cfg");
            var settingsLocation = Configuration.ApplicationData.GetLocalPathName(localPathName.ToString());
            // Replaces TSettings' storage with that single XML file, read and written through
            // FirstReadLastWriteSelector.
            Obviria.Configuration.ConfigManager.Configure(typeof(TSettings), new Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Obviria.Configuration.Storage.ConfigStorage[] { new Obviria.Configuration.Storage.XmlFileStorage(settingsLocation) }), true);
        }


        protected internal override void OnAdding(IPluginSettingsAggregator aggregator)
        {
            // When adding, the proxy runs before the base handler; when removing, it runs after
            // it, so the steps are mirrored.
            SettingsProxy<TSettings>.OnAdding();
            base.OnAdding(aggregator);
        }


        protected internal override void OnAdded(IPluginSettingsAggregator aggregator)
        {
            SettingsProxy<TSettings>.OnAdded();
            base.OnAdded(aggregator);
        }


        protected internal override void OnRemoving(IPluginSettingsAggregator aggregator)
        {
            base.OnRemoving(aggregator);
            SettingsProxy<TSettings>.OnRemoving();
        }


        protected internal override void OnRemoved(IPluginSettingsAggregator aggregator)
        {
            base.OnRemoved(aggregator);
            SettingsProxy<TSettings>.OnRemoved();
        }


        protected internal override Contract.Result? OnSetValue(Contract.Settings.SettingsName name, object? value)
        {
            if (TranslateName(name) is Path<Dot> translatedName && Obviria.Configuration.Config<TSettings>.Exists(translatedName))
            {
                // A null result from SetValue is reported as success; any non-null result is
                // passed back after the cast to Contract.Result.
                return (Contract.Result?)Obviria.Configuration.Config<TSettings>.SetValue(translatedName, value) ?? Contract.Settings.SettingsChangeResult.Success();
            }

            return null;
        }


        protected internal override Contract.Result? OnSetMetadata(Contract.Settings.SettingsName name, Contract.Settings.SettingsBaseItemMetadata metadata)
        {
            if (TranslateName(name) is Path<Dot> translatedName && Obviria.Configuration.Config<TSettings>.Exists(translatedName))
            {
                // The stored metadata is cast to SettingsMetadata, which throws
                // InvalidCastException for any other type. The result of its Update with the
                // incoming metadata is what gets stored.
                var oldMetadata = (SettingsMetadata)Obviria.Configuration.Config<TSettings>.GetMetadata(translatedName);
                return (Contract.Result?)Obviria.Configuration.Config<TSettings>.SetMetadata(translatedName, oldMetadata.Update(metadata)) ?? Contract.Settings.SettingsChangeResult.Success();
            }

            return null;
        }


        protected internal override Contract.Settings.SettingsItem? OnGetItem(Contract.Settings.SettingsName name)
        {
            if (TranslateName(name) is Path<Dot> translatedName && Obviria.Configuration.Config<TSettings>.Exists(translatedName))
            {
                var value = Obviria.Configuration.Config<TSettings>.GetValue(translatedName);
                var metadata = Obviria.Configuration.Config<TSettings>.GetMetadata(translatedName);
                // Only SettingsMetadata supplies the description, supported values and flags the
                // item needs; any other metadata type raises ArgumentException.
                if (metadata is SettingsMetadata smd)
                {
                    // The item is built with the caller's untranslated name and is always owned by
                    // User.
                    return SettingsItemBuilder.Create(Contract.Settings.SettingsOwner.User,
                      name,
                      value,
                      smd.Description,
                      smd.SupportedValues,
                      smd.IsReadOnly,
                      smd.IsInternal,
                      smd.IsLocked);
                }
                else
                    throw new ArgumentException("\"" + metadata.GetType().FullName + "\" type does not match expected \"" + typeof(SettingsMetadata).FullName + "\" config metadata type");
            }

            return null;
        }


        protected internal override IReadOnlyList<Contract.Settings.SettingsItem> OnGetItemList(string pattern, Predicate<Contract.Settings.SettingsBaseItemMetadata>? metadataFilter)
        {
            var items = new List<Contract.Settings.SettingsItem>();
            // A null filter is replaced by one that accepts every item.
            if (metadataFilter == null)
                metadataFilter = item => true;

            var exporter = new SettingsExporter(pattern, metadataFilter, SettingsItemBuilder, items, _SkipRootClassName);
            // items is handed to the exporter and returned after Export, so its contents are
            // whatever the exporter adds during the export.
            Obviria.Configuration.ConfigManager.Export(typeof(TSettings), exporter, true);

            return items;
        }


        private Path<Dot>? TranslateName(Contract.Settings.SettingsName name)
        {
            // With _SkipRootClassName true the whole name is used as the path, e.g. "Server.Port"
            // stays "Server.Port".
            if (_SkipRootClassName)
            {
                return new Path<Dot>((string)name);
            }

            // Otherwise the first part must equal TSettings' type name exactly and is removed.
            // With TSettings named MailSettings, "MailSettings.Server.Port" becomes "Server.Port",
            // while "Other.Port" gives null.
            if (name.PartCount > 0 && typeof(TSettings).Name == name.FirstPart)
            {
                return new Path<Dot>((string)name).Subpath(1);
            }

            return null;
        }


        private readonly bool _SkipRootClassName;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(StaticSettingsHandler<TSettings>));
    }
}
