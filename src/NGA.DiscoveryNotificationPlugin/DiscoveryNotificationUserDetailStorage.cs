/*
 * Keeps per-user discovery notification details in secure storage, with each user's SID as the
 * key, through a StorageWrapper bound to one named store and one Guid. The storage plugin comes
 * from the delegate given at construction. Reads catch and log any exception and return null. Add,
 * update and existence checks let exceptions reach the caller.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Storage;
using System;
using System.Threading.Tasks;

namespace NGA.DiscoveryNotificationPlugin
{   
    internal class DiscoveryNotificationUserDetailStorage : IDiscoveryNotificationUserDetailStorage
    {
        private const string DiscoveryNotificationDetailsStore = "DiscoveryNotificationDetails";

        private readonly ILog _log;

        private readonly StorageWrapper _storageWrapper;

        public DiscoveryNotificationUserDetailStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            _log = log;
            // The store name and Guid are constants, so every instance reads and writes the same
            // store.
            _storageWrapper = new StorageWrapper(_log, getStoragePluginFunc, DiscoveryNotificationDetailsStore, new Guid("{F45EFC3F-715A-41F3-AEC0-4702A2C6DE99}"));
        }

        public async Task<DiscoveryNotificationUserDetail> GetUserDetailAsync(string key)
        {
            // Stays null when the read throws, so callers must treat null as "no detail available"
            // rather than as an error.
            DiscoveryNotificationUserDetail result = null;

            try
            {
                _log.Trace($"{nameof(DiscoveryNotificationUserDetailStorage)}.{nameof(GetUserDetailAsync)}");
                result = await _storageWrapper.GetAsync<DiscoveryNotificationUserDetail>(key).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The key is logged here because callers pass a SID.
                _log.Error(ex, $"{nameof(DiscoveryNotificationUserDetailStorage)}.{nameof(GetUserDetailAsync)}: failed to retrieve DiscoveryNotification User Detail for sid {key}");
            }

            return result;
        }

        public async Task AddUserDetailAsync(string sid, DiscoveryNotificationUserDetail discoveryNotificationCache)
        {
            _log.Trace($"{nameof(DiscoveryNotificationUserDetailStorage)}.{nameof(AddUserDetailAsync)} {sid}");
            // Callers can use UserDetailExistsAsync to choose between this call and
            // UpdateUserDetailAsync.
            await _storageWrapper.AddAsync(sid, discoveryNotificationCache).ConfigureAwait(false);
        }

        public async Task UpdateUserDetailAsync(string sid, DiscoveryNotificationUserDetail discoveryNotificationCache)
        {
            _log.Trace($"{nameof(DiscoveryNotificationUserDetailStorage)}.{nameof(UpdateUserDetailAsync)} {sid}");
            await _storageWrapper.UpdateAsync(sid, discoveryNotificationCache);
        }

        public async Task<bool> UserDetailExistsAsync(string sid)
        {
            _log.Trace($"{nameof(DiscoveryNotificationUserDetailStorage)}.{nameof(UserDetailExistsAsync)} {sid}");
            // Exceptions are not caught here, unlike GetUserDetailAsync.
            return await _storageWrapper.KeyExistsAsync(sid);
        }
    }
}
