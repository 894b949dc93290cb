using Torritix.GalveVex.Datatypes;

namespace Torritix.GalveVex.Common.PluginInterfaces.Transmission
{
    /// <summary>What a transmitter needs to know of the system it sends from.</summary>
    public sealed class SystemEnvelope
    {
        public SystemEnvelope(SystemInformation systemInfo, OperatingSystemInfo osInfo)
        {
            SystemInfo = systemInfo;
            OsInfo = osInfo;
        }

        public SystemInformation SystemInfo { get; }

        public OperatingSystemInfo OsInfo { get; }
    }
}
