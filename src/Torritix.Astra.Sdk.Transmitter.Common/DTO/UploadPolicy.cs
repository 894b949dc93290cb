using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    /// <summary>Represents Upload policies</summary>
    public class UploadPolicy
    {
        /// <summary>Contains container to where the files should be uploaded to in Azure storage account.</summary>
        [JsonProperty(PropertyName = "acn")]
        public string ContainerName { get; set; }

        /// <summary>Contains blob path i.e. folder path in container where files should be uploaded to in Azure storage account.</summary>
        [JsonProperty(PropertyName = "abp")]
        public string BlobPath { get; set; }

        /// <summary>Contains uploader to upload the files to Azure. Value -1 indicates that all uploaders are disabled</summary>
        [JsonProperty(PropertyName = "eut")]
        public int EnabledUploadType { get; set; }

        /// <summary>Storage library options to specify how to upload to Azure storage using storage library.</summary>
        [JsonProperty(PropertyName = "slo")]
        public StorageLibraryOptions StorageLibraryOptions { get; set; }

        /// <summary>Split and merge options to split the large file into chunks</summary>
        [JsonProperty(PropertyName = "smo")]
        public SplitMergeOptions SplitMergeOptions { get; set; }
    }
}
