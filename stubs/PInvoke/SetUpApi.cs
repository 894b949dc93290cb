// Stands in for the maker's SetUpApi P/Invoke package (plugintestbinarynugetpackages, not served
// here): the SetupAPI and device-I/O declarations the device enumerations of 027 and 028 call, as
// real P/Invoke into setupapi.dll and kernel32.dll, and the interface types 028 names.
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace plugintestbinarynugetpackages.Utilities.PInvokes.SetUpApi
{
    /// <summary>IANA interface types (ipifcons.h), as MSFT_NetAdapter.InterfaceType reports them.</summary>
    public enum InterfaceType : uint
    {
        IF_TYPE_ETHERNET_CSMACD = 6,
        IF_TYPE_IEEE80211 = 71,
        IF_TYPE_WWANPP = 243,
        IF_TYPE_WWANPP2 = 244
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVINFO_DATA
    {
        public int cbSize;
        public Guid ClassGuid;
        public int DevInst;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVICE_INTERFACE_DATA
    {
        public int cbSize;
        public Guid InterfaceClassGuid;
        public int Flags;
        public IntPtr Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DEVPROPKEY
    {
        public Guid fmtid;
        public int pid;

        public DEVPROPKEY(string fmtid, int pid)
        {
            this.fmtid = new Guid(fmtid);
            this.pid = pid;
        }
    }

    public static class SetupApi
    {
        public const int DIGCF_PRESENT = 0x02;
        public const int DIGCF_ALLCLASSES = 0x04;
        public const int DIGCF_DEVICEINTERFACE = 0x10;
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        private const string DeviceKeys = "{a45c254e-df1c-4efd-8020-67d146a850e0}";
        private const string DriverKeys = "{a8b865dd-2e3d-4094-ad97-e593a70c75d6}";
        public static readonly DEVPROPKEY DEVPKEY_NAME = new("{b725f130-47ef-101a-a5f1-02608c9eebac}", 10);
        public static readonly DEVPROPKEY DEVPKEY_Device_DeviceDesc = new(DeviceKeys, 2);
        public static readonly DEVPROPKEY DEVPKEY_Device_HardwareIds = new(DeviceKeys, 3);
        public static readonly DEVPROPKEY DEVPKEY_Device_Class = new(DeviceKeys, 9);
        public static readonly DEVPROPKEY DEVPKEY_Device_ClassGuid = new(DeviceKeys, 10);
        public static readonly DEVPROPKEY DEVPKEY_Device_Driver = new(DeviceKeys, 11);
        public static readonly DEVPROPKEY DEVPKEY_Device_Manufacturer = new(DeviceKeys, 13);
        public static readonly DEVPROPKEY DEVPKEY_Device_FriendlyName = new(DeviceKeys, 14);
        public static readonly DEVPROPKEY DEVPKEY_Device_InstanceId = new("{78c34fc8-104a-4aca-9ea4-524d52996e57}", 256);
        public static readonly DEVPROPKEY DEVPKEY_Device_DriverDate = new(DriverKeys, 2);
        public static readonly DEVPROPKEY DEVPKEY_Device_DriverVersion = new(DriverKeys, 3);
        public static readonly DEVPROPKEY DEVPKEY_Device_DriverInfPath = new(DriverKeys, 5);
        public static readonly DEVPROPKEY DEVPKEY_Device_DriverProvider = new(DriverKeys, 9);

        private const int DEVPROP_TYPE_GUID = 0x0D;
        private const int DEVPROP_TYPE_FILETIME = 0x10;
        private const int DEVPROP_TYPE_STRING = 0x12;
        private const int DEVPROP_TYPE_STRING_LIST = 0x2012;

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, string enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr SetupDiGetClassDevs(IntPtr classGuid, string enumerator, IntPtr hwndParent, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, byte[] deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, out int requiredSize, IntPtr deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, ref DEVPROPKEY propertyKey, out int propertyType, byte[] propertyBuffer, int propertyBufferSize, out int requiredSize, int flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeviceIoControl(SafeFileHandle device, int ioControlCode, byte[] inBuffer, int inBufferSize, byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

        /// <summary>
        /// A device's property as string, string[] (string lists), DateTime (UTC, from a FILETIME) or
        /// Guid; null when the device does not have it.
        /// </summary>
        public static object GetDeviceProperty(IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, DEVPROPKEY key)
        {
            var buffer = new byte[1024];
            int type;
            int required;
            if (!SetupDiGetDeviceProperty(deviceInfoSet, ref deviceInfoData, ref key, out type, buffer, buffer.Length, out required, 0))
            {
                if (required <= buffer.Length)
                {
                    return null;
                }

                buffer = new byte[required];
                if (!SetupDiGetDeviceProperty(deviceInfoSet, ref deviceInfoData, ref key, out type, buffer, buffer.Length, out required, 0))
                {
                    return null;
                }
            }

            switch (type)
            {
                case DEVPROP_TYPE_STRING:
                    return Encoding.Unicode.GetString(buffer, 0, required).TrimEnd('\0');
                case DEVPROP_TYPE_STRING_LIST:
                    return Encoding.Unicode.GetString(buffer, 0, required).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                case DEVPROP_TYPE_FILETIME:
                    return DateTime.FromFileTimeUtc(BitConverter.ToInt64(buffer, 0));
                case DEVPROP_TYPE_GUID:
                    var guid = new byte[16];
                    Array.Copy(buffer, guid, 16);
                    return new Guid(guid);
                default:
                    return null;
            }
        }

        /// <summary>The device paths of the present interfaces of one interface class.</summary>
        public static string[] GetDeviceInterfacePaths(Guid interfaceClassGuid)
        {
            IntPtr set = SetupDiGetClassDevs(ref interfaceClassGuid, null, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
            if (set == INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception();
            }

            try
            {
                var paths = new System.Collections.Generic.List<string>();
                var data = new SP_DEVICE_INTERFACE_DATA { cbSize = Marshal.SizeOf<SP_DEVICE_INTERFACE_DATA>() };
                for (int i = 0; SetupDiEnumDeviceInterfaces(set, IntPtr.Zero, ref interfaceClassGuid, i, ref data); i++)
                {
                    // SP_DEVICE_INTERFACE_DETAIL_DATA: cbSize, then the path.
                    var detail = new byte[2048];
                    BitConverter.GetBytes(IntPtr.Size == 8 ? 8 : 6).CopyTo(detail, 0);
                    if (SetupDiGetDeviceInterfaceDetail(set, ref data, detail, detail.Length, out _, IntPtr.Zero))
                    {
                        paths.Add(Encoding.Unicode.GetString(detail, 4, detail.Length - 4).Split('\0')[0]);
                    }
                }

                return paths.ToArray();
            }
            finally
            {
                SetupDiDestroyDeviceInfoList(set);
            }
        }
    }
}
