using Torritix.Obviria.Configuration;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Onboarding information for a client device.
    /// </summary>
    internal class Onboarding
    {
        /// <summary>
        /// Filled from the install-time settings in Telemetry.OnStart. The event and log-file
        /// providers each get their own instance, so their keys and endpoints can differ.
        /// </summary>
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string EndpointUrl { get; set; }
    }
}
