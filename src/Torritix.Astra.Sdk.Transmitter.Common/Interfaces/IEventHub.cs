using System.Threading.Tasks;
using Torritix.Astra.Sdk.Transmitter.Common.DTO;
using Torritix.Astra.Sdk.Transmitter.Common.Entities;

namespace Torritix.Astra.Sdk.Transmitter.Common.Interfaces
{
    /// <summary>
    /// Sends small payloads to the event hub.
    /// </summary>
    public interface IEventHub
    {
        EventHubUploadResult UploadMessage(ClientConfiguration configuration, SmallPayloadUploadPolicy endpoint, string messageData, string serviceTag);

        Task<EventHubUploadResult> UploadMessageAsync(ClientConfiguration configuration, SmallPayloadUploadPolicy smallPayloadUploadPolicy, string messageData, string serviceTag);
    }
}
