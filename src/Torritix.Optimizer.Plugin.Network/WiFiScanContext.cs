/*
 * Holds the reason for a WiFi scan, set once and serialized as Reason.
 */
using System.Runtime.Serialization;

[DataContract(Name = "WiFiScanContext")]
[System.Serializable]
public class WiFiScanContext
{
    [DataMember(Name = "Reason")]
    public string Reason { get; private set; }

    public WiFiScanContext(string reason)
    {
        Reason = reason;
    }
}
