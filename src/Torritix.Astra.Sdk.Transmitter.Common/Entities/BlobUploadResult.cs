/*
 * Plain result of one blob upload: status, error text, time taken, file key and folder path.
 */
namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    public class BlobUploadResult
    {
        public bool UploadStatus { get; set; }
        public string ExceptionMessage { get; set; }
        public string TimeTakenForUpload { get; set; }
        public string FileKey { get; set; }
        public string FolderPath { get; set; }
    }
}
