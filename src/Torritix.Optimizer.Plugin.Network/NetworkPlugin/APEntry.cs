/*
 * Pairs an access point SSID with an Allowed flag, and serializes both as data-contract members.
 */
using System.Runtime.Serialization;

namespace NetworkPlugin
{
    [DataContract(Name = "APEntry")]
    internal class APEntry
    {
        public APEntry(string ssid, bool allowed)
        {
            SSID = ssid;
            Allowed = allowed;
        }

        [DataMember(Name = "SSID")]
        public string SSID
        {
            // SSID can only be reassigned from within this assembly, while Allowed is publicly
            // settable.
            get; internal set;
        }

        [DataMember(Name = "Allowed")]
        public bool Allowed { get; set; }
    }
}
