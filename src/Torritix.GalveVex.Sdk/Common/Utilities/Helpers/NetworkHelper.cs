using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>Whether the machine is on a network, and the proxy to reach servers through.</summary>
    public interface INetworkHelper
    {
        /// <summary>How the network is checked.</summary>
        public enum AvailabilityCheckStrategy
        {
            /// <summary>Through the framework: some network interface other than loopback is up.</summary>
            DotnetApi
        }

        Task<bool> IsNetworkAvailableAsync(AvailabilityCheckStrategy strategy);

        IWebProxy GetWebProxy();
    }

    public sealed class NetworkHelper : INetworkHelper
    {
        public Task<bool> IsNetworkAvailableAsync(INetworkHelper.AvailabilityCheckStrategy strategy) =>
            Task.FromResult(NetworkInterface.GetIsNetworkAvailable());

        /// <summary>The system's proxy settings, read anew.</summary>
        public IWebProxy GetWebProxy() => WebRequest.GetSystemWebProxy();
    }
}
