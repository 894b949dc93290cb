namespace Torritix.DataVault.CollectorAPI
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines an interface to the <see cref="IDDVConfig2"/> interface.
    /// </summary>
    /// <remarks>
    /// Used to turn performance mode on and off for a named client.
    /// </remarks>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E5860C01-8C85-4851-A5D4-29B5D98160A8")]
    public interface IDDVConfig2
    {
        /// <summary>
        /// The client name is marshalled as a BSTR; the same name should be used to turn the mode
        /// off again.
        /// </summary>
        void TurnOnPerformanceMode([In, MarshalAs(UnmanagedType.BStr)] string clientName);

        void TurnOffPerformanceMode([In, MarshalAs(UnmanagedType.BStr)] string clientName);
    }
}
