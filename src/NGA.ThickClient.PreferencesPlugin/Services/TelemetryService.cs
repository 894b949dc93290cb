using System;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Newtonsoft.Json;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.PreferencesPlugin.Services
{
    /// <summary>
    /// The console user's preferences, as JSON in the notification manager's preference plugin.
    /// </summary>
    public class TelemetryService : PluginServiceBase<IPreferenceUnelevated>, ITelemetryService
    {
        public TelemetryService(IConsole console, ILog log) : base(console, log)
        {
        }

        public event EventHandler<PluginCondition> PreferencePluginConditionEvent;

        public Task<PluginCondition> GetPreferencePluginConditionAsync() => GetConditionAsync();

        public Task<bool> UserPreferenceExistAsync(Guid preferenceId) => Plugin.UserPreferenceExistAsync(Sid, preferenceId);

        public async Task<T> GetUserPreferenceAsync<T>(Guid preferenceId) => JsonConvert.DeserializeObject<T>(await Plugin.GetUserPreferenceAsync(Sid, preferenceId));

        public Task SetUserPreferenceAsync<T>(Guid preferenceId, T preference)
        {
            Log.Info($"Setting user preference {preferenceId:B}");
            return Plugin.SetUserPreferenceAsync(Sid, preferenceId, JsonConvert.SerializeObject(preference));
        }

        protected override void OnConditionChanged(PluginCondition condition) => PreferencePluginConditionEvent?.Invoke(this, condition);
    }
}
