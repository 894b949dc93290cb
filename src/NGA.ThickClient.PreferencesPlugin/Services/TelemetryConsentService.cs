using System;
using System.Threading;
using System.Threading.Tasks;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.PreferencesPlugin.Services
{
    /// <summary>
    /// The system-wide telemetry consent, in the notification manager's telemetry consent plugin.
    /// </summary>
    public class TelemetryConsentService : PluginServiceBase<ITelemetryConsentUpdateUnelevated>, ITelemetryConsentService
    {
        private ITelemetryConsentUpdateUnelevated _hooked;

        public TelemetryConsentService(IConsole console, ILog log) : base(console, log)
        {
        }

        public event EventHandler<PluginCondition> TelemetryConsentPluginConditionEvent;

        public event EventHandler TelemetryConsentValueChanged;

        public Task<PluginCondition> GetTelemetryConsentPluginConditionAsync() => GetConditionAsync();

        public Task<bool> GetTelemetryConsentValueAsync() => Plugin.GetTelemetryConsentAsync();

        public Task UpdateTelemetryConsentValueUnelevatedAsync(bool consent, CancellationToken cancellationToken)
        {
            Log.Info($"Updating the telemetry consent to {consent}");
            return Plugin.UpdateTelemetryConsentUnelevatedAsync(consent, cancellationToken);
        }

        public override void Dispose()
        {
            if (_hooked != null)
            {
                _hooked.TelemetryConsentChanged -= OnTelemetryConsentChanged;
            }

            base.Dispose();
        }

        protected override void OnConditionChanged(PluginCondition condition) => TelemetryConsentPluginConditionEvent?.Invoke(this, condition);

        protected override void OnPluginFound(ITelemetryConsentUpdateUnelevated plugin)
        {
            _hooked = plugin;
            plugin.TelemetryConsentChanged += OnTelemetryConsentChanged;
        }

        private void OnTelemetryConsentChanged(object sender, EventArgs e) => TelemetryConsentValueChanged?.Invoke(this, e);
    }
}
