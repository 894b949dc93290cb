using System;
using System.Reflection;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Configuration;
using System.IO;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Event System configuration.
    /// </summary>
    internal sealed class LogFileEventSettings : Config<LogFileEventSettings>
    {
        /// <summary>
        /// The default value for privileged event tags.
        /// </summary>
        public static ConfigValue<string[]> PrivilegedEventTags { get; set; } = Of<string[]>();

        /// <summary>
        /// The default value for the output path.
        /// </summary>
        public static ConfigValue<string> OutputPath { get; set; } = Of<string>(Path.Combine(ApplicationData.EnvironmentFolder, "Telemetry"));

        /// <summary>
        /// The default value for the backup folder.
        /// </summary>
        public static ConfigValue<string> BackupPath { get; set; } = Of<string>(Path.Combine(ApplicationData.EnvironmentFolder, BackupFolder));

        /// <summary>
        /// The default value for the events folder.
        /// </summary>
        public static ConfigValue<string> EventsPath { get; set; } = Of<string>(Path.Combine(ApplicationData.EnvironmentFolder, EventsFolder));

        /// <summary>
        /// The default value for client version.
        /// </summary>
        public static ConfigValue<string> ClientVersion { get; set; } = Of<string>((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString());

        /// <summary>
        /// The API Key for the end point.
        /// </summary>
        public static ConfigValue<string> ApiKey { get; private set; } = Of<string>();

        /// <summary>
        /// The API Secret for the end point.
        /// </summary>
        public static ConfigValue<string> ApiSecret { get; private set; } = Of<string>();

        /// <summary>
        /// The end point URL
        /// </summary>
        public static ConfigValue<string> EndpointUrl { get; private set; } = Of<string>();

        /// <summary>
        /// True if event provider is configured (at install time).
        /// </summary>
        public static ConfigValue<bool> IsInstalled { get; private set; } = Of(false);

        /// <summary>
        /// These are constants, so the static path initializers above can use them even though they
        /// are declared later in the class.
        /// </summary>
        private const string BackupFolder = "Backup";
        private const string EventsFolder = "Events";
    }
}
