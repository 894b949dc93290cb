using System.Runtime.InteropServices;

namespace LorveVan
{
    internal static class NativeMethods
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct OsVersionInfo
        {
            public uint Size;
            public uint Major;
            public uint Minor;
            public uint Build;
            public uint PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string CsdVersion;
        }

        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion")]
        private static extern int RtlGetVersionNative(ref OsVersionInfo versionInfo);

        /// <summary>
        /// Returns the NTSTATUS of the call; 0 means success.
        /// </summary>
        internal static int RtlGetVersion(out OsVersionInfo versionInfo)
        {
            versionInfo = new OsVersionInfo { Size = (uint)Marshal.SizeOf(typeof(OsVersionInfo)) };
            return RtlGetVersionNative(ref versionInfo);
        }
    }
}
