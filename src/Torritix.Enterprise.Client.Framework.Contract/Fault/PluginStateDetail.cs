using System.Runtime.Serialization;
using Torritix.Enterprise.Client.Framework.Contract.Common;

namespace Torritix.Enterprise.Client.Framework.Contract.Fault
{
    /// <summary>
    /// Fault detail sent to a client whose call a plugin's state refused.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DependencyFailurePluginStateDetail))]
    public class InvalidPluginStateDetail
    {
        [DataMember]
        public PluginState State { get; private set; }

        public InvalidPluginStateDetail(PluginState state)
        {
            State = state;
        }
    }

    [DataContract]
    public sealed class DependencyFailurePluginStateDetail : InvalidPluginStateDetail
    {
        [DataMember]
        public DependencyFailCode FailCode { get; private set; }

        public DependencyFailurePluginStateDetail(PluginState state, DependencyFailCode failCode)
            : base(state)
        {
            FailCode = failCode;
        }
    }
}
