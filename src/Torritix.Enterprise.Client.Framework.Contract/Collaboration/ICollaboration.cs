namespace Torritix.Enterprise.Client.Framework.Contract.Collaboration
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface ICollaboration : IContract
    {
    }
}
