/*
 * Persists one OperationHistoryState per notification id, with separate add and update calls;
 * GetAllAsync returns them keyed by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IOperationHistoryStorage
    {
        Task AddAsync(Guid notificationId, OperationHistoryState operationHistoryState);
        Task UpdateAsync(Guid notificationId, OperationHistoryState operationHistoryState);
        Task RemoveAsync(Guid notificationId);
        Task<Dictionary<Guid, OperationHistoryState>> GetAllAsync();
    }
}
