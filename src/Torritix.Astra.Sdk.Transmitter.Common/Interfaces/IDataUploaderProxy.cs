using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;

namespace Torritix.Astra.Sdk.Transmitter.Common.Interfaces
{
    /// <summary>
    /// Resolves the upload endpoints for a message.
    /// </summary>
    public interface IDataUploaderProxy
    {
        EndPointInfo LoadEndPoint(DeviceProfile deviceProfile, Message message, ClientConfiguration clientConfiguration,
            ApplicationProfile applicationProfile, int? size = null);
    }
}
