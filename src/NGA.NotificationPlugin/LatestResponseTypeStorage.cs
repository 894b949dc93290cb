/*
 * Persists LatestResponseType values through a StorageWrapper, keying each by a string that
 * KeyHelper.GetKey builds from the sid and the notification id. Add, update and remove log the
 * notification id and then await one wrapper call, so storage exceptions reach the caller.
 * GetAllAsync reads every stored entry and splits each key back into a sid and a Guid to rebuild
 * the sid-to-notification map.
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
    internal class LatestResponseTypeStorage : ILastestResponseTypeStorage
    {
        private const StoreType SType = StoreType.LatestResponseType;

        private ILog Log { get; }
        private StorageWrapper StorageWrapper { get; }

        public LatestResponseTypeStorage(Func<ISecureDataStorageAsync> getStoragePluginFunc, ILog log)
        {
            Log = log;
            // The store name is the enum member's name, so renaming LatestResponseType changes
            // what StorageWrapper receives; the delegate is passed on unchanged, not called here.
            StorageWrapper = new StorageWrapper(Log, getStoragePluginFunc, StoreType.LatestResponseType.ToString(),
                new Guid("{252A3D9D-69D7-4388-9061-C2BC95370C91}"));
        }

        public async Task AddAsync(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(AddAsync)} {notificationId} {latestResponseType}");

            await StorageWrapper.AddAsync(KeyHelper.GetKey(sid, notificationId), latestResponseType);
        }

        public async Task UpdateAsync(string sid, Guid notificationId, LatestResponseType latestResponseType)
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(UpdateAsync)} {notificationId} {latestResponseType}");

            await StorageWrapper.UpdateAsync(KeyHelper.GetKey(sid, notificationId), latestResponseType);
        }

        public async Task RemoveAsync(string sid, Guid notificationId)
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(RemoveAsync)} {notificationId}");

            // Passes false as the second argument, whereas the other storage classes pass true.
            await StorageWrapper.RemoveAsync(KeyHelper.GetKey(sid, notificationId), false);
        }

        public async Task<Dictionary<string, Dictionary<Guid, LatestResponseType>>> GetAllAsync()
        {
            Log.Info($"{nameof(LatestResponseTypeStorage)}.{nameof(GetAllAsync)}");

            var result = new Dictionary<string, Dictionary<Guid, LatestResponseType>>();

            foreach (var (key, latestResponseType) in await StorageWrapper.GetDictionaryAsync<LatestResponseType>())
            {
                // Example: the key "abc_" followed by Guid text yields sid "abc" and that Guid; a
                // second part that is not Guid text throws FormatException and aborts the whole
                // read.
                var (sid, notificationId) = SplitKey(key);
                if (result.TryGetValue(sid, out var idLatestResponseTypes))
                {
                    // Add throws if two keys parse to the same sid and Guid, such as Guid text
                    // that differs only in letter case.
                    idLatestResponseTypes.Add(notificationId, latestResponseType);
                }
                else
                {
                    result.Add(sid, new Dictionary<Guid, LatestResponseType> { { notificationId, latestResponseType } });
                }
            }

            return result;
        }

        /// <summary>
        /// Requires exactly one '_' in the key; a sid that contains '_' gives more than two parts
        /// and throws InvalidOperationException.
        /// </summary>
        private static (string, Guid) SplitKey(string key)
        {
            var items = key.Split('_');

            if (items.Length != 2)
            {
                throw new InvalidOperationException("SplitKey size is not correct");
            }

            return (items[0], new Guid(items[1]));
        }
    }
}
