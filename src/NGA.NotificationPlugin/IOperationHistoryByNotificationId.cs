/*
 * Keeps operation history per notification id; GetUnsentOperations takes the notification id, a
 * nullable latest response type and a sid, while writes and restore are asynchronous.
 */
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IOperationHistoryByNotificationId
    {
        Task RemoveAsync(Guid notificationId);
        Task AddOrUpdateAsync(Guid notificationId, INotificationOperation notificationOperation);
        List<INotificationOperation> GetUnsentOperations(Guid notificationId, LatestResponseType? latestResponseType, string sid);
        Task RestoreFromStorageAsync();
    }
}
