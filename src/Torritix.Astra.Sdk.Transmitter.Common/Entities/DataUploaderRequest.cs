/*
 * Upload request metadata serialized with short JSON keys: geography, service tag, schema id and
 * version, source, transmitter and collector app names and versions, priority, data
 * classification, payload size and custom headers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    /// <summary>
    /// Each property maps to the abbreviation named in its comment, and every value is sent as it
    /// is set.
    /// </summary>
    public class DataUploaderRequest
    {
        //Geo Id
        [JsonProperty("gid")]
        public int GeoId { get; set; }
        //ServiceTag
        [JsonProperty("st")]
        public string ServiceTag { get; set; }

        //Schema Id(SID)
        [JsonProperty("sid")]
        public int SchemaId { get; set; }

        //Schema version(SVID)
        [JsonProperty("svid")]
        public int SchemaVersion { get; set; }

        //Source App Name(SAN)
        [JsonProperty("san")]
        public string SourceAppName { get; set; }

        //Source App Version (SAV)
        [JsonProperty("sav")]
        public string SourceAppVersion { get; set; }

        //Transmitter Name (TAN)
        [JsonProperty("tan")]
        public string TransmitterAppName { get; set; }

        //Transmitter version(TAV)
        [JsonProperty("tav")]
        public string TransmitterAppVersion { get; set; }

        //Collector Name(CAN)
        [JsonProperty("can")]
        public string CollectorAppName { get; set; }

        //Collector Version(CAV)
        [JsonProperty("cav")]
        public string CollectorAppVersion { get; set; }

        //Priority(PID), 
        [JsonProperty("pid")]
        public int Priority { get; set; }

        //DataClassificationCode
        [JsonProperty("dcid")]
        public int DataClassificationId { get; set; }

        //PayloadSizeInBytes(PSB)
        [JsonProperty("psb")]
        public int PayloadSizeInBytes { get; set; }

        /// <summary>
        /// A list of pairs, unlike a dictionary, keeps order and allows the same header key twice;
        /// Newtonsoft writes each pair as an object with Key and Value.
        /// </summary>
        [JsonProperty("chm")]	//Custom Header Metadata
        public List<KeyValuePair<string, string>> CustomHeaderMetadata { get; set; }
    }
}
