using System;
using System.Threading;
using System.Threading.Tasks;
using NGA.ThickClient.Interfaces;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// The preferences plugin: its page, and the services it shares with the telemetry consent
    /// page plugin.
    /// </summary>
    public interface INgaPreferencesPlugin : IThickClientPlugin, IConsolePagePlugin, IDisposable
    {
        IPrivacyHtmlStorage PrivacyHtmlStorage { get; }

        ITelemetryService TelemetryService { get; }

        ITelemetryConsentService TelemetryConsentService { get; }

        IDispatcherWrapper DispatcherWrapper { get; }

        /// <summary>Called by the console once its plugins are loaded.</summary>
        void OnStartPlugin();

        /// <summary>Called by the console when it closes.</summary>
        void OnStopPlugin();
    }

    /// <summary>The privacy notice, written as Privacy.html and held locked.</summary>
    public interface IPrivacyHtmlStorage : IDisposable
    {
        string FilePath { get; }

        bool Locked { get; }

        /// <summary>Writes the file into the folder given and locks it; returns its path.</summary>
        string Write(string desiredPath);

        /// <summary>Unlocks and deletes the file.</summary>
        void Cleanup();
    }

    public interface IPreferencesViewModel : IDisposable
    {
        bool IsRestoreEnabled { get; set; }

        /// <summary>Reads the user's choices from the notification manager into the page.</summary>
        Task RetrieveUserSelection();
    }

    public interface ITelemetryConsentViewModel
    {
        /// <summary>Reads the telemetry consent into the page.</summary>
        void GetTelemetryPreferences();

        /// <summary>Saves the consent the page shows.</summary>
        void SaveTelemetryPreferences();
    }

    /// <summary>
    /// The user's preferences, kept by the notification manager's preference plugin.
    /// </summary>
    public interface ITelemetryService : IDisposable
    {
        /// <summary>Raised with the preference plugin's new condition.</summary>
        event EventHandler<PluginCondition> PreferencePluginConditionEvent;

        Task<PluginCondition> GetPreferencePluginConditionAsync();

        Task<bool> UserPreferenceExistAsync(Guid preferenceId);

        Task<T> GetUserPreferenceAsync<T>(Guid preferenceId);

        Task SetUserPreferenceAsync<T>(Guid preferenceId, T preference);
    }

    /// <summary>
    /// The system-wide telemetry consent, kept by the notification manager's telemetry consent
    /// plugin.
    /// </summary>
    public interface ITelemetryConsentService : IDisposable
    {
        /// <summary>Raised with the consent plugin's new condition.</summary>
        event EventHandler<PluginCondition> TelemetryConsentPluginConditionEvent;

        /// <summary>Raised when the consent has changed, by anyone.</summary>
        event EventHandler TelemetryConsentValueChanged;

        Task<PluginCondition> GetTelemetryConsentPluginConditionAsync();

        Task<bool> GetTelemetryConsentValueAsync();

        Task UpdateTelemetryConsentValueUnelevatedAsync(bool consent, CancellationToken cancellationToken);
    }
}
