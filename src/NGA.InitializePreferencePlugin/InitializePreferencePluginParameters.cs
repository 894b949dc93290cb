using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using NGA.Manager.Interfaces;
using System;

namespace NGA.InitializePreferencePlugin
{
    /// <summary>
    /// Initialize Preference Plugin Parametersclass
    /// </summary>
    internal partial class InitializePreferencePluginParameters : IInitializePreferencePluginParameters
    {
        /// <summary>
        /// Instance of the Logger class
        /// </summary>
        public ILog Log { get; }

        /// <summary>
        /// Get sid for the session Id
        /// </summary>
        public Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <summary>
        /// Get the instance of the Preference plugin
        /// </summary>
        public Func<IPreference> GetPreferencePluginFunc { get; }
    }
}
