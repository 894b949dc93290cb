/*
 * Declares advapi32's ChangeServiceConfig for P/Invoke with Unicode strings, and SetLastError lets
 * a false return's error code be read through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace NetworkPlugin.External
{
    internal class NativeMethods
    {
       [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
       public static extern bool ChangeServiceConfig(IntPtr hService, uint nServiceType, uint nStartType, uint nErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, IntPtr lpdwTagId, [In] char[] lpDependencies, string lpServiceStartName, string lpPassword, string lpDisplayName);
    }
}
