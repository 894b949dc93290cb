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
            public const int WM_DESTROY = 0x0002;
            public const int WM_CLOSE = 0x0010;
            public const int WM_DEVICECHANGE = 0x0219;
            public const int DBT_DEVICEARRIVAL = 0x8000;
            public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
            public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
            public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        }

        /// <summary>Parent of a message-only window.</summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        public delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WNDCLASSEX
        {
            public int cbSize;
            public int style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public IntPtr hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int ptX;
            public int ptY;
        }

        /// <summary>Filter of a device-interface notification; a device-interface broadcast has the same layout, with the device name from dbcc_name on.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern ushort RegisterClassEx(ref WNDCLASSEX lpwcx);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern void PostQuitMessage(int nExitCode);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE notificationFilter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterDeviceNotification(IntPtr handle);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterSuspendResumeNotification(IntPtr hRecipient, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnregisterSuspendResumeNotification(IntPtr handle);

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
