using Torritix.Client.Framework.Common;
using NGA.Manager.Interfaces;
using System;

namespace NGA.TelemetryConsentPlugin
{
    /// <summary>
    /// Telemetry Consent Plugin params that will be used for InitializationAsync as a means for us mock those values in a unit test
    /// </summary>
    internal interface ITelemetryConsentPluginParams
    {
        /// <summary>
        /// DCF log
        /// </summary>
        ILog Log { get; }

        /// <summary>
        /// Func getter for the Preference plugin
        /// </summary>
        Func<IPreference> GetPreferencePluginFunc { get; }

        /// <summary>
        /// Func to get the sid for a sessionId
        /// </summary>
        Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <summary>
        /// Registry helper containing functions that will help us read and write to the registry
        /// </summary>
        ITelemetryConsentPluginRegistryHelper RegistryHelper { get; }
    }
}
