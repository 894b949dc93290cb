using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;

namespace NGA.Storage
{
    /// <summary>
    /// One store of the secure storage plugin, holding values as JSON. Values typed by an
    /// interface keep their concrete type in the JSON. The plugin is looked up on each call, so
    /// a call fails with <see cref="SecureStorageNotInitializedException"/> while it is missing.
    /// </summary>
    public class StorageWrapper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private readonly ILog _log;
        private readonly Func<ISecureDataStorageAsync> _getStorage;
        private readonly string _storeName;
        private readonly Guid _storeId;

        public StorageWrapper(ILog log, Func<ISecureDataStorageAsync> getStorage, string storeName, Guid storeId)
        {
            _log = log;
            _getStorage = getStorage;
            _storeName = storeName;
            _storeId = storeId;
        }

        public async Task<T> GetAsync<T>(string key) => Deserialize<T>(await Storage.GetAsync(_storeId, _storeName, key));

        /// <summary>Throws when the key exists.</summary>
        public Task AddAsync<T>(string key, T value) => Storage.AddAsync(_storeId, _storeName, key, Serialize(value));

        /// <summary>Throws when the key does not exist.</summary>
        public Task UpdateAsync<T>(string key, T value) => Storage.UpdateAsync(_storeId, _storeName, key, Serialize(value));

        public Task<bool> KeyExistsAsync(string key) => Storage.KeyExistsAsync(_storeId, _storeName, key);

        /// <summary>Removes a key; a missing key throws KeyNotFoundException when mustExist is set.</summary>
        public async Task RemoveAsync(string key, bool mustExist)
        {
            if (!await Storage.RemoveAsync(_storeId, _storeName, key) && mustExist)
            {
                throw new KeyNotFoundException($"{key} is not in store {_storeName}");
            }
        }

        public async Task<Dictionary<string, T>> GetDictionaryAsync<T>()
        {
            Dictionary<string, string> all = await Storage.GetAllAsync(_storeId, _storeName);
            _log.Trace($"{nameof(StorageWrapper)}: {all.Count} entries in store {_storeName}");
            return all.ToDictionary(entry => entry.Key, entry => Deserialize<T>(entry.Value));
        }

        public async Task<List<T>> GetListAsync<T>() => (await GetDictionaryAsync<T>()).Values.ToList();

        private ISecureDataStorageAsync Storage => _getStorage() ?? throw new SecureStorageNotInitializedException();

        private static string Serialize<T>(T value) => JsonConvert.SerializeObject(value, typeof(T), Settings);

        private static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    /// <summary>
    /// Storage keys made of two parts joined by '_' (a SID or plugin id, then an id).
    /// </summary>
    public static class KeyHelper
    {
        public static string GetKey(string sid, Guid id) => sid + "_" + StorageHelper.ToLower(id);

        public static string GetKey(Guid pluginId, Guid id) => GetKey(StorageHelper.ToLower(pluginId), id);

        /// <summary>The first part of a key.</summary>
        public static string GetPluginId(string key) => key.Split('_')[0];
    }

    public static class StorageHelper
    {
        public static string ToLower(Guid id) => id.ToString("D").ToLowerInvariant();
    }
}
