/*
 * Keeps endpoint details in a process-wide in-memory cache keyed by string, and creates that cache
 * on first add. A full endpoint response is cached only when any large-payload policy it has
 * carries a SAS token. Such an entry lives for 90 seconds less than its token cache time, and
 * never longer than ten minutes. A second overload caches a stub that marks further API calls as
 * disabled for a given number of seconds. Reads go through GetCachedEndPointInfo, which withholds
 * entries that cannot serve the given payload size.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using System;
using System.Threading;

namespace Torritix.Astra.Sdk.Transmitter.Common.DTO
{
    public sealed class CachePolicy
    {
        private static readonly object LockObj = new object();
        private static CachePolicy instance = null;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static CachePolicy Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (LockObj)
                    {
                        if (instance == null)
                        {
                            instance = new CachePolicy();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// A host may supply its own cache here; otherwise both add methods create one on first
        /// use, and lookups before any add find nothing.
        /// </summary>
        public IMemoryCache MemoryCache { set; get; }

        public void AddEndPointToMemoryCache(string strKey, EndPointInfo endPointInfo)
        {
            // A null endpoint is ignored and nothing is cached.
            if (endPointInfo == null)
            {
                return;
            }

            // SAS token is used. Hence LargePayloadUploadPolicy.ServiceSecurityPolicy.SasToken should have value
            if (endPointInfo.LargePayloadUploadPolicy != null &&
                endPointInfo.LargePayloadUploadPolicy.ServiceSecurityPolicy == null)
            {
                // Service doesn't give any SAS token. Don't cache such policy
                return;
            }

            // A large-payload policy without a SAS token is not cached either, so the next lookup
            // misses; a response with no large-payload policy passes both checks.
            if (endPointInfo.LargePayloadUploadPolicy != null &&
                endPointInfo.LargePayloadUploadPolicy.ServiceSecurityPolicy.SasToken == null)
            {
                return;
            }

            if (MemoryCache == null)
            {
                MemoryCache = new MemoryCache(new MemoryCacheOptions());
            }

            // Keep cache duration few mins prior to exact expiration time
            // To ensure new endpoint details are available for upload due to delay in ADDS payload processing at ESB
            TimeSpan d = TimeSpan.FromSeconds(endPointInfo.TokenCacheTimeInSeconds - 90);
            // Example: TokenCacheTimeInSeconds 3600 gives an absolute expiry 3510 seconds after
            // now.
            var expiredTime = DateTime.Now.Add(d);

            //Add auto cleanup of memory cache after 10 mins
            var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromMinutes(10));
            // The token cancels after ten minutes and expires the entry then, so whichever limit
            // is earlier wins; the 3510 seconds above become 600.
            var cts = new CancellationChangeToken(cancellationTokenSource.Token);

            var cacheEntryOptions =
                new MemoryCacheEntryOptions().SetPriority(CacheItemPriority.Normal).SetAbsoluteExpiration(expiredTime)
                    .AddExpirationToken(cts);

            // Set replaces any entry already stored under the same key.
            MemoryCache.Set(strKey, endPointInfo, cacheEntryOptions);
        }

        /// <summary>
        /// Caches a stub holding only the disable flag and duration, expired after
        /// durationToDisableCallToAPI seconds by both absolute time and token; 120 blocks calls for
        /// two minutes.
        /// </summary>
        public void AddEndPointToMemoryCache(string strKey, int durationToDisableCallToAPI)
        {
            EndPointInfo endPointInfo = new EndPointInfo();
            endPointInfo.IsDisableNextAPICall = true;
            endPointInfo.DisableNextAPICallDurationInSec = durationToDisableCallToAPI;

            if (MemoryCache == null)
            {
                MemoryCache = new MemoryCache(new MemoryCacheOptions());
            }

            TimeSpan d = TimeSpan.FromSeconds(durationToDisableCallToAPI);
            var expiredTime = DateTime.Now.Add(d);

            var cancellationTokenSource = new CancellationTokenSource(d);
            var cts = new CancellationChangeToken(cancellationTokenSource.Token);

            var cacheEntryOptions =
                new MemoryCacheEntryOptions().SetPriority(CacheItemPriority.Normal).SetAbsoluteExpiration(expiredTime)
                    .AddExpirationToken(cts);

            MemoryCache.Set(strKey, endPointInfo, cacheEntryOptions);
        }

        public EndPointInfo GetCachedEndPointInfo(string key, int? payloadSize = null)
        {
            EndPointInfo endPointInfo = null;
            if (MemoryCache != null)
            {
                MemoryCache.TryGetValue(key, out endPointInfo);
            }

            //Payload size is required to check with endpoint info to avoid multiple server calls
            if (endPointInfo != null)
            {
                // A null payloadSize makes the lifted comparison false, so the entry is returned;
                // payloadSize 5000 with limit 4096, no large-payload policy and no disable flag
                // returns null. Disable stubs that are found are always returned.
                if (payloadSize > endPointInfo.SmallPayloadSizeLimitInBytes
                    && endPointInfo.LargePayloadUploadPolicy == null && !endPointInfo.IsDisableNextAPICall)
                {
                    return null;
                }
            }

            return endPointInfo;
        }
    }
}
