/*
 * Operating-system details, serialized under the OSP key of DeviceProfile; Newtonsoft demands
 * every key.
 */
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class OsProfile
    {
        /// <summary>
        /// An int, so when the object is built in code and this is never set it reads 0, which
        /// DeviceProfileValidation accepts.
        /// </summary>
        [JsonProperty("GID", Required = Required.Always)]
        public int GeoId { get; set; }

        [JsonProperty("OV", Required = Required.Always)]
        public string OsVersion { get; set; }

        [JsonProperty("SKU", Required = Required.Always)]
        public string OSSKU { get; set; }

        [JsonProperty("OL", Required = Required.Always)]
        public string OsLanguage { get; set; }

        [JsonProperty("OBD", Required = Required.Always)]
        public string OobeDate { get; set; }
    }
}
