using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.Enterprise.Client.Framework.Contract.Fault;

namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// The wire contract of the command router: one operation carries any contract call. A plug-in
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
