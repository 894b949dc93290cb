using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;

namespace Torritix.Client.Framework.Plugin.SecureStorage
{
    /// <summary>
    /// Secure storage of the agent: each store is one file, &lt;name&gt;.&lt;id&gt;.dat in the
    /// SecureStorage folder of the agent's data folder, holding the store's keys and values as
    /// JSON protected with the machine's data protection key (the store id is the entropy).
    /// Stores are read once and written through on each change.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.Default, Version = PluginVersion)]
    [Descriptor(Description = "Protected key-value stores")]
    [PublishedInterface(typeof(ISecureDataStorageAsync))]
    public sealed class SecureStoragePlugin : IAgentPlugin, ISecureDataStorageAsync
    {
        private const string PluginId = "{3FE599CB-CD16-44B3-B690-181A50F4582E}";
        private const string PluginName = "Secure Storage Plugin";
        private const string PluginVersion = "1.0.0";

        private readonly ILog _log;
        private readonly string _folder;
        private readonly object _sync = new object();
        private readonly Dictionary<Guid, Dictionary<string, string>> _stores = new Dictionary<Guid, Dictionary<string, string>>();

        public SecureStoragePlugin(IAgent agent)
        {
            _log = agent.CreateLogger("SecStor", typeof(SecureStoragePlugin));
            _folder = Path.Combine(agent.AgentDataDirectory, "SecureStorage");
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = "Protected key-value stores"
        };

        public void OnStartPlugin() => _log.Info($"Stores in {_folder}");

        public void OnStopPlugin()
        {
        }

        public Task AddAsync(Guid storeId, string storeName, string key, string value) => Change(storeId, storeName, store =>
        {
            if (store.ContainsKey(key))
            {
                throw new InvalidOperationException($"{key} is already in store {storeName}");
            }

            store.Add(key, value);
            return true;
        });

        public Task UpdateAsync(Guid storeId, string storeName, string key, string value) => Change(storeId, storeName, store =>
        {
            if (!store.ContainsKey(key))
            {
                throw new KeyNotFoundException($"{key} is not in store {storeName}");
            }

            store[key] = value;
            return true;
        });

        public Task<bool> RemoveAsync(Guid storeId, string storeName, string key) => Change(storeId, storeName, store => store.Remove(key));

        public Task<string> GetAsync(Guid storeId, string storeName, string key) => Read(storeId, storeName, store =>
            store.TryGetValue(key, out string value) ? value : throw new KeyNotFoundException($"{key} is not in store {storeName}"));

        public Task<bool> KeyExistsAsync(Guid storeId, string storeName, string key) => Read(storeId, storeName, store => store.ContainsKey(key));

        public Task<Dictionary<string, string>> GetAllAsync(Guid storeId, string storeName) => Read(storeId, storeName, store => new Dictionary<string, string>(store));

        private Task<T> Read<T>(Guid storeId, string storeName, Func<Dictionary<string, string>, T> read)
        {
            lock (_sync)
            {
                return Task.FromResult(read(Load(storeId, storeName)));
            }
        }

        /// <summary>Applies a change and writes the store when the change reports one.</summary>
        private Task<bool> Change(Guid storeId, string storeName, Func<Dictionary<string, string>, bool> change)
        {
            lock (_sync)
            {
                Dictionary<string, string> store = Load(storeId, storeName);
                bool changed = change(store);
                if (changed)
                {
                    Directory.CreateDirectory(_folder);
                    byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(store));
                    File.WriteAllBytes(FileOf(storeId, storeName), ProtectedData.Protect(json, storeId.ToByteArray(), DataProtectionScope.LocalMachine));
                }

                return Task.FromResult(changed);
            }
        }

        private Dictionary<string, string> Load(Guid storeId, string storeName)
        {
            if (!_stores.TryGetValue(storeId, out Dictionary<string, string> store))
            {
                string file = FileOf(storeId, storeName);
                store = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(file), storeId.ToByteArray(), DataProtectionScope.LocalMachine)))
                    : new Dictionary<string, string>();
                _stores.Add(storeId, store);
                _log.Trace($"Store {storeName} loaded with {store.Count} keys");
            }

            return store;
        }

        private string FileOf(Guid storeId, string storeName) => Path.Combine(_folder, $"{storeName}.{storeId:N}.dat");
    }
}
