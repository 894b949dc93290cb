using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>Represents Management policies</summary>
    public class ManagementPolicy
    {
        /// <summary>Contains maximum number of original files size in bytes allowed for upload from a incident.</summary>
        [JsonProperty(PropertyName = "mofb")]
        public int MaxOriginalFileSizeInBytes { get; set; }
    }
}
