/*
 * Carries a reason string and a start flag, both fixed at construction.
 */
using System.Runtime.Serialization;

[DataContract(Name = "NetworkFileTransferEventContext")]
[System.Serializable]
public class NetworkFileTransferEventContext
{
    [DataMember(Name = "Reason")]
    public string Reason { get; private set; }

    /// <summary>
    /// Start has no DataMember attribute, so data-contract serialization writes only Reason.
    /// </summary>
    public bool Start { get; private set; }
    public NetworkFileTransferEventContext(string reason, bool start)
    {
        Reason = reason;
        Start = start;
    }
}
