using System;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Enterprise.Client.Framework.Contract.TorritixGalveVex.ProxyCommodityClientSdk
{
    /// <summary>
    /// Reads and writes properties of the GalveVex commodities (devices the GalveVex agent
    /// manages): item is the commodity instance, property its property name.
    /// </summary>
    public interface IProxyCommodityClientSdk
    {
        Task SetPropertyAsync(Type commodityType, string item, string property, object value, CancellationToken cancellationToken);

        Task<object> GetPropertyAsync(Type commodityType, string item, string property, CancellationToken cancellationToken);
    }
}
