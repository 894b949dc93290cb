/*
 * Contract for per-user discovery notification detail storage keyed by SID. Callers check
 * existence to decide between adding and updating.
 */
using System.Threading.Tasks;

namespace NGA.DiscoveryNotificationPlugin
{
    internal interface IDiscoveryNotificationUserDetailStorage
    {
        Task UpdateUserDetailAsync(string sid, DiscoveryNotificationUserDetail discoveryNotificationCache);

        Task<DiscoveryNotificationUserDetail> GetUserDetailAsync(string key);

        Task AddUserDetailAsync(string sid, DiscoveryNotificationUserDetail discoveryNotificationCache);

        Task<bool> UserDetailExistsAsync(string sid);
    }
}
