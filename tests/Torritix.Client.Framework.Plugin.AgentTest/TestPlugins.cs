using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework.Plugin.AgentTest
{
    /// <summary>
    /// Writes each call into the list the test hands over as the agent's "calls" value.
    /// </summary>
    public abstract class RecordingPlugin : IAgentPlugin
    {
        private readonly IAgent _agent;
        private readonly Guid _id;

        protected RecordingPlugin(IAgent agent, string id)
        {
            _agent = agent;
            _id = new Guid(id);
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo { PluginName = GetType().Name, PluginGuid = _id };

        public void OnStartPlugin() => Record("start");

        public void OnStopPlugin() => Record("stop");

        private void Record(string call) => (_agent.DynamicValueGet("calls") as List<string>)?.Add(call + " " + GetType().Name);
    }

    /// <summary>Loaded first, started second.</summary>
    [PluginRequires(Id = RequiredPlugin.Id, Version = "1.0")]
    public sealed class RequiringPlugin : RecordingPlugin
    {
        public RequiringPlugin(IAgent agent) : base(agent, "{6C7A1F2E-0F3B-4C55-9A8E-2B1D3E4F5A60}")
        {
        }
    }

    public sealed class RequiredPlugin : RecordingPlugin
    {
        public const string Id = "{0D4E5F6A-7B8C-4D9E-8F01-23456789ABCD}";

        public RequiredPlugin(IAgent agent) : base(agent, Id)
        {
        }
    }
}
