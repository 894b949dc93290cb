using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;

namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// Calls the contracts of the plugins of another process (the optimizer service) through its
    /// command router.
    /// </summary>
    public sealed class CommandRouterClient
    {
        private readonly ChannelFactory<ICommandRouterService> _Factory;
        private readonly AutoActivate _AutoActivate;

        /// <param name="routerId">The router, such as TorritixOptimizerCommandRouterId.System.</param>
        public CommandRouterClient(string routerId, AutoActivate autoActivate)
        {
            _Factory = new ChannelFactory<ICommandRouterService>(CommandRouterEndpoint.CreateBinding(), new EndpointAddress(CommandRouterEndpoint.GetAddress(routerId)));
            _AutoActivate = autoActivate;
        }

        /// <summary>
        /// A proxy of the contract: each call runs in the service in the caller's external request
        /// context. A refused call throws the FaultException the service returns; a lost
        /// connection throws a CommunicationException.
        /// </summary>
        public T Create<T>(ClientInfo clientInfo) where T : IContract
        {
            return (T)new ContractProxy(typeof(T), _Factory.CreateChannel(), clientInfo, _AutoActivate == AutoActivate.Yes).GetTransparentProxy();
        }

        /// <summary>
        /// Takes the messages that the service's client annunciator kept for a connection its
        /// RegisterClient gave, since the connection last asked.
        /// </summary>
        public IReadOnlyList<Message> Receive(ConnectionContext context)
        {
            return (IReadOnlyList<Message>)CommandSerializer.Deserialize(_Factory.CreateChannel().Receive(context.ConnectionId), typeof(IReadOnlyList<Message>));
        }

        private sealed class ContractProxy : RealProxy
        {
            private readonly Type _ContractType;
            private readonly ICommandRouterService _Channel;
            private readonly ClientInfo _ClientInfo;
            private readonly bool _AutoActivate;

            public ContractProxy(Type contractType, ICommandRouterService channel, ClientInfo clientInfo, bool autoActivate)
                : base(contractType)
            {
                _ContractType = contractType;
                _Channel = channel;
                _ClientInfo = clientInfo;
                _AutoActivate = autoActivate;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var method = (MethodInfo)call.MethodBase;
                try
                {
                    var parameters = method.GetParameters();
                    var request = new CommandRequest
                    {
                        ClientName = _ClientInfo?.Name,
                        ClientVersion = _ClientInfo?.Version?.ToString(),
                        AutoActivate = _AutoActivate,
                        Contract = _ContractType.Name,
                        Method = method.Name,
                        ParameterTypes = parameters.Select(parameter => parameter.ParameterType.FullName).ToArray(),
                        Arguments = parameters.Select((parameter, index) => CommandSerializer.Serialize(call.Args[index], parameter.ParameterType)).ToArray()
                    };
                    var result = CommandSerializer.Deserialize(_Channel.Invoke(request), method.ReturnType);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }
        }
    }
}
