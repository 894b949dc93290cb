/*
 * Identity, timestamps and original size of one event. Every key is Required.Always, and the
 * timestamps are plain strings whose format nothing here checks.
 */
using Newtonsoft.Json;
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class MessageProfile
    {
        [JsonProperty("EvId", Required = Required.Always)]
        public Guid EventUniqueId { get; set; }

        [JsonProperty("EC", Required = Required.Always)]
        public string EventCreatedUtc { get; set; }

        [JsonProperty("ES", Required = Required.Always)]
        public string EventSentUtc { get; set; }

        [JsonProperty("OSB", Required = Required.Always)]
        public int OriginalSizeBytes { get; set; }
    }
}
