using System;
using System.Management;
using System.Reflection;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Configuration;
using System.IO;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Event System configuration.
    /// </summary>
    internal sealed class EventSettings : Config<EventSettings>
    {
        /// <summary>
        /// Static, because it is used by GetClientVersion while the class is being initialized.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(EventSettings));
        /// <summary>
        /// Compared by exact string equality against the WMI Win32_ComputerSystem.SystemType value.
        /// Any other wording counts as not ARM64.
        /// </summary>
        private static readonly string SystemTypeARM64 = "ARM64-based PC";

        /// <summary>
        /// The default value for privileged event tags.
        /// </summary>
        public static ConfigValue<string[]> PrivilegedEventTags { get; set; } = Of<string[]>();

        /// <summary>
        /// The default value for the output path.
        /// </summary>
        public static ConfigValue<string> OutputPath { get; set; } = Of<string>(Path.Combine(ApplicationData.EnvironmentFolder, "Telemetry"));

        /// <summary>
        /// The default value for client version.
        /// </summary>
        public static ConfigValue<string> ClientVersion { get; set; } = Of<string>(GetClientVersion());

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
        /// Runs once, during static initialization of EventSettings. This is the default client
        /// version unless the .cfg file sets one.
        /// </summary>
        private static string GetClientVersion()
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version.ToString();
            return IsARM64() ? version.Remove(version.Length - 1, 1) + "1" : version;
        }

        /// <summary>
        /// Any WMI failure, including a missing or null SystemType that makes ToString throw, is
        /// logged and treated as not ARM64.
        /// </summary>
        private static bool IsARM64()
        {
            bool isARM64 = false;
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT SystemType FROM Win32_ComputerSystem");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Any matching row sets the flag. Later rows never clear it.
                    if (queryObj["SystemType"].ToString() == SystemTypeARM64)
                    { isARM64 = true; }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("WMI ManagementObjectSearcher threw exception :", ex);
            }
            return isARM64;
        }
    }
}
