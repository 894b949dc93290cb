namespace Torritix.Enterprise.Client.Framework.Contract.BiosAttributes
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IBiosAttributes : IContract
    {
    }
}
