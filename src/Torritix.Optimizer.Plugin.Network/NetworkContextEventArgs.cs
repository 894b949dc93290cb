using System.Runtime.Serialization;
using Torritix.Enterprise.Client.Framework.Contract.Network;

[DataContract(Name = "NetworkContextEventArgs")]
[System.Serializable]
public class NetworkContextEventArgs
{
    /// <summary>
    /// The network now connected; null once it is disconnected.
    /// </summary>
    [DataMember(Name = "CurrentNetworkContext")]
    public NetworkContext CurrentNetworkContext { get; private set; }

    /// <summary>
    /// The network connected before, if the service reported one.
    /// </summary>
    [DataMember(Name = "PreviousNetworkContext")]
    public NetworkContext PreviousNetworkContext { get; private set; }

    public NetworkContextEventArgs(NetworkContext currentNetworkContext, NetworkContext previousNetworkContext)
    {
        CurrentNetworkContext = currentNetworkContext;
        PreviousNetworkContext = previousNetworkContext;
    }
}
