namespace Torritix.Enterprise.Client.Framework.Contract.MemoryPerformance
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IMemoryPerformance : IContract
    {
    }
}
