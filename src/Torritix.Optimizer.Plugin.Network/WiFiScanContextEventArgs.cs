/*
 * Wraps a WiFiScanContext as a serializable event payload that is set once through the constructor
 * and is read-only to outside code.
 */
using System.Runtime.Serialization;

[DataContract(Name = "WiFiScanContextEventArgs")]
[System.Serializable]
public class WiFiScanContextEventArgs
{
    [DataMember(Name = "CurrentWiFiScanContext")]
    public WiFiScanContext CurrentWiFiScanContext { get; private set; }

    public WiFiScanContextEventArgs(WiFiScanContext currentWiFiScanContext)
    {
        CurrentWiFiScanContext = currentWiFiScanContext;
    }
}
