/*
 * Contract for a source of static network adapter data, returned as a list.
 */
using System.Collections.Generic;

namespace Torritix.GalveVex.Plugins
{
    public interface INetworkStaticInfoRetriever
    {
        List<NetworkStaticDataEx> GetAllNetworkStaticInfo();
    }
}
