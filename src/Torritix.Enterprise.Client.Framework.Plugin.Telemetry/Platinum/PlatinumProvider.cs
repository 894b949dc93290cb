using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    /// <summary>
    /// Base of the event and log file providers.
    /// </summary>
    internal abstract class PlatinumProvider
    {
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(PlatinumProvider));
    }
}
