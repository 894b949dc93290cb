using System;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using NGA.Storage;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;

namespace NGA.PreferencePlugin
{
    /// <summary>
    /// User and system preferences (JSON strings by preference GUID), kept in two stores of the
    /// secure storage plugin.
    /// </summary>
    [Plugin(PluginId, PluginName, PluginOrderGroupType.Default, Version = PluginVersion)]
    [Descriptor(Description = "User and system preferences")]
    [PluginRequires(Id = "{3FE599CB-CD16-44B3-B690-181A50F4582E}", Version = "1.0.0")]
    [PublishedInterface(typeof(IPreference))]
    [PublishedUnelevatedInterface(typeof(IPreferenceUnelevated))]
    public sealed class PreferencePlugin : IAgentPlugin, IPreference
    {
        private const string PluginId = "{9DD6DE48-F652-4D1F-8B0D-964C5978B089}";
        private const string PluginName = "Preference Plugin";
        private const string PluginVersion = "1.0.0";

        private readonly ILog _log;
        private readonly StorageWrapper _userPreferences;
        private readonly StorageWrapper _systemPreferences;

        public PreferencePlugin(IAgent agent)
        {
            _log = agent.CreateLogger("PrefPgn", typeof(PreferencePlugin));
            Func<ISecureDataStorageAsync> getStorage = () => agent.PluginManager.FindPluginByType(typeof(ISecureDataStorageAsync), PluginResolution.Started) as ISecureDataStorageAsync;
            _userPreferences = new StorageWrapper(_log, getStorage, "UserPreferences", new Guid("{6C1E5B0A-3F2D-4E8B-9A71-0D5C2B7E4F13}"));
            _systemPreferences = new StorageWrapper(_log, getStorage, "SystemPreferences", new Guid("{B7A4D2E9-58C1-4F06-A3DE-91F0C6B2857A}"));
        }

        public AgentPluginInfo GetAgentPluginInfo() => new AgentPluginInfo
        {
            PluginName = PluginName,
            PluginGuid = new Guid(PluginId),
            PluginVersion = PluginVersion,
            PluginApiVersion = PluginVersion,
            PluginDescription = "User and system preferences"
        };

        public void OnStartPlugin()
        {
        }

        public void OnStopPlugin()
        {
        }

        public Task<bool> UserPreferenceExistAsync(string sid, Guid preferenceId) => _userPreferences.KeyExistsAsync(KeyHelper.GetKey(sid, preferenceId));

        public Task<string> GetUserPreferenceAsync(string sid, Guid preferenceId) => _userPreferences.GetAsync<string>(KeyHelper.GetKey(sid, preferenceId));

        public Task SetUserPreferenceAsync(string sid, Guid preferenceId, string value) => SetAsync(_userPreferences, KeyHelper.GetKey(sid, preferenceId), value);

        public Task<bool> SystemPreferenceExistAsync(Guid preferenceId) => _systemPreferences.KeyExistsAsync(StorageHelper.ToLower(preferenceId));

        public Task<string> GetSystemPreferenceAsync(Guid preferenceId) => _systemPreferences.GetAsync<string>(StorageHelper.ToLower(preferenceId));

        public Task SetSystemPreferenceAsync(Guid preferenceId, string value) => SetAsync(_systemPreferences, StorageHelper.ToLower(preferenceId), value);

        private async Task SetAsync(StorageWrapper store, string key, string value)
        {
            _log.Info($"Preference {key} set");
            if (await store.KeyExistsAsync(key))
            {
                await store.UpdateAsync(key, value);
            }
            else
            {
                await store.AddAsync(key, value);
            }
        }
    }
}
