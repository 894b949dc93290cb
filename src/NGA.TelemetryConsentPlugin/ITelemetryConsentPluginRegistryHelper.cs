using System;

namespace NGA.TelemetryConsentPlugin
{
    /// <summary>
    /// TelemetryConsentPlugin Registry helper contains all the functions regarding the registry
    /// </summary>
    internal interface ITelemetryConsentPluginRegistryHelper : IDisposable
    {
        /// <summary>
        /// This event will be thrown whenever a registry key change has been detected
        /// </summary>
        event EventHandler RegistryChangeDetected;

        /// <summary>
        /// This function checks for the dword _TELEMETRY_CONSENT_CONFIRMED in the registry
        /// This dword will be used to determine if the telemetry consent availability had been triggered by the repairCLI.
        /// If true, then go to "ParseOOBEFileForTelemetryConsentConfirmation"
        /// If false then go to "EvaluateTelemetryConsentOverride"
        /// </summary>
        /// <returns>true or false</returns>
        bool GetConsentConfirmedRegistry();

        /// <summary>
        /// This function will remove a specific registry key. This function is mainly used to remove the _TELEMETRY_CONSENT_CONFIRMED and _TELEMETRY_CONSENT_OVERRIDE
        /// registry keys within the EMI folder
        /// </summary>
        /// <param name="subKeyPath">Location of where the dword element can be found</param>
        /// <param name="element">Dword name that will be removed from the registry</param>
        void RemoveRegistryKey(string subKeyPath, string element);

        /// <summary>
        /// This function checks for the dword _TELEMETRY_CONSENT_OVERRIDE in the registry
        /// This dword determines if we are able to skip the parsing of the OOBE Consent files and configure the TelemetryConsent preference dword
        /// If exists, then go to "UpdateTelemetryConsent". "UpdateTelemetryConsent" state will set the TelemetryConsent preference dword to ON/OFF depending on the
        /// dword's value
        /// If not exists then Go to "ParseOOBEFileForTelemetryConsent" state
        /// </summary>
        /// <returns>0, 1, or null</returns>
        int? GetConsentOverrideRegistry();

        /// <summary>
        /// Values are true or false. This function will update the preference dword TelemetryConsent. If true, then set preference dword as 1 else
        /// set it to 0
        /// </summary>
        /// <param name="value">true or false</param>
        void UpdateTelemetryConsentRegistry(bool value);

        /// <summary>
        /// Create a registry watcher for listening for registry changes
        /// </summary>
        /// <param name="subKeyPath">The registry key path the registry watcher will be listening too</param>
        void CreateRegistryWatcher(string subKeyPath);
    }
}
