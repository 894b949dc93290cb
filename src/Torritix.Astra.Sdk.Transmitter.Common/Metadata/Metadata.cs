/*
 * Bundles the message-type, device and application profiles with free-form string pairs into one
 * JSON object. NullValueHandling.Include writes an unset member as an explicit null instead of
 * dropping it, whatever the serializer settings say.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class Metadata
    {
        [JsonProperty("MsgTypeProfile", NullValueHandling = NullValueHandling.Include)]
        public MessageTypeProfile MessageTypeProfile { get; set; }

        [JsonProperty("DevProfile", NullValueHandling = NullValueHandling.Include)]
        public DeviceProfile DeviceProfile { get; set; }

        [JsonProperty("AppProfile", NullValueHandling = NullValueHandling.Include)]
        public ApplicationProfile ApplicationProfile { get; set; }

        [JsonProperty("CustMData", NullValueHandling = NullValueHandling.Include)]
        public Dictionary<string, string>? CustomMetadata { get; set; }
    }
}
