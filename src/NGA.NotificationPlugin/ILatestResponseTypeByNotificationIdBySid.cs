/*
 * Sid-keyed layer over latest response types per notification: writes and restore are
 * asynchronous, the lookup is synchronous and nullable, and removal takes only a notification id.
 */
using NGA.Manager.Interfaces;
using System;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface ILatestResponseTypeByNotificationIdBySid
    {
        Task AddOrUpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType);
        Task RemoveForAllSidsAsync(Guid notificationId);
        LatestResponseType? GetLatestResponseType(string sid, Guid notificationId);
        Task RestoreFromStorageAsync();
    }
}
