namespace Torritix.Enterprise.Client.Framework.Contract.UwpClientAnnunciator
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IUwpClientAnnunciator : IContract
    {
    }
}
