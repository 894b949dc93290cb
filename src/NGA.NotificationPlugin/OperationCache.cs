/*
 * Keeps the notifications that are still cached and holds three stores in step for them: an
 * in-memory list of NotificationDetail entries mirrored to NotificationDetailStorage, the
 * operation history per notification, and the latest response type per sid and notification.
 * Adding an operation always writes its history first, and only a New operation then creates a
 * detail entry whose CacheDuration sets when it expires. RemoveAsync, whether called directly or
 * from the expiry sweep, deletes a notification from all three stores. GetUnsentOperations walks
 * the detail list and asks the history which operations a sid still needs. RestoreFromStorageAsync
 * reloads all three stores and then raises NewNotificationsRestored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Extensions;

namespace NGA.NotificationPlugin
{
    internal class OperationCache : IOperationCache
    {
        private ILatestResponseTypeByNotificationIdBySid LatestResponseTypeByNotificationIdBySid { get; }
        private IOperationHistoryByNotificationId OperationHistoryByNotificationId { get; }
        private INotificationDetailStorage NotificationDetailStorage { get; }
        private ILog Log { get; }

        /// <summary>
        /// Holds the notifications currently cached, in the order they were added or restored.
        /// GetUnsentOperations and the expiry sweep look only at ids in this list, so a history
        /// entry without a matching detail is never returned or expired from here.
        /// </summary>
        private LinkedList<NotificationDetail> NotificationDetails { get; } = new LinkedList<NotificationDetail>();

        public OperationCache(ILatestResponseTypeByNotificationIdBySid latestResponseTypeByNotificationIdBySid,
            IOperationHistoryByNotificationId operationHistoryByNotificationId,
            INotificationDetailStorage notificationDetailStorage,
            ILog log)
        {
            LatestResponseTypeByNotificationIdBySid = latestResponseTypeByNotificationIdBySid;
            OperationHistoryByNotificationId = operationHistoryByNotificationId;
            NotificationDetailStorage = notificationDetailStorage;
            Log = log;
        }

        /// <summary>
        /// Raised only by RestoreFromStorageAsync, and only when at least one detail was restored;
        /// it is fired without being awaited.
        /// </summary>
        public event EventHandler NewNotificationsRestored;

        /// <summary>
        /// An activation always stores ActivatedHistory for this sid and notification, whatever
        /// else the action carries. OperationQueueBySid treats that value as the signal to stop
        /// queueing that notification's operations for the sid.
        /// </summary>
        public async Task AddUserActionAsync(string sid, UserAction userAction)
        {
            var notificationId = userAction.NotificationId;
            var latestResponseType = LatestResponseType.ActivatedHistory;
            Log.Info($"{nameof(OperationCache)}.{nameof(AddUserActionAsync)} {sid}, {notificationId}");

            await LatestResponseTypeByNotificationIdBySid.AddOrUpdateAsync(sid, notificationId, latestResponseType);
        }

        /// <summary>
        /// The response type comes from the result itself. The store call overwrites any earlier
        /// value for the same sid and notification, so only the most recent response counts.
        /// </summary>
        public async Task AddOperationResultAsync(string sid, IOperationResult operationResult)
        {
            var notificationId = operationResult.NotificationId;
            var latestResponseType = operationResult.GetLatestResponseType();
            Log.Info($"{nameof(OperationCache)}.{nameof(AddOperationResultAsync)} {sid}, {notificationId}, {latestResponseType}");

            await LatestResponseTypeByNotificationIdBySid.AddOrUpdateAsync(sid, notificationId, latestResponseType);
        }

        /// <summary>
        /// The history is written before any detail is created. If the history call throws, for
        /// example on a second New for the same id or an update with no history, no detail is
        /// added. Operation types other than New only extend the history.
        /// </summary>
        public async Task AddAsync(INotificationOperation notificationOperation)
        {
            var notificationId = notificationOperation.NotificationParameters.NotificationId;
            Log.Info($"{nameof(OperationCache)}.{nameof(AddAsync)} {notificationId}, {notificationOperation.NotificationOperationType}");

            await OperationHistoryByNotificationId.AddOrUpdateAsync(notificationId, notificationOperation);

            if (notificationOperation.NotificationOperationType == NotificationOperationType.New)
            {
                await AddNotificationDetailAsync(notificationOperation);
            }
        }

        public async Task RemoveExpiredNotificationsAsync()
        {
            Log.Info($"{nameof(OperationCache)}.{nameof(RemoveExpiredNotificationsAsync)} started");

            // CacheDuration is compared as an absolute point in time against the local now. The
            // matches are copied with ToList because RemoveAsync removes nodes from
            // NotificationDetails, and changing a LinkedList while it is being enumerated throws.
            var expired = NotificationDetails.Where(x => DateTimeOffset.Now > x.CacheDuration).ToList();

            foreach (var detail in expired)
            {
                await RemoveAsync(detail.NotificationId);
            }
        }

        /// <summary>
        /// The id must be in NotificationDetails, because First throws InvalidOperationException
        /// when nothing matches. The detail goes first, then the history, then the response types
        /// for every sid.
        /// </summary>
        public async Task RemoveAsync(Guid notificationId)
        {
            Log.Info($"{nameof(OperationCache)}.{nameof(RemoveAsync)} {notificationId} started");

            var notificationDetail = NotificationDetails.First(x => x.NotificationId == notificationId);
            await RemoveNotificationDetailAsync(notificationDetail);
            await OperationHistoryByNotificationId.RemoveAsync(notificationDetail.NotificationId);
            await LatestResponseTypeByNotificationIdBySid.RemoveForAllSidsAsync(notificationDetail.NotificationId);
        }

        public List<INotificationOperation> GetUnsentOperations(string sid)
        {
            Log.Info($"{nameof(OperationCache)}.{nameof(GetUnsentOperations)} {sid}");

            var result = new List<INotificationOperation>();

            // The ids are copied up front so the loop does not depend on the list while the
            // history is being queried.
            var notificationIds = NotificationDetails.Select(x => x.NotificationId).ToList();

            foreach (var notificationId in notificationIds)
            {
                // This is the sid's last recorded response for the notification. It is passed on
                // unchanged, and the history decides which operations are still unsent for it.
                var latestResponseType = LatestResponseTypeByNotificationIdBySid.GetLatestResponseType(sid, notificationId);
                // Throws if a cached detail has no history entry. Results are appended in the
                // order of NotificationDetails.
                result.AddRange(OperationHistoryByNotificationId.GetUnsentOperations(notificationId, latestResponseType, sid));
            }

            return result;
        }

        public async Task RestoreFromStorageAsync()
        {
            Log.Info($"{nameof(OperationCache)}.{nameof(RestoreFromStorageAsync)} started");

            // Clearing first keeps a repeated restore from duplicating the entries.
            NotificationDetails.Clear();

            var details = await NotificationDetailStorage.GetAllAsync();
            Log.Trace($"{nameof(OperationCache)}.{nameof(RestoreFromStorageAsync)} Count = {details.Count}");
            foreach (var detail in details)
            {
                NotificationDetails.AddLast(detail);
            }

            // The response types and the history are reloaded after the details, so the event
            // below fires only once all three stores hold the restored state.
            await LatestResponseTypeByNotificationIdBySid.RestoreFromStorageAsync();
            await OperationHistoryByNotificationId.RestoreFromStorageAsync();

            if (NotificationDetails.Count > 0)
            {
                NewNotificationsRestored?.AsyncFireAndForget(this, EventArgs.Empty, CancellationToken.None, Log);
            }
        }

        private async Task AddNotificationDetailAsync(INotificationOperation notificationOperation)
        {
            var notificationId = notificationOperation.NotificationParameters.NotificationId;
            Log.Info($"{nameof(OperationCache)}.{nameof(AddNotificationDetailAsync)} {notificationId}");

            // A duration is required because it supplies the CacheDuration that decides when the
            // expiry sweep removes this notification.
            if (notificationOperation.NotificationDuration == null)
            {
                throw new InvalidOperationException($"{nameof(notificationOperation.NotificationDuration)} should not be null");
            }

            // The detail is added to memory first and then persisted under the same notification
            // id.
            var notificationDetail = new NotificationDetail(notificationOperation.NotificationParameters.NotificationId, notificationOperation.NotificationDuration.CacheDuration, notificationOperation.CreateDateTime);
            NotificationDetails.AddLast(notificationDetail);
            await NotificationDetailStorage.AddAsync(notificationOperation.NotificationParameters.NotificationId, notificationDetail);
        }

        private async Task RemoveNotificationDetailAsync(NotificationDetail notificationDetail)
        {
            Log.Info($"{nameof(OperationCache)}.{nameof(RemoveNotificationDetailAsync)} {notificationDetail.NotificationId}");

            NotificationDetails.Remove(notificationDetail);
            await NotificationDetailStorage.RemoveAsync(notificationDetail.NotificationId);
        }
    }
}
