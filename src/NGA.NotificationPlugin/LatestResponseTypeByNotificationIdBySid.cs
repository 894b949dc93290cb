using Torritix.Client.Framework.Common;
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    /// <summary>
    /// This class for querying user's click or close action on notification (used with key)
    /// </summary>
    internal class LatestResponseTypeByNotificationIdBySid : ILatestResponseTypeByNotificationIdBySid
    {
        /// <summary>
        /// log for write log
        /// </summary>
        private ILog Log { get; }

        /// <summary>
        /// Storage interface for query, add, update, remove operation
        /// </summary>
        private ILastestResponseTypeStorage LatestResponseTypeStorage { get; }

        /// <summary>
        /// Key is sid, value is LatestResponseTypeByNotificationId
        /// </summary>
        private Dictionary<string, LatestResponseTypeByNotificationId> Dict { get; } = new Dictionary<string, LatestResponseTypeByNotificationId>();

        /// <summary>
        /// This is constructor
        /// </summary>
        /// <param name="log">log for write log</param>
        /// <param name="latestResponseTypeStorage">Storage interface for query, add, update, remove operation</param>
        public LatestResponseTypeByNotificationIdBySid(ILog log, ILastestResponseTypeStorage latestResponseTypeStorage)
        {
            Log = log;
            this.LatestResponseTypeStorage = latestResponseTypeStorage;
        }

        /// <summary>
        /// This method is adding or updating membership
        /// </summary>
        /// <param name="sid">indicate sid</param>
        /// <param name="notificationId">Indicate notificationId</param>
        /// <param name="latestResponseType">Indicate user response to notification, click or close</param>
        /// <returns>this is async operation</returns>
        public async Task AddOrUpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(AddOrUpdateAsync)} {notificationId}, {latestResponseType}");
            // Validation runs before any change, so a rejected transition leaves both memory and
            // storage untouched and throws InvalidOperationException to the caller.
            ValidateTransition(sid, notificationId, latestResponseType);

            // The per-sid entry is created lazily, so a user appears here only after their first
            // response.
            AddSidToDictionaryIfNeeded(sid);
            // Memory is changed before storage is written; if the storage call fails, memory
            // already holds the new value and the two differ until the next restore.
            var isUpdate = Dict[sid].AddOrUpdate(notificationId, latestResponseType);

            // The add-or-update flag picks the storage call, so storage gets an update only for a
            // notice this user already had in memory.
            await AddOrUpdateStorageAsync(isUpdate, sid, notificationId, latestResponseType);
        }

        /// <summary>
        /// Removing membership for existing notificationId from all logged on users
        /// </summary>
        /// <param name="notificationId">indicate to notificationId</param>
        /// <returns>this is async operation</returns>
        public async Task RemoveForAllSidsAsync(Guid notificationId)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(RemoveForAllSidsAsync)} {notificationId}");

            // Awaiting inside the loop over Dict means the dictionary must not be changed by
            // another caller until this finishes, or enumeration throws.
            foreach (var (sid, latestResponseTypeByNotificationId) in Dict)
            {
                latestResponseTypeByNotificationId.Remove(notificationId);
                // Storage removal is requested for every known sid, including those that never had
                // this notification id in memory.
                await RemoveStorageAsync(notificationId, sid);
            }
        }

        /// <summary>
        /// Query LatestResponseType with sid and notificationId
        /// </summary>
        /// <param name="sid">indicate sid</param>
        /// <param name="notificationId">indicate notificationId</param>
        /// <returns>LatestResponseType</returns>
        public LatestResponseType? GetLatestResponseType(string sid, Guid notificationId)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(GetLatestResponseType)} {sid}, {notificationId}");
            // An unknown sid gives null, the same as an unknown notification id, so
            // ValidateTransition treats a new user like a new notice.
            if (!Dict.ContainsKey(sid))
            {
                return null;
            }

            return Dict[sid].GetLatestResponseType(notificationId);
        }

        /// <summary>
        /// Restore membership from storage with asynchronously
        /// </summary>
        /// <returns>this is async operation</returns>
        public async Task RestoreFromStorageAsync()
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(RestoreFromStorageAsync)} started");
            // Clearing first means memory holds only what storage returns; anything not yet saved
            // is dropped.
            Dict.Clear();

            // A sid repeated in the storage result would make Add throw and leave the dictionary
            // partly restored.
            foreach (var (sid, dictionary) in await LatestResponseTypeStorage.GetAllAsync())
            {
                var latestResponseTypeByNotificationId = new LatestResponseTypeByNotificationId(Log);
                // Restored values are taken as they are, without transition checks.
                latestResponseTypeByNotificationId.RestoreFromStorage(dictionary);
                Dict.Add(sid, latestResponseTypeByNotificationId);
            }
        }

        /// <summary>
        /// Add sid key in dictionary if not exists. value is LatestResponseTypeByNotificationId
        /// </summary>
        /// <param name="sid">indicate sid</param>
        private void AddSidToDictionaryIfNeeded(string sid)
        {
            if (Dict.ContainsKey(sid))
            {
                return;
            }
            else
            {
                Log.Trace($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(AddSidToDictionaryIfNeeded)} Added {sid} to Dict");
                Dict.Add(sid, new LatestResponseTypeByNotificationId(Log));
            }
        }

        /// <summary>
        /// Adding or updating item to storage
        /// </summary>
        /// <param name="isUpdate">whether need update</param>
        /// <param name="sid">indicate sid</param>
        /// <param name="notificationId">indicate notificationId</param>
        /// <param name="latestResponseType">indicate LatestResponseType</param>
        /// <returns>this is async operation</returns>
        private async Task AddOrUpdateStorageAsync(bool isUpdate, string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(AddOrUpdateStorageAsync)} started");

            if (isUpdate)
            {
                await LatestResponseTypeStorage.UpdateAsync(sid, notificationId, latestResponseType);
            }
            else
            {
                await LatestResponseTypeStorage.AddAsync(sid, notificationId, latestResponseType);
            }
        }

        /// <summary>
        /// Remove item from storage
        /// </summary>
        /// <param name="notificationId">indicate notificationId</param>
        /// <param name="sid">indicate sid</param>
        /// <returns>this is async operation</returns>
        private async Task RemoveStorageAsync(Guid notificationId, string sid)
        {
            Log.Info($"{nameof(LatestResponseTypeByNotificationIdBySid)}.{nameof(RemoveStorageAsync)} started");
            await LatestResponseTypeStorage.RemoveAsync(sid, notificationId);
        }

        /// <summary>
        /// Validating the transition between user operations click or close
        /// </summary>
        /// <param name="sid">indicate sid</param>
        /// <param name="notificationId">Indicate notificationId</param>
        /// <param name="latestResponseType">Indicate user response to notification, click or close</param>
        private void ValidateTransition(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            var currentState = GetLatestResponseType(sid, notificationId);
            // IsValidateTransition is called on a nullable value, so it must handle null as the
            // no-response-yet state.
            if (!currentState.IsValidateTransition(latestResponseType))
            {
                throw new InvalidOperationException($"LatestResponseType cannot transition from {currentState} to {latestResponseType}");
            }
        }
    }
}
