using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;

namespace NGA.TestProducerPlugin
{
    /// <summary>
    /// Stands for a plugin that sends notifications (such as 035): keeps the answers it receives.
    /// </summary>
    [Plugin(Id, "Test producer")]
    public sealed class TestProducerPlugin : IAgentPlugin, INotificationResponse
    {
        public const string Id = "{2d9e4b71-6c3a-4f85-9e02-b8a17c5d3f64}";

        public TestProducerPlugin(IAgent agent)
        {
        }

        public List<object> Received { get; } = new List<object>();

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo { PluginName = "Test producer", PluginGuid = new Guid(Id) };

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }

        public ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken)
        {
            Received.Add(userAction);
            return default;
        }

        public ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken)
        {
            Received.Add(operationResult);
            return default;
        }
    }
}
