using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using plugintestbinarynugetpackages.Utilities.PInvokes.SetUpApi;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// The USB host controllers, their root hubs and the ports of these hubs, read through SetupAPI
    /// and the USB hub I/O controls.
    /// </summary>
    public static class USBEnumerationHelper
    {
        private static readonly Guid HostControllerInterface = new Guid("{3abf6f2d-71c4-462a-8a92-1e6861e6af27}");
        private const int IOCTL_USB_GET_ROOT_HUB_NAME = 0x220408;
        private const int IOCTL_USB_GET_NODE_INFORMATION = 0x220408;
        private const int IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME = 0x220420;
        private const int IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 0x220448;
        private const int DeviceConnected = 1;

        /// <summary>USB_DEVICE_SPEED, by the names a port reports as its speed.</summary>
        private enum UsbDeviceSpeed
        {
            UsbLowSpeed,
            UsbFullSpeed,
            UsbHighSpeed,
            UsbSuperSpeed
        }

        public static List<Controller> GetHostControllers()
        {
            var controllers = new List<Controller>();
            foreach (string path in SetupApi.GetDeviceInterfacePaths(HostControllerInterface))
            {
                controllers.Add(new Controller(path));
            }

            return controllers;
        }

        public sealed class Controller
        {
            internal Controller(string devicePath)
            {
                DevicePath = devicePath;
            }

            public string DevicePath { get; }

            public Hub GetRootHub()
            {
                // USB_ROOT_HUB_NAME: ActualLength, then the name.
                byte[] name = Query(DevicePath, IOCTL_USB_GET_ROOT_HUB_NAME, 0);
                return new Hub(@"\\.\" + ReadString(name, 4));
            }
        }

        public sealed class Hub
        {
            internal Hub(string devicePath)
            {
                DevicePath = devicePath;
            }

            public string DevicePath { get; }

            public List<Port> GetPorts()
            {
                // USB_NODE_INFORMATION (packed): NodeType, then the hub descriptor, whose third byte
                // is the number of ports.
                int count = Query(DevicePath, IOCTL_USB_GET_NODE_INFORMATION, 0)[6];
                var ports = new List<Port>();
                for (int i = 1; i <= count; i++)
                {
                    // USB_NODE_CONNECTION_INFORMATION_EX (packed): Speed at 23, DeviceIsHub at 24,
                    // ConnectionStatus at 31.
                    byte[] info = Query(DevicePath, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, i);
                    bool connected = BitConverter.ToInt32(info, 31) == DeviceConnected;
                    string driverKey = connected
                        ? ReadString(Query(DevicePath, IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME, i), 8)
                        : null;
                    ports.Add(new Port(i, ((UsbDeviceSpeed)info[23]).ToString(), info[24] != 0, driverKey));
                }

                return ports;
            }
        }

        public sealed class Port
        {
            private readonly string _driverKey;

            internal Port(int portNumber, string speed, bool isHub, string driverKey)
            {
                PortNumber = portNumber;
                Speed = speed;
                IsHub = isHub;
                _driverKey = driverKey;
            }

            public int PortNumber { get; }

            public string Speed { get; }

            public bool IsHub { get; }

            /// <summary>The device connected to the port, found by its driver key; null when none is.</summary>
            public Device GetDevice()
            {
                if (_driverKey == null)
                {
                    return null;
                }

                IntPtr set = SetupApi.SetupDiGetClassDevs(IntPtr.Zero, "USB", IntPtr.Zero, SetupApi.DIGCF_PRESENT | SetupApi.DIGCF_ALLCLASSES);
                if (set == SetupApi.INVALID_HANDLE_VALUE)
                {
                    throw new Win32Exception();
                }

                try
                {
                    var data = new SP_DEVINFO_DATA { cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>() };
                    for (int i = 0; SetupApi.SetupDiEnumDeviceInfo(set, i, ref data); i++)
                    {
                        if (string.Equals(SetupApi.GetDeviceProperty(set, ref data, SetupApi.DEVPKEY_Device_Driver) as string, _driverKey, StringComparison.OrdinalIgnoreCase))
                        {
                            return new Device((string)SetupApi.GetDeviceProperty(set, ref data, SetupApi.DEVPKEY_Device_InstanceId), PortNumber);
                        }
                    }

                    return null;
                }
                finally
                {
                    SetupApi.SetupDiDestroyDeviceInfoList(set);
                }
            }
        }

        public sealed class Device
        {
            internal Device(string devInstanceId, int portNumber)
            {
                DevInstanceID = devInstanceId ?? string.Empty;
                PortNumber = portNumber;
            }

            public string DevInstanceID { get; }

            public int PortNumber { get; }
        }

        /// <summary>Sends an I/O control whose input starts with a connection index and returns its output.</summary>
        private static byte[] Query(string devicePath, int ioControlCode, int connectionIndex)
        {
            // GENERIC_WRITE, FILE_SHARE_WRITE, OPEN_EXISTING
            using (SafeFileHandle handle = SetupApi.CreateFile(devicePath, 0x40000000, 2, IntPtr.Zero, 3, 0, IntPtr.Zero))
            {
                if (handle.IsInvalid)
                {
                    throw new Win32Exception();
                }

                var buffer = new byte[2048];
                BitConverter.GetBytes(connectionIndex).CopyTo(buffer, 0);
                if (!SetupApi.DeviceIoControl(handle, ioControlCode, buffer, buffer.Length, buffer, buffer.Length, out _, IntPtr.Zero))
                {
                    throw new Win32Exception();
                }

                return buffer;
            }
        }

        private static string ReadString(byte[] buffer, int offset) =>
            Encoding.Unicode.GetString(buffer, offset, buffer.Length - offset).Split('\0')[0];
    }
}
