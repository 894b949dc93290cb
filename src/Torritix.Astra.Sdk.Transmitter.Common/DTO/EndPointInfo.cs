/*
 * Endpoint details mapped from short JSON keys, with upload type, small-payload size limit, large
 * and small payload policies and token cache time. The two disable members have no key attribute;
 * CachePolicy sets them on its stub entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    public class EndPointInfo
    {
        [JsonProperty("upt")]
        public int UploadType { get; set; }

        [JsonProperty("spb")]
        public long SmallPayloadSizeLimitInBytes { get; set; }

        [JsonProperty("lpp")]
        public LargePayloadUploadPolicy LargePayloadUploadPolicy { get; set; }

        [JsonProperty("spp")]
        public List<SmallPayloadUploadPolicy> SmallPayloadUploadPolicies { get; set; }

        /// <summary>
        /// CachePolicy caches the entry for 90 seconds less than this value.
        /// </summary>
        [JsonProperty("tcs")] //Token cache Time in seconds
        public int TokenCacheTimeInSeconds { get; set; }

        //disable further API Call for specified time

        public bool IsDisableNextAPICall { get; set; }

        public int DisableNextAPICallDurationInSec { get; set; }
    }
}
