namespace KillerNetworkServiceLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass of the bandwidth control manager (CLSID BF2E3B84-9D7F-4DA7-9EDC-104BDCC37727),
    /// reached through its default interface, whose IID it carries.
    /// </summary>
    [ComImport, Guid("41E380A2-33F1-4E3A-A16D-D5FD8802DAB0"), TypeIdentifier]
    public interface BandwidthControlManager : IBandwidthControlManager
    {
    }

    /// <summary>
    /// The configuration manager IFactoryManager.GetConfigurationManager hands out.
    /// </summary>
    public interface ConfigurationManager
    {
        /// <summary>
        /// 1 when bandwidth control is on, 0 when off.
        /// </summary>
        int BandwidthControlMode { get; set; }
    }
}
