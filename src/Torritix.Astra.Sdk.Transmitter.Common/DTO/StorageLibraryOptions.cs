using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>
    /// Storage library options to specify how to upload to Azure storage using storage library.
    /// </summary>
    public class StorageLibraryOptions
    {
        /// <summary>Contains blob threshold size in bytes after which upload will be done using storage library</summary>
        [JsonProperty(PropertyName = "btb")]
        public long BlobThresholdInBytes { get; set; }

        /// <summary>Contains chunk size to be uploaded in every http request</summary>
        [JsonProperty(PropertyName = "csb")]
        public long ChunkSizeInBytes { get; set; }

        /// <summary>Contains number of thread count for parallel upload</summary>
        [JsonProperty(PropertyName = "ptc")]
        public int ParallelThreadCount { get; set; }

        /// <summary>Contains connect and write timeout for upload function</summary>
        /// <remarks>
        /// Connect timeout is time in seconds for which upload should time out.
        /// Write timeout is time in seconds till which upload should wait for write to complete.
        /// </remarks>
        [JsonProperty(PropertyName = "tos")]
        public int TimeOutInSeconds { get; set; }

        /// <summary>Contains retry count for upload function</summary>
        [JsonProperty(PropertyName = "rcn")]
        public int RetryCount { get; set; }
    }
}
