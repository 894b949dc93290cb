/*
 * Hardware identity plus a nested OsProfile. Each serialized key is Required.Always, so Newtonsoft
 * throws when one is missing or null, whether reading or writing.
 */
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class DeviceProfile
    {
        /// <summary>
        /// Never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public string? SerialNumber { get; set; }

        [JsonProperty("ST", Required = Required.Always)]
        public string ServiceTag { get; set; }

        [JsonProperty("MF", Required = Required.Always)]
        public string Manufacturer { get; set; }

        [JsonProperty("MD", Required = Required.Always)]
        public string Model { get; set; }

        [JsonProperty("OSP", Required = Required.Always)]
        public OsProfile OsProfile { get; set; }
    }
}
