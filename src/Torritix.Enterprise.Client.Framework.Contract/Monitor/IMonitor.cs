namespace Torritix.Enterprise.Client.Framework.Contract.Monitor
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IMonitor : IContract
    {
    }
}
