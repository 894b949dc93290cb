using System;
using System.Collections.Generic;
using plugintestbinarynugetpackages.Utilities.PInvokes.SetUpApi;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Sdk.Common.Utilities.Helpers
{
    /// <summary>
    /// Lists the present devices of a device setup class through SetupAPI, with their driver details.
    /// </summary>
    public static class DeviceEnumeration
    {
        private static readonly IDtpLog _log = DtpLog.Create("DevEnum");

        /// <summary>One present device and its driver.</summary>
        public sealed class DeviceInformation
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string FriendlyName { get; set; }
            public string DeviceId { get; set; }
            public string[] HardwareIds { get; set; }
            public string ClassGuid { get; set; }
            public string PnPClass { get; set; }
            public string Manufacturer { get; set; }
            public string DriverVersion { get; set; }
            public DateTime DriverDate { get; set; }
            public string DriverProvider { get; set; }
            public string InfFile { get; set; }
        }

        /// <summary>
        /// Adds the present devices of the class <paramref name="classGuid"/> to <paramref name="devices"/>;
        /// false, with nothing added, when the enumeration fails.
        /// </summary>
        public static bool GetAllDevInfoForClassGuid(string classGuid, List<DeviceInformation> devices)
        {
            IntPtr set = SetupApi.INVALID_HANDLE_VALUE;
            try
            {
                Guid guid = new Guid(classGuid);
                set = SetupApi.SetupDiGetClassDevs(ref guid, null, IntPtr.Zero, SetupApi.DIGCF_PRESENT);
                if (set == SetupApi.INVALID_HANDLE_VALUE)
                {
                    _log.Error($"SetupDiGetClassDevs failed for {classGuid}: error {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
                    return false;
                }

                var found = new List<DeviceInformation>();
                var data = new SP_DEVINFO_DATA { cbSize = System.Runtime.InteropServices.Marshal.SizeOf<SP_DEVINFO_DATA>() };
                for (int i = 0; SetupApi.SetupDiEnumDeviceInfo(set, i, ref data); i++)
                {
                    object Read(DEVPROPKEY key) => SetupApi.GetDeviceProperty(set, ref data, key);
                    found.Add(new DeviceInformation
                    {
                        Name = Read(SetupApi.DEVPKEY_NAME) as string,
                        Description = Read(SetupApi.DEVPKEY_Device_DeviceDesc) as string,
                        FriendlyName = Read(SetupApi.DEVPKEY_Device_FriendlyName) as string,
                        DeviceId = Read(SetupApi.DEVPKEY_Device_InstanceId) as string,
                        HardwareIds = Read(SetupApi.DEVPKEY_Device_HardwareIds) as string[] ?? Array.Empty<string>(),
                        ClassGuid = (Read(SetupApi.DEVPKEY_Device_ClassGuid) as Guid?)?.ToString("B"),
                        PnPClass = Read(SetupApi.DEVPKEY_Device_Class) as string,
                        Manufacturer = Read(SetupApi.DEVPKEY_Device_Manufacturer) as string,
                        DriverVersion = Read(SetupApi.DEVPKEY_Device_DriverVersion) as string,
                        DriverDate = Read(SetupApi.DEVPKEY_Device_DriverDate) as DateTime? ?? default,
                        DriverProvider = Read(SetupApi.DEVPKEY_Device_DriverProvider) as string,
                        InfFile = Read(SetupApi.DEVPKEY_Device_DriverInfPath) as string,
                    });
                }

                devices.AddRange(found);
                return true;
            }
            catch (Exception e)
            {
                _log.Error($"Enumeration of the devices of {classGuid} failed").Debug(e);
                return false;
            }
            finally
            {
                if (set != SetupApi.INVALID_HANDLE_VALUE)
                {
                    SetupApi.SetupDiDestroyDeviceInfoList(set);
                }
            }
        }
    }
}
