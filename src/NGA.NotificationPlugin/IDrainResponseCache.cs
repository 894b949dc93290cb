/*
 * Contract for one parameterless asynchronous call that drains a response cache.
 */
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IDrainResponseCache
    {
        Task DrainResponseCacheAsync();
    }
}
