using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using ClientMessage = Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator.Message;
using ConnectionContext = Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator.ConnectionContext;
using IClientAnnunciator = Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator.IClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceModel.Dispatcher;

namespace Torritix.Enterprise.Client.Framework.Dispatcher
{
    /// <summary>
    /// Serves the contracts of the service's plugins to other processes at the address the
    /// service's configuration gives its router, and the client annunciator's messages to the
    /// clients that registered with it.
    /// </summary>
    public sealed class CommandRouterHost : IDisposable
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CommandRouterHost));
        private readonly ServiceHost _Host;

        private CommandRouterHost(ServiceHost host)
        {
            _Host = host;
        }

        /// <returns>
        /// Null when the router has no address or cannot listen: the service then runs on for its
        /// own plugins only.
        /// </returns>
        public static CommandRouterHost Open(string routerId, IPluginStorage storage)
        {
            try
            {
                var address = CommandRouterEndpoint.GetAddress(routerId);
                var host = new ServiceHost(new CommandRouterService(storage));
                host.AddServiceEndpoint(typeof(ICommandRouterService), CommandRouterEndpoint.CreateBinding(), address);
                host.Open();
                _Logger.Info("The command router " + routerId + " listens at " + address);
                return new CommandRouterHost(host);
            }
            catch (Exception e)
            {
                _Logger.Error("The command router " + routerId + " serves no external clients", e);
                return null;
            }
        }

        public void Dispose()
        {
            try
            {
                _Host.Close();
            }
            catch (Exception)
            {
                _Host.Abort();
            }
        }

        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private sealed class CommandRouterService : ICommandRouterService
        {
            /// <summary>
            /// The binding authenticates no caller, so every caller counts as the anonymous
            /// account.
            /// </summary>
            private static readonly string _CallerSecurityId = new SecurityIdentifier(WellKnownSidType.AnonymousSid, null).Value;
            private readonly IPluginStorage _Storage;

            public CommandRouterService(IPluginStorage storage)
            {
                _Storage = storage;
            }

            /// <summary>
            /// Finds the plugin of the contract, activates it (as the service's own contract
            /// proxies do, members of IContract excepted) and calls it in the caller's external
            /// request context. An exception that knows its fault returns that fault; any other
            /// returns its exception detail.
            /// </summary>
            public string Invoke(CommandRequest request)
            {
                try
                {
                    var contractType = ContractManager.GetContract(request.Contract) ?? throw new InvalidContractNameException("\"" + request.Contract + "\" contract type is not valid");
                    var method = new[] { contractType }.Concat(contractType.GetInterfaces()).SelectMany(item => item.GetMethods())
                        .FirstOrDefault(item => item.Name == request.Method && item.GetParameters().Select(parameter => parameter.ParameterType.FullName).SequenceEqual(request.ParameterTypes ?? new string[0]))
                        ?? throw new MissingMethodException(contractType.Name, request.Method);
                    var arguments = method.GetParameters().Select((parameter, index) => CommandSerializer.Deserialize(request.Arguments[index], parameter.ParameterType)).ToArray();
                    var callee = _Storage.FindPluginByType(contractType, true);
                    if (request.AutoActivate && method.DeclaringType != typeof(IContract))
                    {
                        _Storage.ActivatePlugin(contractType);
                    }

                    // ExternalRequestContext reads the caller's account from this header.
                    var headers = OperationContext.Current.IncomingMessageHeaders;
                    headers.RemoveAll(ExternalRequestContext.HEADER_NAME, ExternalRequestContext.HEADER_NAMESPACE);
                    headers.Add(MessageHeader.CreateHeader(ExternalRequestContext.HEADER_NAME, ExternalRequestContext.HEADER_NAMESPACE, _CallerSecurityId));
                    using (Request.RequestContext.Create(new ClientInfo(request.ClientName, Version.TryParse(request.ClientVersion, out var version) ? version : null)))
                    {
                        return CommandSerializer.Serialize(method.Invoke(callee, arguments), method.ReturnType);
                    }
                }
                catch (Exception e)
                {
                    var error = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    _Logger.Warn(request.Contract + "." + request.Method + " for " + request.ClientName + " failed", error);
                    throw (error as IFaultException)?.ToFaultException() ?? new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
                }
            }

            /// <summary>
            /// The messages of the client annunciator plugin for a connection it registered.
            /// </summary>
            public string Receive(Guid connectionId)
            {
                try
                {
                    var annunciator = (IClientMessageSource)_Storage.FindPluginByType(typeof(IClientAnnunciator), true);
                    return CommandSerializer.Serialize(annunciator.Receive(new ConnectionContext(connectionId)), typeof(IReadOnlyList<ClientMessage>));
                }
                catch (Exception e)
                {
                    _Logger.Warn("Receive for " + connectionId + " failed", e);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
                }
            }
        }
    }
}
