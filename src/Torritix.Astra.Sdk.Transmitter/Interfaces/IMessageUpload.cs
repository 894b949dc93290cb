/*
 * Contract for sending one message with a configuration and application profile, returning an
 * UploadResult directly or as a task.
 */
using Torritix.Astra.Sdk.Transmitter.Common.Entities;
using Torritix.Astra.Sdk.Transmitter.Common.Metadata;
using System.Threading.Tasks;

namespace Torritix.Astra.Sdk.Transmitter.Interfaces
{
    public interface IMessageUpload
    {
        UploadResult UploadMessage(Message message, ClientConfiguration configuration, ApplicationProfile appProfile);
        Task<UploadResult> UploadMessageAsync(Message message, ClientConfiguration configuration, ApplicationProfile appProfile);
    }
}
