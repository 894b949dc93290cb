namespace Torritix.Enterprise.Client.Framework.Contract.DynamicCharge
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IDynamicCharge : IContract
    {
    }
}
