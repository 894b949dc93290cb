namespace Torritix.Enterprise.Client.Framework.Contract.Battery
{
    /// <summary>
    /// A plug-in that clients use through its settings only.
    /// </summary>
    public interface IBattery : IContract
    {
    }
}
