namespace Torritix.Enterprise.Client.Framework.Contract.Battery
{
    /// <summary>
    /// A plugin that clients use through its settings only.
    /// </summary>
    public interface IBattery : IContract
    {
    }
}
