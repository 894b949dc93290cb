/*
 * Wraps a NetworkFileTransferEventContext as an event payload whose context cannot change after
 * construction.
 */
using System.Runtime.Serialization;

[DataContract(Name = "NetworkFileTransferEventContextEventArgs")]
[System.Serializable]
public class NetworkFileTransferEventContextEventArgs
{
    /// <summary>
    /// The contract member name NetworkFileTransferEventContext differs from the property name, so
    /// serialized data carries the shorter name.
    /// </summary>
    [DataMember(Name = "NetworkFileTransferEventContext")]
    public NetworkFileTransferEventContext CurrentNetworkFileTransferEventContext { get; private set; }

    public NetworkFileTransferEventContextEventArgs(NetworkFileTransferEventContext currentNetworkFileTransferEventContext)
    {
        CurrentNetworkFileTransferEventContext = currentNetworkFileTransferEventContext;
    }
}
