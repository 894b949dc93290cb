using System.IO;
using CFG = Torritix.Enterprise.Client.Framework.Configuration;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// Class to retrieve location for Application Data
    /// </summary>
    internal sealed class ApplicationData
    {
        /// <summary>
        /// Read once when the type initializes. The data, temp, exported and telemetry folders all
        /// derive from this cached value, so they never see a later change to the configured
        /// folder. PluginDependencyFolder instead reads InstallFolder on every access.
        /// </summary>
        private static readonly string _LocalFolder = CFG.ApplicationData.LocalFolder;

        /// <summary>
        /// PluginDataFolder for profile files
        /// </summary>
        public static string PluginDataFolder
        { get { return Path.Combine(_LocalFolder, ConstVariables.PLUGIN_NAME); } }

        /// <summary>
        /// PluginTempDataFolder for profile files created in temporary
        /// </summary>
        public static string PluginTempDataFolder
        { get { return Path.Combine(PluginDataFolder, ConstVariables.TEMP_FOLDER); } }

        /// <summary>
        /// PluginExportedFolder for exported profile files
        /// </summary>
        public static string PluginExportedFolder
        { get { return Path.Combine(PluginDataFolder, ConstVariables.EXPORTED_FOLDER); } }

        /// <summary>
        /// For dependency plugin
        /// </summary>
        public static string PluginDependencyFolder { get { return Path.Combine(CFG.ApplicationData.InstallFolder, ConstVariables.PLUGINS_DIR, ConstVariables.PLUGIN_NAME); } }

        /// <summary>
        /// PluginTelemetryFolder stores all encrypted telemetry files
        /// </summary>
        public static string PluginTelemetryFolder => Path.Combine(PluginDataFolder, ConstVariables.TELEMETRY_FOLDER);
    }
}
