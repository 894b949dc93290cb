using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>Represents Routing policies</summary>
    public class RoutingPolicy
    {
        /// <summary>Azure base address.</summary>
        [JsonProperty(PropertyName = "saa")]
        public string StorageBaseAddress { get; set; }
    }
}
