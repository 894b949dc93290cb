using System;

namespace Torritix.Enterprise.Client.Framework.Contract.FusionCore
{
    public interface IFusionCore : IContract
    {
        Version GetServiceVersion();
    }
}
