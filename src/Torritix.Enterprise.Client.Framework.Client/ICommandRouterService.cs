using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Fault;

namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// The wire contract of the command router: one operation carries any contract call, another
    /// hands a client that registered with the client annunciator its messages. A plugin
    /// refused for its state answers with its state detail; any other error with its exception
    /// detail.
    /// </summary>
    [ServiceContract(Namespace = CommandRequest.NAMESPACE)]
    public interface ICommandRouterService
    {
        /// <returns>The call's result as CommandSerializer writes it.</returns>
        [OperationContract]
        [FaultContract(typeof(InvalidPluginStateDetail))]
        [FaultContract(typeof(DependencyFailurePluginStateDetail))]
        [FaultContract(typeof(ExceptionDetail))]
        string Invoke(CommandRequest request);

        /// <returns>
        /// The messages sent to the connection since it last asked, as CommandSerializer writes
        /// an IReadOnlyList of Message.
        /// </returns>
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        string Receive(Guid connectionId);
    }

    /// <summary>
    /// The client annunciator's side of Receive: it keeps each registered connection's messages.
    /// </summary>
    public interface IClientMessageSource
    {
        IReadOnlyList<Message> Receive(ConnectionContext context);
    }

    /// <summary>
    /// One contract call: the caller, the method by its contract, name and parameter types, and
    /// each argument as CommandSerializer writes it.
    /// </summary>
    [DataContract(Namespace = NAMESPACE)]
    public sealed class CommandRequest
    {
        public const string NAMESPACE = "urn:torritix:enterprise:client:framework:commandrouter";

        [DataMember]
        public string ClientName { get; set; }

        [DataMember]
        public string ClientVersion { get; set; }

        [DataMember]
        public bool AutoActivate { get; set; }

        [DataMember]
        public string Contract { get; set; }

        [DataMember]
        public string Method { get; set; }

        [DataMember]
        public string[] ParameterTypes { get; set; }

        [DataMember]
        public string[] Arguments { get; set; }
    }
}
