/*
 * Blob-upload metadata adding a message profile that Json.NET requires under "MsgProfile".
 */
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage
{
    public class BlobMetadataProfiles : Metadata
    {
        [JsonProperty("MsgProfile", Required = Required.Always)]
        public BlobStorageMessageProfile BlobStorageMessageProfile { get; set; }
    }
}
