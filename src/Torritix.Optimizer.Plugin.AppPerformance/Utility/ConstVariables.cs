using System;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Const variables
    /// </summary>
    public class ConstVariables
    {
        /// <summary>
        /// Plugin name
        /// </summary>
        public const string PLUGIN_NAME = "AppPerformance";

        /// <summary>
        /// Plugins folder
        /// </summary>
        public const string PLUGINS_DIR = "Plugins";

        /// <summary>
        /// Temp folder name
        /// </summary>
        public const string TEMP_FOLDER = "Temp";

        /// <summary>
        /// Exported folder name
        /// </summary>
        public const string EXPORTED_FOLDER = "Exported";

        /// <summary>
        /// Telemetry folder name
        /// </summary>
        public const string TELEMETRY_FOLDER = "Telemetry";

        /// <summary>
        /// Current Profile schema version -> Declare here for appInstall use
        /// </summary>
        public static readonly Version PROFILE_SCHEMA_VERSION = new Version(1, 0, 0, 0);
    }
}
