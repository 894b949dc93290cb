/*
 * Persists NotificationDetail values through a StorageWrapper, keyed by the string that
 * StorageHelper.ToLower makes from the notification id. Add and remove build the key the same way,
 * so they address the same entry. GetAllAsync returns the stored values as a list and drops their
 * keys.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Manager.Common;
using NGA.Storage;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    [SupportedOSPlatform("windows")]
    internal class NotificationDetailStorage : INotificationDetailStorage
    {
        private const StoreType SType = StoreType.NotificationDetail;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }

        public NotificationDetailStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            // The store name is the enum member name, and each storage class passes a different
            // fixed Guid.
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.NotificationDetail.ToString(),
                new Guid("{1CC94053-E25B-4467-B14C-48FFC0450C2B}"));
        }

        public async Task AddAsync(Guid notificationId, NotificationDetail notificationDetail)
        {
            Log.Info($"{nameof(NotificationDetailStorage)}.{nameof(AddAsync)} {notificationId}");

            var id = StorageHelper.ToLower(notificationId);
            await StorageWrapper.AddAsync(id, notificationDetail);
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            Log.Info($"{nameof(NotificationDetailStorage)}.{nameof(RemoveAsync)} {notificationId}");

            var id = StorageHelper.ToLower(notificationId);
            // The key conversion must match AddAsync exactly, or the remove targets a different
            // entry.
            await StorageWrapper.RemoveAsync(id, true);
        }

        public async Task<List<NotificationDetail>> GetAllAsync()
        {
            Log.Info($"{nameof(NotificationDetailStorage)}.{nameof(GetAllAsync)}");

            return await StorageWrapper.GetListAsync<NotificationDetail>();
        }
    }
}
