/*
 * Caches user actions and operation results per plugin Guid, and exposes asynchronous queue
 * running and storage restore.
 */
using NGA.Manager.Interfaces;
using System;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IResponseCache
    {
        Task AddUserActionAsync(Guid pluginId, UserAction userAction);
        Task AddOperationResultAsync(Guid pluginId, OperationResult operationResult);
        Task RunQueuesForAllPluginIdsAsync();
        Task RestoreFromStorageAsync();
    }
}
