/*
 * Maps each notification id to its OperationHistory and mirrors every change to
 * OperationHistoryStorage. A New operation creates an entry, which must not exist yet. Any other
 * operation type is appended to an existing entry, which must already exist, and then the whole
 * updated state is persisted. RestoreFromStorageAsync rebuilds the map from the stored states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;

namespace NGA.NotificationPlugin
{
    internal class OperationHistoryByNotificationId : IOperationHistoryByNotificationId
    {
        private ILog Log { get; }
        private IOperationHistoryStorage OperationHistoryStorage { get; }

        /// <summary>
        /// There is one OperationHistory per notification id. The New operation creates it, and
        /// RemoveAsync or RestoreFromStorageAsync discard it.
        /// </summary>
        private Dictionary<Guid, OperationHistory> Dict { get; } = new Dictionary<Guid, OperationHistory>();

        public OperationHistoryByNotificationId(ILog log,
            IOperationHistoryStorage operationHistoryStorage)
        {
            Log = log;
            OperationHistoryStorage = operationHistoryStorage;
        }

        /// <summary>
        /// An unknown id is a no-op in memory, since Dictionary.Remove just returns false, but the
        /// storage removal is still requested.
        /// </summary>
        public async Task RemoveAsync(Guid notificationId)
        {
            Log.Info($"{nameof(OperationHistoryByNotificationId)}.{nameof(RemoveAsync)} {notificationId}");

            Dict.Remove(notificationId);
            await OperationHistoryStorage.RemoveAsync(notificationId);
        }

        public async Task AddOrUpdateAsync(Guid notificationId, INotificationOperation notificationOperation)
        {
            Log.Info($"{nameof(OperationHistoryByNotificationId)}.{nameof(AddOrUpdateAsync)} {notificationId}");

            // The operation type alone decides between creating and appending, so a New operation
            // for a known id throws instead of updating the entry.
            if (notificationOperation.NotificationOperationType == NotificationOperationType.New)
                await AddAsync(notificationId, notificationOperation);
            else
                await UpdateAsync(notificationId, notificationOperation);
        }

        /// <summary>
        /// Throws when the notification has no history. The result is copied with ToList, so the
        /// caller gets its own list.
        /// </summary>
        public List<INotificationOperation> GetUnsentOperations(Guid notificationId, LatestResponseType? latestResponseType, string sid)
        {
            Log.Info($"{nameof(OperationHistoryByNotificationId)}.{nameof(GetUnsentOperations)} {notificationId}, {latestResponseType}, {sid}");

            if (!Dict.ContainsKey(notificationId))
            {
                throw new InvalidOperationException($"{nameof(OperationHistory)} not found");
            }

            return Dict[notificationId].GetUnsentOperations(latestResponseType, sid).ToList();
        }

        public async Task RestoreFromStorageAsync()
        {
            Log.Info($"{nameof(OperationHistoryByNotificationId)}.{nameof(RestoreFromStorageAsync)} started");

            // Clearing first is required because Dict.Add below throws on a key that is already
            // present.
            Dict.Clear();

            var states = await OperationHistoryStorage.GetAllAsync();
            Log.Trace($"{nameof(OperationHistoryByNotificationId)}.{nameof(RestoreFromStorageAsync)} count = {states.Count}");
            // Each stored state is deconstructed into its notification id and state. A repeated id
            // would make Dict.Add throw.
            foreach (var (notificationId, state) in states)
            {
                Dict.Add(notificationId, new OperationHistory(state));
            }
        }

        private async Task AddAsync(Guid notificationId, INotificationOperation notificationOperation)
        {
            Log.Info($"{nameof(OperationHistoryByNotificationId)}.{nameof(AddAsync)} {notificationId}, {notificationOperation.NotificationSourceType}");

            if (Dict.ContainsKey(notificationId))
            {
                throw new InvalidOperationException("NewOperation already exists for notificationId");
            }

            Dict.Add(notificationId, new OperationHistory(notificationOperation));
            // The first persisted state holds only the New operation, with the other two
            // constructor arguments left null.
            await OperationHistoryStorage.AddAsync(notificationId, new OperationHistoryState(notificationOperation, null, null));
        }

        private async Task UpdateAsync(Guid notificationId, INotificationOperation notificationOperation)
        {
            Log.Info($"{nameof(OperationHistoryByNotificationId)}.{nameof(UpdateAsync)} {notificationId}, {notificationOperation.NotificationSourceType}");

            if (!Dict.ContainsKey(notificationId))
            {
                throw new InvalidOperationException($"{nameof(OperationHistory)} not found");
            }

            var entry = Dict[notificationId];
            entry.AddOperation(notificationOperation);

            // Each update rewrites the entry's complete state rather than only the operation just
            // appended.
            await OperationHistoryStorage.UpdateAsync(notificationId, entry.ToOperationHistoryState());
        }
    }
}
