using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>Represents Security policies</summary>
    public class SecurityPolicy
    {
        /// <summary>Shared access signature required to write to Azure folder.</summary>
        [JsonProperty(PropertyName = "sto")]
        public string SasToken { get; set; }
    }
}
