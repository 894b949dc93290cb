using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>Split and merge options to split the large file in chunks</summary>
    public class SplitMergeOptions
    {
        /// <summary>Contains blob threshold size in bytes after which file will be splitted</summary>
        [JsonProperty(PropertyName = "csb")]
        public long ChunkSizeInBytes { get; set; }

        /// <summary>Contains timeout for split function</summary>
        [JsonProperty(PropertyName = "tos")]
        public int TimeOutInSeconds { get; set; }

        /// <summary>Contains retry count for split function</summary>
        [JsonProperty(PropertyName = "rcn")]
        public int RetryCount { get; set; }
    }
}
