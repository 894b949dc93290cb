/*
 * Persists one OperationHistoryState per notification id through a StorageWrapper, using
 * Guid.ToString() as the key. Add, update and remove log the id and await a single wrapper call.
 * GetAllAsync parses each key back with new Guid, so keys must stay in a format that constructor
 * accepts.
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
    internal class OperationHistoryStorage : IOperationHistoryStorage
    {
        private const StoreType SType = StoreType.OperationHistory;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }

        public OperationHistoryStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.OperationHistory.ToString(),
                new Guid("{CC05AE46-D0AF-48B9-BCC8-D32A65AB203A}"));
        }

        public async Task AddAsync(Guid notificationId, OperationHistoryState operationHistoryState)
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(AddAsync)} {notificationId}");

            // Guid.ToString() gives the hyphenated 36-character form, which new Guid in
            // GetAllAsync parses back to the same value.
            var id = notificationId.ToString();
            await StorageWrapper.AddAsync(id, operationHistoryState);
        }

        public async Task UpdateAsync(Guid notificationId, OperationHistoryState operationHistoryState)
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(UpdateAsync)} {notificationId}");

            var id = notificationId.ToString();
            await StorageWrapper.UpdateAsync(id, operationHistoryState);
        }

        public async Task RemoveAsync(Guid notificationId)
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(RemoveAsync)} {notificationId}");

            var id = notificationId.ToString();
            await StorageWrapper.RemoveAsync(id, true);
        }

        public async Task<Dictionary<Guid, OperationHistoryState>> GetAllAsync()
        {
            Log.Info($"{nameof(OperationHistoryStorage)}.{nameof(GetAllAsync)}");

            var result = new Dictionary<Guid, OperationHistoryState>();

            foreach (var (key, state) in await StorageWrapper.GetDictionaryAsync<OperationHistoryState>())
            {
                // A key that is not Guid text throws FormatException; Add throws if two keys parse
                // to the same Guid, for example when they differ only in case.
                result.Add(new Guid(key), state);
            }

            return result;
        }
    }
}
