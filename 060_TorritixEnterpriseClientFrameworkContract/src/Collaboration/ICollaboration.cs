namespace Torritix.Enterprise.Client.Framework.Contract.Collaboration
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface ICollaboration : IContract
    {
    }
}
