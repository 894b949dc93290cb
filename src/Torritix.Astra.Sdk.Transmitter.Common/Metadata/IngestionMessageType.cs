/*
 * Ingestion kinds numbered from 1, so the enum's default value 0 matches none of them.
 */
namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class IngestionMessageType
    {
        public enum IngestionType
        {
            BLOBUPLOAD = 1,
            EVENTHUB = 2,
            EXCEPTION = 3
        }
    }
}
