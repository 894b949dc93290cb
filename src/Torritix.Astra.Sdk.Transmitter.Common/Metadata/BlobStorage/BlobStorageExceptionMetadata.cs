/*
 * Short-keyed JSON record for a failed blob upload, keeping file name, size, path, retries and
 * exception as strings.
 */
using Newtonsoft.Json;
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata.BlobStorage
{
    public class BlobStorageExceptionMetadata
    {
        [JsonProperty("FN")]
        public string FileName { get; set; }
        [JsonProperty("FS")]
        public string FileSizeInBytes { get; set; }
        [JsonProperty("BP")]
        public string BlobPath { get; set; }
        [JsonProperty("RTY")]
        public string Retries { get; set; }
        [JsonProperty("EX")]
        public string Exception { get; set; }
    }
}
