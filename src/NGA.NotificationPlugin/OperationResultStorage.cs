/*
 * Persists OperationResult values through a StorageWrapper under keys that KeyHelper.GetKey builds
 * from a plugin id and a per-result Guid. Add and remove take both ids and await one wrapper call
 * each. GetAllAsync regroups every stored result by the plugin id string that
 * KeyHelper.GetPluginId extracts, and drops the per-result Guid part of the key.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using NGA.Manager.Common;
using NGA.Manager.Interfaces;
using NGA.Storage;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace NGA.NotificationPlugin
{
    [SupportedOSPlatform("windows")]
    internal class OperationResultStorage : IOperationResultStorage
    {
        private const StoreType SType = StoreType.OperationResult;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }

        public OperationResultStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            // The store name comes from the enum member name, so renaming it changes what
            // StorageWrapper receives.
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.OperationResult.ToString(),
                new Guid("{035EAA96-C886-4C8D-8781-FF55C64AFB58}"));
        }

        public async Task AddAsync(Guid pluginId, Guid operationResultGuid, OperationResult operationResult)
        {
            Log.Info($"{nameof(OperationResultStorage)}.{nameof(AddAsync)} {pluginId} {operationResultGuid}");

            await StorageWrapper.AddAsync(KeyHelper.GetKey(pluginId, operationResultGuid), operationResult);
        }
        
        public async Task RemoveAsync(Guid pluginId, Guid operationResultGuid)
        {
            Log.Info($"{nameof(OperationResultStorage)}.{nameof(RemoveAsync)} {pluginId} {operationResultGuid}");

            // Must be given the same two Guids as AddAsync so that GetKey yields the same key.
            await StorageWrapper.RemoveAsync(KeyHelper.GetKey(pluginId, operationResultGuid), true);
        }
        
        public async Task<Dictionary<string, List<OperationResult>>> GetAllAsync()
        {
            Log.Info($"{nameof(OperationResultStorage)}.{nameof(GetAllAsync)}");

            var result = new Dictionary<string, List<OperationResult>>();

            foreach (var (key, operationResult) in await StorageWrapper.GetDictionaryAsync<OperationResult>())
            {
                var pluginId = KeyHelper.GetPluginId(key);
                // Results that share a plugin id are appended to one list in the order
                // GetDictionaryAsync yields them; for example, three stored results for one plugin
                // give one entry with a list of three.
                if (result.TryGetValue(pluginId, out var operationResults))
                {
                    operationResults.Add(operationResult);
                }
                else
                {
                    result.Add(pluginId, new List<OperationResult> { operationResult });
                }
            }

            return result;
        }
    }
}
