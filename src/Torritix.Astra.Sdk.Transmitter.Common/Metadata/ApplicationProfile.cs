/*
 * Names and versions of the transmitter, source and collecting software, serialized by
 * Newtonsoft.Json under two-letter keys. Only the transmitter pair has defaults; the other four
 * stay null until set.
 */
using Newtonsoft.Json;
using System.Reflection;

namespace Torritix.Astra.Sdk.Transmitter.Common.Metadata
{
    public class ApplicationProfile
    {
        [JsonProperty("TA")]
        public string TransmitterAgent { get; set; } = "Astra Transmitter";
        /// <summary>
        /// Takes the version of the assembly that holds this class, not of the calling application,
        /// and is null if no version is available.
        /// </summary>
        [JsonProperty("TV")]
        public string? TransmitterVersion { get; set; } = Assembly.GetExecutingAssembly().GetName()?.Version?.ToString();

        [JsonProperty("SA")]
        public string SourceAgent { get; set; }

        [JsonProperty("SV")]
        public string SourceVersion { get; set; }

        [JsonProperty("CA")]
        public string CollectingAgent { get; set; }

        [JsonProperty("CV")]
        public string CollectingVersion { get; set; }
    }
}
