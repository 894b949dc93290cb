namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
    /// <summary>
    /// A proxy ContractProxyManager made; CalleeExists is false when it was made for no callee.
    /// </summary>
    public interface IContractProxy
    {
        bool CalleeExists { get; }
    }
}
