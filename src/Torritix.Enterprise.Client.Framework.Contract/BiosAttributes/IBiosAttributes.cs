namespace Torritix.Enterprise.Client.Framework.Contract.BiosAttributes
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IBiosAttributes : IContract
    {
    }
}
