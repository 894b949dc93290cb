/*
 * Persists OperationResult values under a plugin id plus a result Guid; GetAllAsync groups them
 * into lists keyed by plugin id as a string.
 */
using NGA.Manager.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    internal interface IOperationResultStorage
    {
        Task AddAsync(Guid pluginId, Guid operationResultGuid, OperationResult operationResult);
        Task RemoveAsync(Guid pluginId, Guid operationResultGuid);
        Task<Dictionary<string, List<OperationResult>>> GetAllAsync();
    }
}
