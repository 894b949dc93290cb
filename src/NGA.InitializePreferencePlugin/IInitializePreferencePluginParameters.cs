using Torritix.Client.Framework.Common;
using NGA.Manager.Interfaces;
using System;

namespace NGA.InitializePreferencePlugin
{
    /// <summary>
    /// IInitializePreferencePluginParameters parameter class
    /// </summary>
    internal interface IInitializePreferencePluginParameters
    {
        /// <summary>
        /// Instance of the Logger class
        /// </summary>
        ILog Log { get; }

        /// <summary>
        /// Get sid for the session Id
        /// </summary>

        Func<uint, string> GetSidForSessionIdFunc { get; }

        /// <summary>
        /// Get the instance of the Preference plugin
        /// </summary>
        Func<IPreference> GetPreferencePluginFunc { get; }
    }
}
