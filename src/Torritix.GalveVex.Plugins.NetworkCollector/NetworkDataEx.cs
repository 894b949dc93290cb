using System;
using Torritix.GalveVex.Datatypes;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Plugins
{
    /// <summary>
    /// A network adapter's fixed details, with the item id and the time they were collected.
    /// </summary>
    public class NetworkStaticDataEx
    {
        public ItemId ItemId { get; set; }

        public DateTimeOffset CollectionTime { get; set; }

        public NetworkStaticInfo Data { get; set; }
    }

    /// <summary>
    /// A record of <see cref="INetworkDynamicInfoRetriever"/>; no retriever of this tree fills one.
    /// </summary>
    public class NetworkDynamicDataEx
    {
    }
}
