namespace Torritix.Enterprise.Client.Framework.Contract.DynamicCharge
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IDynamicCharge : IContract
    {
    }
}
