/*
 * Persists UserAction values through a StorageWrapper under keys that KeyHelper.GetKey builds from
 * a plugin id and an action Guid. Add and remove each log both ids and await one wrapper call, so
 * storage failures reach the caller. GetAllAsync rebuilds per-plugin lists using
 * KeyHelper.GetPluginId and drops the action Guid from the result.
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
    internal class UserActionStorage : IUserActionStorage
    {
        private const StoreType SType = StoreType.UserAction;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }

        public UserActionStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            // Its fixed Guid and its enum-derived store name both differ from those of the other
            // storage classes.
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.UserAction.ToString(),
                new Guid("{E31CFC3F-715A-44F3-AEC0-4704A2C5DE08}"));
        }

        public async Task AddAsync(Guid pluginId, Guid userActionGuid, UserAction userAction)
        {
            Log.Info($"{nameof(UserActionStorage)}.{nameof(AddAsync)} {pluginId} {userActionGuid}");

            await StorageWrapper.AddAsync(KeyHelper.GetKey(pluginId, userActionGuid), userAction);
        }

        public async Task RemoveAsync(Guid pluginId, Guid userActionGuid)
        {
            Log.Info($"{nameof(UserActionStorage)}.{nameof(RemoveAsync)} {pluginId} {userActionGuid}");

            await StorageWrapper.RemoveAsync(KeyHelper.GetKey(pluginId, userActionGuid), true);
        }

        public async Task<Dictionary<string, List<UserAction>>> GetAllAsync()
        {
            Log.Info($"{nameof(UserActionStorage)}.{nameof(GetAllAsync)}");

            var result = new Dictionary<string, List<UserAction>>();

            foreach (var (key, userAction) in await StorageWrapper.GetDictionaryAsync<UserAction>())
            {
                var pluginId = KeyHelper.GetPluginId(key);
                // Example: keys for plugins A, A and B give two entries, A with two actions and B
                // with one.
                if (result.TryGetValue(pluginId, out var userActions))
                {
                    userActions.Add(userAction);
                }
                else
                {
                    result.Add(pluginId, new List<UserAction> { userAction });
                }
            }

            return result;
        }
    }
}
