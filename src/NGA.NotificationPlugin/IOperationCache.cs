/*
 * Caches notification operations: user actions and results are added per sid, notifications are
 * added or removed by id, expired ones are purged, and unsent operations are read synchronously
 * per sid; NewNotificationsRestored is an EventHandler event.
 */
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IOperationCache
    {
        Task AddUserActionAsync(string sid, UserAction userAction);
        Task AddOperationResultAsync(string sid, IOperationResult operationResult);
        Task AddAsync(INotificationOperation notificationOperation);
        Task RemoveExpiredNotificationsAsync();
        Task RemoveAsync(Guid notificationId);
        List<INotificationOperation> GetUnsentOperations(string sid);
        Task RestoreFromStorageAsync();
        event EventHandler NewNotificationsRestored;
    }
}
