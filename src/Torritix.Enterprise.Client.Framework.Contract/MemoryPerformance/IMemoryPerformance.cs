namespace Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IMemoryPerformance : IContract
    {
    }
}
