using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;

namespace NGA.Manager.Interfaces
{
    /// <summary>
    /// What the systray of a user's session pulls and reports.
    /// </summary>
    public interface INotificationSystray
    {
        /// <summary>Raised when operations wait to be pulled.</summary>
        event EventHandler<NewNotificationOperationEventArgs> NewNotificationOperation;

        /// <summary>The user's next operation in the culture given, or null when there is none.</summary>
        Task<NotificationOperation> GetNextNotificationOperationAsync(string sid, CultureInfo locale, CancellationToken cancellationToken);

        Task NotificationActivatedAsync(UserAction userAction, CancellationToken cancellationToken);

        Task NotificationOperationAcknowledgedAsync(OperationResult operationResult, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Implemented by a plugin that sends notifications, to receive its users' answers.
    /// </summary>
    public interface INotificationResponse : IFrameworkPlugin
    {
        ValueTask NotificationActivated(UserAction userAction, CancellationToken cancellationToken);

        ValueTask NotificationOperationAcknowledged(OperationResult operationResult, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The products that registered a launch protocol, and the launch strings that open them.
    /// </summary>
    public interface INotificationProtocolURI
    {
        Task<List<ProtocolInformation>> GetInstalledProtocolURIs();

        Task<string> BuildProtocolURI(ProtocolParameters protocolParameters, ProtocolInformation protocolInformation);
    }

    /// <summary>A product's launch protocol and its names, by culture name.</summary>
    public class ProtocolInformation
    {
        public string DefaultApplicationName { get; set; }
        public Dictionary<string, string> LocalizedApplicationNames { get; } = new Dictionary<string, string>();
        public ProtocolVersion SupportedProtocolVersion { get; set; }
        public string ProtocolUri { get; set; }
    }

    /// <summary>The page plugin a launch opens, what it is handed and its priority.</summary>
    public class ProtocolParameters
    {
        public ProtocolParameters(Guid startingPlugin, string pluginParamter = null, int? pluginPriority = null)
        {
            StartingPlugin = startingPlugin;
            PluginParamter = pluginParamter;
            PluginPriority = pluginPriority;
        }

        public Guid StartingPlugin { get; }
        public string PluginParamter { get; }
        public int? PluginPriority { get; }
    }

    /// <summary>Told by the thick client (unelevated) when a user opened it.</summary>
    public interface IDiscoveryNotificationPlugin
    {
        ValueTask ThickClientOpened(string sid, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Preferences as JSON strings by GUID, per user (SID) and system-wide; what user sessions may
    /// call.
    /// </summary>
    public interface IPreferenceUnelevated
    {
        Task<bool> UserPreferenceExistAsync(string sid, Guid preferenceId);
        Task<string> GetUserPreferenceAsync(string sid, Guid preferenceId);
        Task SetUserPreferenceAsync(string sid, Guid preferenceId, string value);
        Task<bool> SystemPreferenceExistAsync(Guid preferenceId);
        Task<string> GetSystemPreferenceAsync(Guid preferenceId);
    }

    /// <summary>Preferences, with the system-wide writes only elevated callers may make.</summary>
    public interface IPreference : IPreferenceUnelevated
    {
        Task SetSystemPreferenceAsync(Guid preferenceId, string value);
    }

    public interface ITelemetryConsent
    {
        Task<bool> GetTelemetryConsentAsync();

        event EventHandler TelemetryConsentChanged;
    }

    public interface ITelemetryConsentUpdate : ITelemetryConsent
    {
        Task UpdateTelemetryConsentAsync(bool customerConsent, CancellationToken cancellationToken);
    }

    public interface ITelemetryConsentUpdateUnelevated : ITelemetryConsent
    {
        Task UpdateTelemetryConsentUnelevatedAsync(bool customerConsent, CancellationToken cancellationToken);
    }

    /// <summary>The quiet period after the first setup (OOBE), in which no promotion is shown.</summary>
    public interface IOobeDetection
    {
        bool IsQuietPeriodComplete();

        event EventHandler QuietPeriodCompleted;
    }

    public class NotificationPluginException : Exception
    {
        public NotificationPluginException(string message) : base(message)
        {
        }

        public NotificationPluginException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class GetTelemetryConsentException : Exception
    {
        public GetTelemetryConsentException(string message) : base(message)
        {
        }
    }

    public class SetTelemetryConsentException : Exception
    {
        public SetTelemetryConsentException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
