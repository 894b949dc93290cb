using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.Interfaces;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;

namespace Torritix.UnifiedAgent.SubAgentControl
{
    /// <summary>
    /// Starts the agent's sub-agents by id and tells whether the ones it started still run. A
    /// sub-agent is registered under the agent's product key, SubAgents\{id}, with the values
    /// Path (its program) and Arguments. Running while started.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.Default, Version = PluginVersion)]
    [Descriptor(Description = "Sub-agent control")]
    [PublishedInterface(typeof(ISubAgentControl))]
    public sealed class SubAgentControlPlugin : IAgentPlugin, ISubAgentControl, IFrameworkPluginConditionNotification
    {
        private const string PluginId = "{5E0B8C2D-7A41-4F9E-B3C6-2D8E1F4A6B90}";
        private const string PluginName = "Sub-Agent Control Plugin";
        private const string PluginVersion = "1.0.0";

        private readonly IAgent _agent;
        private readonly ILog _log;
        private readonly ConcurrentDictionary<Guid, Process> _started = new ConcurrentDictionary<Guid, Process>();
        private PluginCondition _condition = new PluginErrorCondition();

        public SubAgentControlPlugin(IAgent agent)
        {
            _agent = agent;
            _log = agent.CreateLogger("SubAgtCtl", typeof(SubAgentControlPlugin));
        }

        public event EventHandler PluginConditionChangeHandler;

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = "Sub-agent control"
        };

        public void OnStartPlugin() => SetCondition(new PluginRunningCondition());

        public void OnStopPlugin() => SetCondition(new PluginErrorCondition());

        public Task<PluginCondition> CurrentConditionAsync() => Task.FromResult(_condition);

        public Task<bool> IsSubAgentRunningAsync(Guid subAgentId) => Task.FromResult(_started.TryGetValue(subAgentId, out Process process) && !process.HasExited);

        public async Task<bool> StartSubAgentAsync(Guid subAgentId)
        {
            if (await IsSubAgentRunningAsync(subAgentId))
            {
                return true;
            }

            string path, arguments;
            using (RegistryKey key = _agent.RegKeyAppProduct.OpenSubKey(@"SubAgents\" + subAgentId.ToString("B")))
            {
                path = key?.GetValue("Path") as string;
                arguments = key?.GetValue("Arguments") as string ?? string.Empty;
            }

            if (string.IsNullOrEmpty(path))
            {
                _log.Error($"Sub-agent {subAgentId:B} is not registered");
                return false;
            }

            Process process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false });
            _started[subAgentId] = process;
            _log.Info($"Started sub-agent {subAgentId:B}: {path} {arguments} (process {process.Id})");
            return !process.HasExited;
        }

        private void SetCondition(PluginCondition condition)
        {
            _condition = condition;
            PluginConditionChangeHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
