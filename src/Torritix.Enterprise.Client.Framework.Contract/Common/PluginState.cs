namespace Torritix.Enterprise.Client.Framework.Contract.Common
{
    /// <summary>
    /// Life-cycle state of a plugin as the plugin manager and clients see it.
    /// </summary>
    public enum PluginState
    {
        Initial = 0,
        Activating,
        Inactive,
        Active,
        Busy,
        Configured,
        Degraded,
        Deactivating,
        Stopped,
        Unavailable,
        OnStartIgnored,
        OnActivateIgnored,
        PluginActionsFailed,
        Failed,
        StartFailed,
        ActivationFailed,
        NotSupported,
        CommodityNotSupported,
        OutdatedGalveVex,
        ComponentNotInstalled,
        Blocked,
        WarningHashMismatch,
        FatalHashMismatch,
    }
}
