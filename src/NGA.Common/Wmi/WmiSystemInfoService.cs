using System;
using System.Management;
using Torritix.Client.Framework.Common;

namespace NGA.Common.Wmi
{
    /// <summary>What WMI tells about the computer.</summary>
    public class WmiSystemInfo
    {
        /// <summary>The product family of the computer (Win32_ComputerSystem.SystemFamily).</summary>
        public string SystemFamily { get; set; }
    }

    public interface IWmiSystemInfoService
    {
        /// <summary>The computer's information; null when WMI cannot tell.</summary>
        WmiSystemInfo GetSystemInfo();
    }

    /// <summary>
    /// Reads the computer's information from WMI (Win32_ComputerSystem).
    /// </summary>
    public class WmiSystemInfoService : IWmiSystemInfoService
    {
        private readonly ILog _log;

        public WmiSystemInfoService(ILog log)
        {
            _log = log;
        }

        public WmiSystemInfo GetSystemInfo()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT SystemFamily FROM Win32_ComputerSystem"))
                using (ManagementObjectCollection systems = searcher.Get())
                {
                    foreach (ManagementBaseObject system in systems)
                    {
                        return new WmiSystemInfo { SystemFamily = system["SystemFamily"] as string };
                    }
                }

                _log.Error($"{nameof(GetSystemInfo)}: WMI returned no Win32_ComputerSystem");
            }
            catch (Exception e)
            {
                _log.Error(e, $"{nameof(GetSystemInfo)}: the WMI query failed");
            }

            return null;
        }
    }
}
