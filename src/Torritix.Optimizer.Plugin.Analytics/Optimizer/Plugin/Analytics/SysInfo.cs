/*
 * Reads descriptive hardware details through WMI queries: the system model, the BIOS serial
 * number, the processor, memory, graphics, monitor, disks, network adapter and caches. Each method
 * runs its own query and keeps no state between calls apart from the shared logger. Failures are
 * logged and swallowed, so callers get an empty string, zeroed out values, or whatever was
 * gathered before the error. When a query returns several objects, most methods keep the value of
 * the last one.
 */
using System;
using System.Text;
using Torritix.Obviria.Logger;
using System.Collections.Generic;
using System.Management;

namespace Torritix.Optimizer.Plugin.Analytics
{
    public class SysInfo : ISysInfo
    {
        public string GetSystemName()
        {
            string systemName = "";

            try
            {
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select Model From Win32_ComputerSystem");

                foreach (ManagementObject mo in mos.Get())
                {
                    // A null Model makes ToString throw; the catch then returns the value from an
                    // earlier object, or an empty string.
                    systemName = mo["Model"].ToString();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetSystemName: Failed to get system name", ex);
            }

            return systemName;
        }

        public string GetServiceTag()
        {
            string svctag = "";

            try
            {
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select SerialNumber From Win32_BIOS");

                foreach (ManagementObject mo in mos.Get())
                {
                    // With several BIOS objects, the serial number of the last one is returned.
                    svctag = mo["SerialNumber"].ToString();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetServiceTag: Failed to get service tag", ex);
            }

            return svctag;
        }

        public string GetProcessorName()
        {
            string name = "";

            try
            {
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select Name From Win32_Processor");

                foreach (ManagementObject mo in mos.Get())
                {
                    // On a machine with several Win32_Processor objects, only the last name is
                    // kept.
                    name = mo["Name"].ToString();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetProcessorName: Failed to get processor name", ex);
            }

            return name;
        }

        public string GetMemoryInformation()
        {
            // Each entry's position equals its Win32_PhysicalMemory FormFactor code, and the table
            // is read by index: code 12 gives SODIMM. Inserting or reordering entries shifts every
            // label after that point.
            string[] memoryFormFactor = new string[]
            {
                "Unknown Form",
                "Other Form",
                "SIP",
                "DIP",
                "ZIP",
                "SOJ",
                "Proprietary",
                "SIMM",
                "DIMM",
                "TSOP",
                "PGA",
                "RIMM",
                "SODIMM",
                "SRIMM",
                "SMD",
                "SSMP",
                "QFP",
                "TQFP",
                "SOIC",
                "LCC",
                "PLCC",
                "BGA",
                "FPBGA",
                "LGA"
            };

            // Indexed directly by the MemoryType code and has the same ordering rule; values past
            // the last entry are left out of the text.
            string[] memoryType = new string[]
            {
                "Unknown Type",
                "Other Type",
                "DRAM",
                "Synchronous DRAM",
                "Cache DRAM",
                "EDO",
                "EDRAM",
                "VRAM",
                "SRAM",
                "RAM",
                "ROM",
                "Flash",
                "EEPROM",
                "FEPROM",
                "EPROM",
                "CDRAM",
                "3DRAM",
                "SDRAM",
                "SGRAM",
                "RDRAM",
                "DDR",
                "DDR2",
                "DDR2 FB-DIMM"
            };

            // The result is the total memory in MB followed by bracketed labels for each module;
            // one module with FormFactor 12 and MemoryType 21 gives "16384 MB [SODIMM] [DDR2]".
            StringBuilder memory = new StringBuilder();

            try
            {
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select TotalPhysicalMemory From Win32_ComputerSystem");

                foreach (ManagementObject mo in mos.Get())
                {
                    ulong totalMemory = (ulong)mo["TotalPhysicalMemory"];
                    // Converts bytes to whole megabytes by integer division, dropping any
                    // remainder: 17179869184 bytes becomes 16384 MB.
                    memory.AppendFormat("{0} MB", totalMemory / 1024 / 1024);
                }

                mos = new ManagementObjectSearcher("Select FormFactor, MemoryType From Win32_PhysicalMemory");
                foreach (ManagementObject mo in mos.Get())
                {
                    // Unboxing a null WMI value into ushort throws, which ends the listing with
                    // the text built so far.
                    ushort factor = (ushort)mo["FormFactor"];
                    // Codes 0 and 1, the unknown and other entries, add no label.
                    if (factor > 1)
                    {
                        memory.AppendFormat(" [{0}]", memoryFormFactor[factor]);
                    }

                    ushort type = (ushort)mo["MemoryType"];
                    if (type > 1 && type < memoryType.Length)
                    {
                        memory.AppendFormat(" [{0}]", memoryType[type]);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetMemoryInformation: Failed to get memory information", ex);
            }

            return memory.ToString();
        }

        public string GetGraphicsInformation()
        {
            string name = "";

            try
            {
                string dedicatedGraphicsName = null;
                ManagementObjectSearcher mos = new ManagementObjectSearcher("Select Name From Win32_VideoController");
                foreach (ManagementObject mo in mos.Get())
                {
                    name = mo["Name"].ToString();
                    // The last adapter whose name lacks "intel" (ignoring case) wins. If every
                    // adapter's name contains it, the last adapter's name is returned instead.
                    if (name.IndexOf("intel",StringComparison.OrdinalIgnoreCase) < 0)
                        dedicatedGraphicsName = name;

                }

                if (!string.IsNullOrEmpty(dedicatedGraphicsName))
                    name = dedicatedGraphicsName;
            }
            catch (Exception ex)
            {
                _Log.Error("GetGraphicsInformation: Failed to get graphics information", ex);
            }

            return name;
        }

        public string GetDisplayName()
        {
            string displayName = "";
            try
            {
                // This query uses the ROOT\WMI namespace instead of the default one.
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("ROOT\\WMI", "Select InstanceName From WmiMonitorId");
                foreach (ManagementObject mo in mos.Get())
                {
                    displayName = mo["InstanceName"].ToString();
                }

                // Returns the text between the first and second backslash of the last monitor's
                // InstanceName, so "A\B\C" gives "B". With no backslash it returns an empty
                // string. With only one backslash, Substring gets a negative length and throws,
                // and the catch also yields an empty string.
                int start = displayName.IndexOf('\\');
                if (start == -1)
                {
                    return "";
                }

                return displayName.Substring(start + 1, displayName.IndexOf('\\', start + 1) - start - 1);
            }
            catch (Exception ex)
            {
                _Log.Error("GetDisplayName: Failed to get display name", ex);
            }

            return "";
        }

        public string GetDiskInformation()
        {
            StringBuilder disk = new StringBuilder();

            try
            {
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select Model, Size From Win32_DiskDrive");

                foreach (ManagementObject mo in mos.Get())
                {
                    var modelName = mo["Model"]?.ToString();
                    // Drives with no model or no size are skipped entirely rather than shown with
                    // partial data.
                    if (string.IsNullOrEmpty(modelName))
                    {
                        continue;
                    }

                    var modelSize = mo["Size"]?.ToString();
                    if (string.IsNullOrEmpty(modelSize))
                    {
                        continue;
                    }
                    disk.Append(mo["Model"]);
                    // Shifting right by 30 divides by 2^30 and truncates, so 512110190592 bytes
                    // gives 476GB. Each drive's text is appended straight after the previous one.
                    disk.AppendFormat(" [{0}GB]", (ulong)mo["Size"] >> 30);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetDiskInformation: Failed to get disk information", ex);
            }

            return disk.ToString();
        }

        public string GetNetworkAdapterName()
        {
            string name = "";

            try
            {
                // Only physical adapters are queried, and the last one returned is the name
                // reported.
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select Name From Win32_NetworkAdapter " +
                                                 "Where PhysicalAdapter=True");
                foreach (ManagementObject mo in mos.Get())
                {
                    name = mo["Name"].ToString();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetNetworkAdapterName: Failed to get network adapter name", ex);
            }

            return name;
        }

        public void GetCacheInformation(out uint l1CacheSize, out uint l2CacheSize, out uint l3CacheSize)
        {
            // Zeroed first so each output is assigned even if the query throws; a size found
            // before an error is still returned.
            l1CacheSize = 0;
            l2CacheSize = 0;
            l3CacheSize = 0;

            try
            {
                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select Level, MaxCacheSize From Win32_CacheMemory");
                foreach (ManagementObject mo in mos.Get())
                {
                    var cacheLevelString = mo["Level"].ToString();
                    // Win32_CacheMemory codes Level 3, 4 and 5 for primary, secondary and tertiary
                    // caches, which is why those values fill the L1, L2 and L3 outputs; other
                    // levels are ignored. MaxCacheSize is passed through unscaled, and if several
                    // objects share a level the last one's size is kept.
                    switch (ushort.Parse(cacheLevelString))
                    {
                        case 3: l1CacheSize = uint.Parse(mo["MaxCacheSize"].ToString()); break;
                        case 4: l2CacheSize = uint.Parse(mo["MaxCacheSize"].ToString()); break;
                        case 5: l3CacheSize = uint.Parse(mo["MaxCacheSize"].ToString()); break;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("GetCacheInformation: Failed to get cache information", ex);
            }
        }

        public void GetProcessorInformation(out string name, out int socketCount, out int coreCount,
            out bool hyperThreadingEnabled, out int logicalProcessorCount)
        {
            name = "";
            // Taken from the runtime before the query, so it is returned even when WMI fails while
            // the other outputs stay at their defaults.
            logicalProcessorCount = Environment.ProcessorCount;
            coreCount = 0;
            socketCount = 0;
            hyperThreadingEnabled = false;

            try
            {
                List<string> socketDesignations = new List<string>();

                ManagementObjectSearcher mos =
                    new ManagementObjectSearcher("Select Name, NumberOfCores, SocketDesignation " +
                                                 "From Win32_Processor");

                foreach (ManagementObject mo in mos.Get())
                {
                    name = mo["Name"].ToString();
                    // Cores are summed across all processor objects. Sockets are counted as
                    // distinct SocketDesignation strings, so two processors reporting the same
                    // designation count as one socket.
                    coreCount += int.Parse(mo["NumberOfCores"].ToString());
                    string socketDesignation = mo["SocketDesignation"].ToString();
                    if (!socketDesignations.Contains(socketDesignation))
                    {
                        socketDesignations.Add(socketDesignation);
                    }
                }

                socketCount = socketDesignations.Count;
                // More logical processors than physical cores means hyper-threading: 8 cores and
                // 16 logical processors give true.
                hyperThreadingEnabled = logicalProcessorCount > coreCount;
            }
            catch (Exception ex)
            {
                _Log.Error("GetProcessorInformation: Failed to get processor information", ex);
            }
        }

        /// <summary>
        /// An instance field, so each SysInfo gets its logger at construction. Its place at the end
        /// of the class doesn't matter, because field initializers run before any method.
        /// </summary>
        private readonly ILog _Log = LogManager.GetLogger(typeof(SysInfo));
    }
}
