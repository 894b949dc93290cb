using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using NGA.Common;
using NGA.Manager.Interfaces;

namespace NGA.InitializePreferencePlugin
{
    /// <summary>
    /// Initialize Preference Plugin Parameters built from the agent
    /// </summary>
    internal partial class InitializePreferencePluginParameters
    {
        /// <summary>
        /// Builds the plugin's log, the session user look-up and the look-up of the started
        /// preference plugin.
        /// </summary>
        public InitializePreferencePluginParameters(IAgent agent, string logId)
        {
            Log = agent.CreateLogger(logId, typeof(InitializePreferencePlugin));
            GetSidForSessionIdFunc = SessionHelper.GetSidForSessionId;
            GetPreferencePluginFunc = () => agent.PluginManager.FindPluginByType(typeof(IPreference), PluginResolution.Started) as IPreference;
        }
    }
}
