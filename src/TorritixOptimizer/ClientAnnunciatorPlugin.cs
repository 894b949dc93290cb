using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Service
{
    /// <summary>
    /// Hands the plugins' messages to the registered clients: each client has a queue that its
    /// connection takes the messages from (Receive, which the command router serves to the
    /// clients of other processes).
    /// </summary>
    [PluginInfo(Id, "ClientAnnunciator", Version = "1.0", Description = "Tells connected clients what changed.")]
    public sealed class ClientAnnunciatorPlugin : Plugin<ClientAnnunciatorPlugin>, IClientAnnunciator, IClientMessageSource
    {
        public const string Id = "8E2D4B6A-1C39-4F75-A0D8-9B3E5C7F1A24";
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ClientAnnunciatorPlugin));
        private readonly Dictionary<Guid, Client> _Clients = new Dictionary<Guid, Client>();

        public ClientAnnunciatorPlugin(IAgent agent)
            : base(agent)
        {
        }

        public ConnectionContext RegisterClient(ClientDescriptor descriptor)
        {
            var context = new ConnectionContext(Guid.NewGuid());
            lock (_Clients)
            {
                _Clients.Add(context.ConnectionId, new Client(descriptor));
            }

            _Logger.Info("RegisterClient: " + descriptor.ClientInfo + " as " + context.ConnectionId);
            return context;
        }

        /// <summary>Unregisters every connection of the client (by its name).</summary>
        public bool UnregisterClient(ClientDescriptor descriptor)
        {
            lock (_Clients)
            {
                var connections = _Clients.Where(item => item.Value.Descriptor.ClientInfo.Name == descriptor.ClientInfo.Name).Select(item => item.Key).ToList();
                connections.ForEach(connection => _Clients.Remove(connection));
                return connections.Count > 0;
            }
        }

        public bool ListenersExist()
        {
            lock (_Clients)
            {
                return _Clients.Count > 0;
            }
        }

        public SendMessageResult SendMessage(Message message)
        {
            lock (_Clients)
            {
                foreach (var client in _Clients.Values)
                {
                    client.Messages.Enqueue(message);
                }

                _Logger.Debug("SendMessage: " + message.GetType().Name + " of " + message.Contract?.Name + " to " + _Clients.Count + " client(s)");
            }

            return SendMessageResult.Success;
        }

        /// <summary>Takes the messages sent to the connection since it last asked.</summary>
        public IReadOnlyList<Message> Receive(ConnectionContext context)
        {
            lock (_Clients)
            {
                if (!_Clients.TryGetValue(context.ConnectionId, out var client))
                {
                    return new Message[0];
                }

                var messages = client.Messages.ToList();
                client.Messages.Clear();
                return messages;
            }
        }

        private sealed class Client
        {
            public Client(ClientDescriptor descriptor)
            {
                Descriptor = descriptor;
            }

            public ClientDescriptor Descriptor { get; }

            public Queue<Message> Messages { get; } = new Queue<Message>();
        }
    }
}
