using System;
using System.Collections.Generic;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>
    /// One telemetry message with its schema, classification, metadata and payload.
    /// </summary>
    public class Message
    {
        //Schema Id
        public int SchemaId { get; set; }

        //Schema version
        public int SchemaVersion { get; set; }

        //Priority
        public int Priority { get; set; }

        //DataClassificationCode
        public int DataClassification { get; set; }

        //Event Created Date Time
        public string EventCreatedUtc { get; set; } =
            string.Format("{0:yyyy-MM-dd'T'HH:mm:ss.FFFFFFFZ}", DateTime.UtcNow);

        //Token
        public string Token { get; set; }

        //Custom Header Metadata
        public List<KeyValuePair<string, string>> CustomHeaderMetadata { get; set; }

        //Custom Payload Metadata
        public Dictionary<string, string> CustomPayloadMetadata { get; set; }

        //Payload
        public string Payload { get; set; }
    }
}
