/*
 * Event hub metadata adding a message profile under "MsgProfile", which is not marked required.
 */
using Newtonsoft.Json;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.EventHub
{
    public class EventHubMetadataProfiles : Metadata
    {
        [JsonProperty("MsgProfile")]
        public EventHubMessageProfile EventHubMessageProfile { get; set; }
    }
}
