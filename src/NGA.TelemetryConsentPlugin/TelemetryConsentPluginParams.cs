using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using NGA.Common;
using NGA.Common.Helpers;
using NGA.Manager.Interfaces;
using System;

namespace NGA.TelemetryConsentPlugin
{
    /// <summary>
    /// Telemetry Consent Plugin params built from the agent
    /// </summary>
    internal class TelemetryConsentPluginParams : ITelemetryConsentPluginParams
    {
        /// <summary>
        /// Builds the plugin's log, the look-ups of the started preference plugin and of a
        /// session's user, and the registry helper, which watches the consent override from now on.
        /// </summary>
        public TelemetryConsentPluginParams(IAgent agent, string logId)
        {
            Log = agent.CreateLogger(logId, typeof(TelemetryConsentPlugin));
            GetPreferencePluginFunc = () => agent.PluginManager.FindPluginByType(typeof(IPreference), PluginResolution.Started) as IPreference;
            GetSidForSessionIdFunc = SessionHelper.GetSidForSessionId;
            RegistryHelper = new TelemetryConsentPluginRegistryHelper();
            RegistryHelper.CreateRegistryWatcher(TelemetryConsentConstants.TelemetryConsentOverridePath);
        }

        /// <inheritdoc />
        public ILog Log { get; }

        /// <inheritdoc />
        public Func<IPreference> GetPreferencePluginFunc { get; }

        /// <inheritdoc />
        public Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <inheritdoc />
        public ITelemetryConsentPluginRegistryHelper RegistryHelper { get; }
    }
}
