/*
 * Reads every instance of the WMI Win32_PnPSignedDriver class from root\CIMV2 and copies six of
 * its properties into PnPSignedDriver objects. The objects are returned as a list in the order the
 * searcher yields them.
 */
using System.Collections.Generic;
using System.Management;

namespace ProximitySensorValidator
{
    internal static class PnPSingedExtensions
    {
        /// <summary>
        /// Runs a synchronous WQL query. An empty result gives an empty list, not null.
        /// </summary>
        internal static List<PnPSignedDriver> GetAllDriversfromPnpSignedDevices()
        {
            var pnpSignedDrivers = new List<PnPSignedDriver>();
            var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");
            foreach (var queryObj in searcher.Get())
            {
                var driver = new PnPSignedDriver();
                var query = (ManagementObject)queryObj;
                // The null-conditional call leaves a property null when WMI holds no value for it,
                // instead of throwing on ToString.
                driver.Description = query["Description"]?.ToString();
                driver.DeviceClass = query["DeviceClass"]?.ToString();
                driver.DeviceID = query["DeviceID"]?.ToString();
                driver.DeviceName = query["DeviceName"]?.ToString();
                driver.FriendlyName = query["FriendlyName"]?.ToString();
                driver.HardWareID = query["HardWareID"]?.ToString();
                pnpSignedDrivers.Add(driver);
            }
            return pnpSignedDrivers;
        }
    }

    public class PnPSignedDriver
    {
        public string Description { get; set; }
        public string DeviceClass { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string FriendlyName { get; set; }
        public string HardWareID { get; set; }
    }
}
