namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// Whether the service activates the called plugin before each call, as its own contract
    /// proxies do.
    /// </summary>
    public enum AutoActivate
    {
        No,
        Yes,
    }
}
