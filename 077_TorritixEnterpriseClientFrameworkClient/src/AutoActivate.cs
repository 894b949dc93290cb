namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// Whether the service activates the called plug-in before each call, as its own contract
    /// proxies do.
    /// </summary>
    public enum AutoActivate
    {
        No,
        Yes,
    }
}
