/*
 * JSON shapes for upload policies, mapped to short property keys. The large-payload policy groups
 * security, routing, management and blob-upload settings and leaves out null members when
 * serialized. The small-payload policy gives an event hub namespace, hub name and SAS token.
 */
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    public class LargePayloadUploadPolicy
    {
        [JsonProperty(PropertyName = "ssp", NullValueHandling = NullValueHandling.Ignore)]
        public SecurityPolicy ServiceSecurityPolicy { get; set; }

        [JsonProperty(PropertyName = "srp", NullValueHandling = NullValueHandling.Ignore)]
        public RoutingPolicy ServiceRoutingPolicy { get; set; }

        [JsonProperty(PropertyName = "smp", NullValueHandling = NullValueHandling.Ignore)]
        public ManagementPolicy ServiceManagementPolicy { get; set; }

        [JsonProperty(PropertyName = "bup", NullValueHandling = NullValueHandling.Ignore)]
        public UploadPolicy BlobUploadPolicy { get; set; }
    }

    public class SmallPayloadUploadPolicy
    {
        [JsonProperty(PropertyName = "nsu")]
        public string NamespaceUrl { get; set; }

        [JsonProperty(PropertyName = "ehn")]
        public string EventHubName { get; set; }

        [JsonProperty(PropertyName = "sto")]
        public string SASToken { get; set; }
    }
}
