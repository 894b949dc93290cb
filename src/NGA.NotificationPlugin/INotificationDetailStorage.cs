/*
 * Contract for persisting NotificationDetail values by notification id; GetAllAsync returns them
 * as a flat list without their ids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface INotificationDetailStorage
    {
        Task AddAsync(Guid notificationId, NotificationDetail notificationDetail);
        Task RemoveAsync(Guid notificationId);
        Task<List<NotificationDetail>> GetAllAsync();
    }
}
