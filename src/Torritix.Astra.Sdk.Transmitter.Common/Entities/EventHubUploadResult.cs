/*
 * Outcome of one event hub send: status, error text and elapsed time.
 */
namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    public class EventHubUploadResult
    {
        public bool UploadStatus { get; set; }
        public string ExceptionMessage { get; set; }
        public string TimeTakenToSendEvent { get; set; }
    }
}
