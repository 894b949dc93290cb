namespace Torritix.DataVault.CollectorAPI
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines an interface to the <see cref="IDDVRawPeriodicInterface2"/> interface.
    /// </summary>
    /// <remarks>
    /// Used to access enterprise system and device related performance metrics by proxy.
    /// </remarks>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("986382AE-7568-4CFB-9A44-FBE48E20A117")]
    public interface IDDVRawPeriodicInterface2
    {
        /// <summary>
        /// Gets an <see cref="DDVPeriodicInterface2"/> instance.
        /// </summary>
        /// <returns><see cref="DDVPeriodicInterface2"/> instance.</returns>
        [return: MarshalAs(UnmanagedType.Interface)]
        DDVPeriodicInterface2 GetPeriodicInstance();
    }
}
