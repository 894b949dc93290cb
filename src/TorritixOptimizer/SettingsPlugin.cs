using System;
using System.Collections.Generic;
using System.Linq;
using Serialize.Linq.Nodes;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Service
{
    /// <summary>
    /// The settings of every plugin: a name's first part is the plugin's settings root (its
    /// contract name), the rest is the name within the plugin's settings handlers.
    /// </summary>
    [PluginInfo(Id, "Settings", Version = "1.0", Description = "The settings of all plugins.")]
    public sealed class SettingsPlugin : Plugin<SettingsPlugin>, ISettings, IAggregatedSettings
    {
        public const string Id = "5C3A9E1F-2B47-4D8A-B6C0-7E1D9F2A4B63";
        private readonly IAgent _Agent;
        private readonly AgentPluginStorage _Storage;

        public SettingsPlugin(IAgent agent)
            : base(agent)
        {
            _Agent = agent;
            _Storage = new AgentPluginStorage(agent);
        }

        public Result SetValue(SettingsName name, object value) => Find(name, out var relative).SetValue(relative, value);

        public Result SetMetadata(SettingsName name, SettingsBaseItemMetadata metadata) => Find(name, out var relative).SetMetadata(relative, metadata);

        public object GetValue(SettingsName name) => Find(name, out var relative).GetValue(relative);

        /// <summary>Null for a name no plugin holds.</summary>
        public SettingsItem GetItem(SettingsName name) => FindPlugin(name)?.PluginSettings.GetItem(Relative(name));

        public IReadOnlyList<SettingsItem> GetItemList() => GetItemList("*", (Predicate<SettingsBaseItemMetadata>)null);

        public IReadOnlyList<SettingsItem> GetItemList(string pattern) => GetItemList(pattern, (Predicate<SettingsBaseItemMetadata>)null);

        /// <summary>The filter is a lambda over SettingsBaseItemMetadata that returns bool.</summary>
        public IReadOnlyList<SettingsItem> GetItemList(string pattern, ExpressionNode metadataFilter)
        {
            return GetItemList(pattern, metadataFilter == null ? null : metadataFilter.ToExpression<Predicate<SettingsBaseItemMetadata>>().Compile());
        }

        public IReadOnlyList<SettingsItem> GetItemList(string pattern, Predicate<SettingsBaseItemMetadata> metadataFilter)
        {
            return _Agent.FindPluginsByType(typeof(PluginPrinciple)).Cast<PluginPrinciple>()
                .SelectMany(plugin => plugin.PluginSettings.GetItemList(pattern, metadataFilter))
                .ToList();
        }

        public bool Exists(string contractName) => _Storage.GetPluginManager()?.FindContractTypeBySettingsRootName(contractName) != null;

        private IPluginSettings Find(SettingsName name, out SettingsName relative)
        {
            relative = Relative(name);
            return FindPlugin(name)?.PluginSettings ?? throw PropertyNotFoundException.Create(name);
        }

        private PluginPrinciple FindPlugin(SettingsName name)
        {
            var contractType = name.PartCount > 1 ? _Storage.GetPluginManager()?.FindContractTypeBySettingsRootName(name.FirstPart) : null;
            return contractType == null ? null : _Agent.FindPluginByType(contractType) as PluginPrinciple;
        }

        private static SettingsName Relative(SettingsName name)
        {
            return new SettingsName(string.Join(".", Enumerable.Range(1, name.PartCount - 1).Select(index => name[index])));
        }
    }
}
