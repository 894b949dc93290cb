using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;

namespace Torritix.Astra.Sdk.Transmitter.Common.Interfaces
{
    /// <summary>
    /// Uploads large payloads to blob storage.
    /// </summary>
    public interface IBlobStorage
    {
        BlobUploadResult UploadFromString(ClientConfiguration configuration, LargePayloadUploadPolicy largePayloadUploadPolicy,
            byte[] data, int totalDataLength, string fileName);
    }
}
