/*
 * Contract for a source of dynamic network data, returned as a list.
 */
using System.Collections.Generic;

namespace Torritix.GalveVex.Plugins
{
    public interface INetworkDynamicInfoRetriever
    {
        List<NetworkDynamicDataEx> GetNetworkDynamicInfo();
    }
}
