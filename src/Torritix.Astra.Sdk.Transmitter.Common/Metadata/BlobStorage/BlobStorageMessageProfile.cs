/*
 * Blob-upload message profile adding the direct upload time, required under the JSON key "DUTM".
 */
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage
{
    public class BlobStorageMessageProfile : MessageProfile
    {

        [JsonProperty("DUTM", Required = Required.Always)]
        public string DirectUploadTimeInMS { get; set; }

    }
}
