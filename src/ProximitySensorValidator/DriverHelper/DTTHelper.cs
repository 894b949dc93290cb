/*
 * Scans WMI's Win32_PnPSignedDriver entries for a signed driver whose DeviceID contains a fixed
 * PCI device prefix and whose provider name contains "INTEL" in any letter case, and returns true
 * on the first such entry. An exception while querying or enumerating ends the scan, and the
 * method then returns false exactly as it does when nothing matches.
 */
using System;
using System.Management;
using Torritix.Obviria.Logger;

namespace ProximitySensorValidator.DriverHelper
{
    /// <summary>
    /// Check for DTT driver status.
    /// </summary>
    class DTTHelper
    {
        internal static readonly ILog logger = LogManager.GetLogger(typeof(DTTHelper));
        /// <summary>
        /// Matched as a substring of the full DeviceID, so IDs that carry extra suffixes after this
        /// prefix still count.
        /// </summary>
        private static string expectedDeviceId = @"PCI\VEN_8086&DEV_9A03";

        /// <summary>
        /// To validate if DTT driver is installed.
        /// </summary>
        /// <returns></returns>
        internal static bool IsDTTDriverInstalled()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // An entry without a DeviceID is skipped and the scan continues.
                    object deviceIdValue = queryObj["DeviceID"];
                    if (deviceIdValue == null)
                    {
                        continue;
                    }
                    string deviceID = deviceIdValue.ToString();
                    string providerName;
                    try
                    {
                        // A missing provider value makes ToString throw; the empty fallback lets
                        // that entry fail the provider test while the scan goes on to the next
                        // entry.
                        providerName = queryObj["DriverProviderName"].ToString();
                    }
                    catch(Exception)
                    {
                        providerName = @"";
                        logger.Error(@"Exception occurred while setting the provide name.");
                    }

                    // Both tests must hold on the same entry, so a matching device from a
                    // non-matching provider is passed over.
                    if (deviceID.Contains(expectedDeviceId) && providerName.ToUpper().Contains(@"INTEL"))
                    {
                        logger.Info(string.Format("DeviceID: {0} with driver version {1} is found on the device which indicates DTT driver is installed.", queryObj["DeviceID"], queryObj["DriverVersion"]));
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Only this outer catch stops the enumeration early; the rest of the entries are
                // then never examined.
                logger.Error(@"Exception occurred in IsDTTDriverInstalled() method.");
            }

            // Reached both when no entry matched and after the exception above, so this message
            // also appears when the query itself failed.
            logger.Info(@"DeviceID: " + expectedDeviceId + " is not found on the device which indicates DTT driver is not installed.");
            return false;
        }
    }
}
