// Stands in for the PInvoke.User32, PInvoke.Windows.Core and PowerProfile parts of the PInvoke
// packages (not served here): only the declarations 029 uses.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    public static class User32
    {
        public static class Constants
        {
            public const int WM_POWERBROADCAST = 0x0218;
            public const int PBT_APMSUSPEND = 0x0004;
            public const int PBT_APMRESUMEAUTOMATIC = 0x0012;
            public const int POWER_SETTING_CHANGE = 0x8013;
        }

        /// <summary>Header of a WM_POWERBROADCAST power-setting message; DataLength bytes of data follow it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public int DataLength;
        }
    }

    public enum Win32ErrorCode
    {
        ERROR_SUCCESS = 0
    }

    public static class PowerProfile
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void EFFECTIVE_POWER_MODE_CALLBACK(int mode, IntPtr context);

        [DllImport("powrprof.dll")]
        public static extern int PowerRegisterForEffectivePowerModeNotifications(uint version, EFFECTIVE_POWER_MODE_CALLBACK callback, IntPtr context, out IntPtr registrationHandle);

        [DllImport("powrprof.dll")]
        public static extern int PowerUnregisterFromEffectivePowerModeNotifications(IntPtr registrationHandle);
    }
}
