/*
 * Classifies a message by schema, data type, ingestion route, priority and header schema. All of
 * these are bare ints that Newtonsoft demands when reading, and their ranges are checked in
 * MessageTypeProfileValidation.
 */
using Newtonsoft.Json;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class MessageTypeProfile
    {
        [JsonProperty("SID", Required = Required.Always)]
        public int SchemaId { get; set; }

        /// <summary>
        /// Uses the same key SV as ApplicationProfile.SourceVersion; the two sit in separate JSON
        /// objects, MsgTypeProfile and AppProfile.
        /// </summary>
        [JsonProperty("SV", Required = Required.Always)]
        public int SchemaVersion { get; set; }

        [JsonProperty("DTC", Required = Required.Always)]
        public int DataTypeClassification { get; set; }

        [JsonProperty("IGT", Required = Required.Always)]
        public int IngestionType { get; set; }

        [JsonProperty("PR", Required = Required.Always)]
        public int Priority { get; set; }

        [JsonProperty("HSV", Required = Required.Always)]
        public int HeaderSchemaVersion { get; set; }
    }
}
