/*
 * Requests, cancels and reads back hardware telemetry through an adapter, and turns it into an XML
 * system report and per-minute workload series. Two fixed request ids, each paired with a fixed
 * list of data types, are used both to start periodic collection and to cancel it. GetSystemData
 * combines one-off static readings with analytics for a time window into a single Hardware_Info
 * document, or returns null if any retrieval throws. GetWorkloadData pulls periodic samples for
 * each workload type, keys each value by minutes since the window start, and fills the caller's
 * workload objects. Duplicate time keys are logged through a per-call cache that the method clears
 * before returning.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Microsoft.VisualBasic.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Torritix.Optimizer.Plugin.Analytics
{
    internal class DtpReports
    {
        /// <summary>
        /// Adapter that every request, cancel and retrieval goes through; it is stored as given and
        /// not checked for null.
        /// </summary>
        private readonly IDtpAdapter dtpAdapter;

        /// <summary>
        /// Request id for the analytics-based system report; the cancel call must pass the same id
        /// and type list as the request.
        /// </summary>
        private static readonly Guid SystemReportAppId = new Guid("DEB22AC0-9799-4B9D-9630-DFBADF07BC56");
        /// <summary>
        /// Request id for the periodic workload collection; the cancel call must pass the same id
        /// and type list as the request.
        /// </summary>
        private static readonly Guid WorkloadReportAppId = new Guid("FC7893B0-8D03-4A27-8722-5F7B0ED1C3CB");
        /// <summary>
        /// The types requested, cancelled and read back for workloads; GetWorkloadData loops over
        /// this list, so each type here needs a matching case in its switch or its samples go to
        /// the default warning.
        /// </summary>
        private static readonly List<Type> WorkloadDatatypes = new List<Type>()
        {
            typeof(CpuDynamicData),
            typeof(ThermalInfo),
            typeof(MemoryDynamicInfo),
            typeof(PhysicalDiskDynamicInfo),
            typeof(SmartDynamicInfo),
            typeof(SmartNvmeInfo),
            typeof(NvidiaGraphicDynamicInfo),
            typeof(AmdGraphicDynamicInfo),
        };

        /// <summary>
        /// Analysis types requested for the system report; GetSystemData reads these analyses back,
        /// along with static types that are collected on demand and are not in this list.
        /// </summary>
        private static readonly List<Type> SystemAnalysisDatatypes = new List<Type>()
        {
            typeof(BatterySessionAnalysis),
            typeof(CpuAnalysis),
            typeof(OsSystemPerfAnalysis),
            typeof(MemoryAnalysis),
            typeof(PhysicalDiskAnalysis)
        };

        /// <summary>
        /// Added to a Kelvin reading to get Celsius, e.g. 313.15 K + (-273.15) = 40.0 °C.
        /// </summary>
        private const double KelvinZeroInCelcius = -273.15;
        private const double SecondsPerMinute = 60.0;
        /// <summary>
        /// Divisor for each binary unit step: bytes / 1024 / 1024 / 1024 gives GB, and kilobytes /
        /// 1024 gives MB.
        /// </summary>
        private const double KiloBytes = 1024.0;

        /// <summary>
        /// Keyed by (runtime type of the sample, time key in minutes); holds the last item written
        /// for that pair so a later collision can name where the first value came from.
        /// </summary>
        private readonly Dictionary<(Type, double), StampedDatatypeItem> workloadDebugCache = new Dictionary<(Type, double), StampedDatatypeItem>();

        private readonly ILog log = LogManager.GetLogger(typeof(DtpReports));

        public DtpReports(IDtpAdapter adapter)
        {
            dtpAdapter = adapter;
        }

        /// <summary>
        /// Passes the adapter's success flag straight back to the caller; the duration and trailing
        /// 0u are forwarded unchanged.
        /// </summary>
        public bool RequestSystemReport(TimeSpan duration)
        {
            return dtpAdapter.RequestPeriodicCollectionsForAnalytics(SystemReportAppId, SystemAnalysisDatatypes, duration, 0u);
        }

        /// <summary>
        /// Same as the system request, but it uses the plain periodic-collection call with the
        /// workload id and type list.
        /// </summary>
        public bool RequestWorkloadReport(TimeSpan duration)
        {
            return dtpAdapter.RequestPeriodicCollections(WorkloadReportAppId, WorkloadDatatypes, duration, 0u);
        }

        public void CancelSystemReport()
        {
            dtpAdapter.CancelPeriodicRequestsForAnalytics(SystemReportAppId, SystemAnalysisDatatypes);
        }

        public void CancelWorkloadReport()
        {
            dtpAdapter.CancelPeriodicRequests(WorkloadReportAppId, WorkloadDatatypes);
        }

        /// <summary>
        /// Returns null if any collection or analytics call throws; otherwise returns a document
        /// whose Hardware_Info root holds scalar values, then Battery, Disk and Logical_Processor
        /// entries, then memory-availability buckets.
        /// </summary>
        public XmlDocument GetSystemData(DateTime from, DateTime to)
        {
            // The DateTimeOffset constructor takes its offset from the DateTime Kind: Utc gives a
            // zero offset, while Local and Unspecified get the machine's local offset.
            var start = new DateTimeOffset(@from);
            var end = new DateTimeOffset(to);
            SystemInformation systemInformation;
            OperatingSystemInfo operatingSystemInfo;
            MemoryStaticInfo memoryStaticInfo;
            List<StampedDatatypeItem> physicalDiskStaticInfos;
            List<BatteryStaticData> batteryStaticInfo;
            BatterySessionAnalysis batteryStaticAnalysis;
            CpuAnalysis cpuAnalysis, throttlingAnalysis;
            OsSystemPerfAnalysis pqlAnalysis;
            MemoryAnalysis memoryAnalysis;
            List<StampedDatatypeItem> physicalDiskAnalyses;

            try
            {
                // Single-value readings take only the first item and fall back to null if the
                // sequence is null, empty, or of another type.
                systemInformation = dtpAdapter.CollectData(typeof(SystemInformation))?.FirstOrDefault()?.Value as SystemInformation;
                operatingSystemInfo = dtpAdapter.CollectData(typeof(OperatingSystemInfo))?.FirstOrDefault()?.Value as OperatingSystemInfo;
                memoryStaticInfo = dtpAdapter.CollectData(typeof(MemoryStaticInfo))?.FirstOrDefault()?.Value as MemoryStaticInfo;
                // The static disk readings and battery readings keep every item, so there can be
                // more than one disk or battery; their ItemIds are used later to pair each disk
                // with its analysis.
                physicalDiskStaticInfos = dtpAdapter.CollectData(typeof(PhysicalDiskStaticInfo)).ToList();
                batteryStaticInfo = dtpAdapter.CollectData(typeof(BatteryStaticData)).Select(item => item.Value as BatteryStaticData).ToList();
                batteryStaticAnalysis = dtpAdapter.RetrieveAnalytics(typeof(BatterySessionAnalysis), start, end)?.FirstOrDefault()?.Value as BatterySessionAnalysis;
                pqlAnalysis = dtpAdapter.RetrieveAnalytics(typeof(OsSystemPerfAnalysis), start, end)?.FirstOrDefault()?.Value as OsSystemPerfAnalysis;
                memoryAnalysis = dtpAdapter.RetrieveAnalytics(typeof(MemoryAnalysis), start, end)?.FirstOrDefault()?.Value as MemoryAnalysis;
                physicalDiskAnalyses = dtpAdapter.RetrieveAnalytics(typeof(PhysicalDiskAnalysis), start, end).ToList();
                var cpuAnalysisResult = dtpAdapter.RetrieveAnalytics(typeof(CpuAnalysis), start, end);
                // The "Cpu_total" item supplies the whole-processor histograms; a different item
                // can supply the per-logical-processor list chosen on the next line.
                cpuAnalysis = cpuAnalysisResult.FirstOrDefault(item => item.ItemId == "Cpu_total")?.Value as CpuAnalysis;
                // The first item that has at least one logical processor, whatever its ItemId,
                // supplies the Logical_Processor section.
                throttlingAnalysis = cpuAnalysisResult.FirstOrDefault(item => (item.Value as CpuAnalysis).LogicalProcessors?.Count > 0)?.Value as CpuAnalysis;
            }
            catch (Exception ex)
            {
                // Any failure above abandons the whole report, so callers must handle a null
                // document.
                log.Error("Error retrieving system static info", ex);
                return null;
            }

            // Entries built from a nullable analysis with no fallback (Hours_On, thread counts,
            // pgs_per_sec_pct) become null when the analysis is missing and are dropped below.
            // Entries wrapped in Convert.ToInt32 or given a ?? 0 fallback always appear.
            // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4. A null
            // double? goes through the object overload and becomes 0. Example RAM: 17179869184
            // bytes / 1024^3 = 16.
            var savedData = new Dictionary<string, object>
            {
                { "System_Model", systemInformation?.Name ?? "" },
                { "Operating_System", operatingSystemInfo?.OSVersion ?? "" },
                { "System_RAM_GB", (memoryStaticInfo?.TotalCapacityInBytes ?? 0) / KiloBytes / KiloBytes / KiloBytes },
                { "Hours_On", batteryStaticAnalysis?.HoursOn },
                { "Hours_On_AC", batteryStaticAnalysis?.HoursOnAc },
                { "Hours_On_Batt", batteryStaticAnalysis?.HoursOnBattery },
                { "CPU_0_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.Usage0InPct ?? 0) },
                { "CPU_1_20_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.Usage1To20InPct ?? 0) },
                { "CPU_20_40_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.Usage21To40InPct ?? 0) },
                { "CPU_40_60_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.Usage41To60InPct ?? 0) },
                { "CPU_60_80_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.Usage61To80InPct ?? 0) },
                { "CPU_80_100_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.Usage81To100InPct ?? 0) },
                { "Throttle_0_Pct", Convert.ToInt32(cpuAnalysis?.Throttle0InPct ?? 0)},
                { "Throttle_1_25_Pct", Convert.ToInt32(cpuAnalysis?.Throttle1To25InPct ?? 0) },
                { "Throttle_25_50_Pct", Convert.ToInt32(cpuAnalysis?.Throttle26To50InPct ?? 0) },
                { "Throttle_50_75_Pct", Convert.ToInt32(cpuAnalysis?.Throttle51To75InPct ?? 0) },
                { "Throttle_75_100_Pct", Convert.ToInt32(cpuAnalysis?.Throttle76To100InPct ?? 0) },
                { "PQL_0_Pct", pqlAnalysis?.PQL.Length0InPct ?? 0 },
                { "PQL_1_Pct", pqlAnalysis?.PQL.Length1InPct ?? 0 },
                { "PQL_2_Pct", pqlAnalysis?.PQL.Length2InPct ?? 0 },
                { "PQL_3_Pct", pqlAnalysis?.PQL.Length3InPct ?? 0 },
                { "PQL_4_Pct", pqlAnalysis?.PQL.Length4InPct ?? 0 },
                { "PQL_5_Pct", pqlAnalysis?.PQL.Length5InPct ?? 0 },
                { "PQL_5_10_Pct", pqlAnalysis?.PQL.Length6To10InPct ?? 0 },          // QA is taking the most conservative
                { "PQL_10_20_Pct", pqlAnalysis?.PQL.Length11To20InPct ?? 0 },       // approach - that's why the names don't map 
                { "PQL_GT20_Pct", pqlAnalysis?.PQL.LengthGT20InPct ?? 0 },     // properly.  Yes, it's confusing.
                { "C0_State_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.C0StatePercentageAverage) },
                { "C1_State_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.C1StatePercentageAverage) },
                { "C2_State_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.C2StatePercentageAverage) },
                { "C3_State_Pct", Convert.ToInt32(cpuAnalysis?.TotalPhysicalProcessor?.C3StatePercentageAverage) },
                { "Min_ThreadCount", pqlAnalysis?.ThreadCount.Statistics.Minimum },
                { "Max_ThreadCount", pqlAnalysis?.ThreadCount.Statistics.Maximum },
                { "Average_ThreadCount", pqlAnalysis?.ThreadCount.Statistics.Average },
                { "pgs_per_sec_pct", memoryAnalysis?.PagesPerSecondInPct },
            };

            // Create an XmlDocument to hold the data
            var doc = new XmlDocument();

            // Create XmlElements out of the statically-named elements 
            var rootNode = doc.CreateElement("Hardware_Info");


            // Add all of the elements for the "singleton" data
            foreach (var key in savedData.Keys)
            {
                // A null value produces no element at all, not an empty one, so consumers must
                // treat those tags as optional.
                if (savedData[key] == null)
                    continue;

                var element = doc.CreateElement(key);
                // The invariant culture keeps a '.' decimal separator whatever the machine locale
                // is, e.g. 15.75 and not 15,75.
                element.InnerText = Convert.ToString(savedData[key], CultureInfo.InvariantCulture);

                rootNode.AppendChild(element);
            }

            // Add all of the elements for Battery data
            foreach (var batteryData in batteryStaticInfo)
            {
                var manufactureDate = doc.CreateElement("Manufacture_Date");
                // A missing date gives empty text, while missing numeric fields below give "0".
                manufactureDate.InnerText = batteryData.ManufactureDate?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture) ?? "";
                var serialNumber = doc.CreateElement("Serial_Number");
                serialNumber.InnerText = batteryData.SerialNumber?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var fullChargeCapacity = doc.CreateElement("FullChargeCapacity");
                fullChargeCapacity.InnerText = batteryData.FullChargeCapacityInmAh?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var designCapacity = doc.CreateElement("Design_Capacity_mAH");
                designCapacity.InnerText = batteryData.DesignCapacityInmAh?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var chemistry = doc.CreateElement("Chemistry");
                chemistry.InnerText = batteryData.Chemistry;
                var nameOrModel = doc.CreateElement("Name");
                nameOrModel.InnerText = batteryData.Name;
                var manufacturerName = doc.CreateElement("Mfg_Name");
                manufacturerName.InnerText = batteryData.Manufacturer;

                // Children are appended in a fixed order (Name, Mfg_Name, Manufacture_Date,
                // Serial_Number, FullChargeCapacity, Design_Capacity_mAH, Chemistry) that differs
                // from the order they were created in; the output follows the append order.
                var batteryEntryNode = doc.CreateElement("Battery");
                batteryEntryNode.AppendChild(nameOrModel);
                batteryEntryNode.AppendChild(manufacturerName);
                batteryEntryNode.AppendChild(manufactureDate);
                batteryEntryNode.AppendChild(serialNumber);
                batteryEntryNode.AppendChild(fullChargeCapacity);
                batteryEntryNode.AppendChild(designCapacity);
                batteryEntryNode.AppendChild(chemistry);

                rootNode.AppendChild(batteryEntryNode);
            }

            // Add all of the elements for Disk data
            foreach (var diskItem in physicalDiskStaticInfos)
            {
                var diskData = diskItem.Value as PhysicalDiskStaticInfo;
                // The disk is paired with its analysis by ItemId. If no analysis has that id,
                // every analysis-based field below reads "0" while Name, Make_Model and Size_MB
                // still come from the static data.
                var diskAnalysis = physicalDiskAnalyses.Find(ana => ana.ItemId == diskItem.ItemId)?.Value as PhysicalDiskAnalysis;

                var diskNameOrModel = doc.CreateElement("Name");
                diskNameOrModel.InnerText = diskData.Name;
                var diskMakeModel = doc.CreateElement("Make_Model");
                diskMakeModel.InnerText = diskData.MakeModel;
                var diskSize = doc.CreateElement("Size_MB");
                diskSize.InnerText = diskData.Size?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var diskBytesRead = doc.CreateElement("Bytes_Read_MB");
                diskBytesRead.InnerText = diskAnalysis?.TotalByteReadInMB?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var diskBytesWritten = doc.CreateElement("Bytes_Write_MB");
                diskBytesWritten.InnerText = diskAnalysis?.TotalByteWriteInMB?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var diskReadTime = doc.CreateElement("Read_Time_Pct");
                diskReadTime.InnerText = diskAnalysis?.ReadTimePercentageAvg?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var diskWriteTime = doc.CreateElement("Write_Time_Pct");
                diskWriteTime.InnerText = diskAnalysis?.WriteTimePercentageAvg?.ToString(CultureInfo.InvariantCulture) ?? "0";
                var diskIdleTime = doc.CreateElement("Idle_Time_Pct");
                diskIdleTime.InnerText = diskAnalysis?.IdleTimePercentageAvg?.ToString(CultureInfo.InvariantCulture) ?? "0";

                var diskEntryNode = doc.CreateElement("Disk");
                diskEntryNode.AppendChild(diskNameOrModel);
                diskEntryNode.AppendChild(diskMakeModel);
                diskEntryNode.AppendChild(diskSize);
                diskEntryNode.AppendChild(diskBytesRead);
                diskEntryNode.AppendChild(diskBytesWritten);
                diskEntryNode.AppendChild(diskReadTime);
                diskEntryNode.AppendChild(diskWriteTime);
                diskEntryNode.AppendChild(diskIdleTime);
                rootNode.AppendChild(diskEntryNode);
            }

            // Add all of the elements for Logical Processor data
            if (throttlingAnalysis != null)
            {
                foreach (var proc in throttlingAnalysis.LogicalProcessors)
                {
                    // All non-digit characters are stripped and the remaining digits are joined,
                    // e.g. "CPU 3" gives 3 and "Core1_Thread2" gives 12.
                    var logicalProcessorNumber = Convert.ToInt32(Regex.Replace(proc.Name, "[^0-9]", ""));
                    var lpIndex = doc.CreateElement("Index");
                    lpIndex.InnerText = logicalProcessorNumber.ToString(CultureInfo.InvariantCulture);
                    var lpCurrentUtilization = doc.CreateElement("Used_Pct");
                    // The average is rounded half to even into an integer percentage before it is
                    // formatted.
                    lpCurrentUtilization.InnerText = Convert.ToInt32(proc.AverageCpuUsed).ToString(CultureInfo.InvariantCulture);
                    var lpAverageUtilization = doc.CreateElement("Avg_Utilization_Pct");
                    // A missing UsageStatistics gives a null double?, which the object overload of
                    // Convert.ToInt32 turns into 0.
                    lpAverageUtilization.InnerText = Convert.ToInt32(proc.UsageStatistics?.Average).ToString(CultureInfo.InvariantCulture);

                    var lpElementNode = doc.CreateElement("Logical_Processor");
                    lpElementNode.AppendChild(lpIndex);
                    lpElementNode.AppendChild(lpCurrentUtilization);
                    lpElementNode.AppendChild(lpAverageUtilization);

                    rootNode.AppendChild(lpElementNode);
                }
            }

            // Add all of the elements for Memory analysis
            var memoryAvail = doc.CreateElement("AvailMem_0_256MB_Pct");
            // All thirteen availability buckets, from 0–256 MB up to more than 3072 MB, are always
            // emitted, each falling back to 0 when the memory analysis or its Available part is
            // missing.
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory0To256MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_256_512MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory256To512MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_512_768MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory512To768MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_768_1024MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory768To1024MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_1024_1280MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory1024To1280MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_1280_1536MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory1280To1536MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_1536_1792MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory1536To1792MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_1792_2048MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory1792To2048MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);

            memoryAvail = doc.CreateElement("AvailMem_2048_2304MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory2048To2304MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);

            memoryAvail = doc.CreateElement("AvailMem_2304_2560MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory2304To2560MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_2560_2816MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory2560To2816MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_2816_3072MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.Memory2816To3072MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);
            
            memoryAvail = doc.CreateElement("AvailMem_GT3072MB_Pct");
            memoryAvail.InnerText = (memoryAnalysis?.Available?.MemoryGT3072MbInPct ?? 0).ToString(CultureInfo.InvariantCulture);
            rootNode.AppendChild(memoryAvail);

            // The root is attached to the document only after all its children are built, and it
            // is the document's only top-level element.
            doc.AppendChild(rootNode);
            return doc;
        }

        /// <summary>
        /// Writes value at key in target, overwriting any earlier value, so the last sample for a
        /// time key wins. If the key already exists, it logs a warning naming the new item and,
        /// when the cache has one, the item that last wrote that (type, key) pair. The cache is
        /// keyed by sample type, not by target, so two targets fed by the same item share one
        /// entry. A key put into a target by direct assignment, without this method, logs "origin
        /// item not found" on the next collision.
        /// </summary>
        private void AddAndLogDuplication(SortedDictionary<double, double> target, double key, double value, StampedDatatypeItem item)
        {
            var types = item.Value.GetType();
            var pair = (types, key);
            if (target.ContainsKey(key))
            {
                var originItem = "origin item not found";
                if (workloadDebugCache.ContainsKey(pair))
                {
                    var debug = workloadDebugCache[pair];
                    originItem = $"origin item: {debug.ItemId}, {debug.Timestamp}";
                }
                
                log.Warn($"Duplicated key {key} exist in {types} with value {target[key]} - new item: {item.ItemId}, {item.Timestamp}, {originItem}");
            }

            workloadDebugCache[pair] = item;
            target[key] = value;
        }

        /// <summary>
        /// Fills the caller's workload objects in place; the ref parameters are never reassigned.
        /// Each series is keyed by minutes from the start of the window. The GPU series and the CPU
        /// temperature series are filled with Add, which throws if a time key is already present,
        /// so those collections must not already hold keys from this window.
        /// </summary>
        public void GetWorkloadData(
            DateTime from, DateTime to, ref CpuWorkload cpuWorkload,
            ref DiskWorkload diskWorkload, ref MemoryWorkload memoryWorkload,
            ref GpuWorkload gpuWorkload)
        {
            var start = new DateTimeOffset(from);
            var end = new DateTimeOffset(to);

            // Disk samples are grouped by ItemId during the main loop and handled after it,
            // because only one disk is charted and it is chosen after all types are read.
            var disksByItemId = new Dictionary<string, List<StampedDatatypeItem>>();
            var nvmeDisksByItemId = new Dictionary<string, List<StampedDatatypeItem>>();
            var nvmeDisk2sByItemId = new Dictionary<string, List<StampedDatatypeItem>>();

            // Each GPU and CPU-temperature time key collects every reading at that minute, one per
            // GPU or sensor, and the readings are averaged at the end.
            var gpuMemories = new Dictionary<double, List<double>>();
            var gpuUtilizations = new Dictionary<double, List<double>>();
            var gpuFanSpeed = new Dictionary<double, List<double>>();
            var gpuTemperatures = new Dictionary<double, List<double>>();
            var cpuTemperatures = new Dictionary<double, List<double>>();

            foreach (var type in WorkloadDatatypes)
            {
                try
                {
                    var rawEntries = dtpAdapter.RetrievePeriodicCollectionData(type, start, end);
                    // Logs the sample count for each type and the window, at warning level.
                    log.Warn($"Retrieve {rawEntries.Count} items for {type} from {start} to {end}");
                    foreach (var item in rawEntries)
                    {
                        // Fractional minutes since the window start, e.g. a sample 90 seconds
                        // after start gets key 1.5; samples stamped before start get negative
                        // keys.
                        var itemTimeMinutes = (item.Timestamp - start).TotalSeconds / SecondsPerMinute;
                        switch (item.Value)
                        {
                            case CpuDynamicData cpuDynamicInfo:
                                // Only the aggregate "Cpu_total" item is charted, and only its
                                // first processor entry; continue skips to the next sample, not
                                // out of the switch.
                                if (item.ItemId != "Cpu_total" || cpuDynamicInfo.Processors.Count <= 0)
                                {
                                    continue;
                                }

                                var cpu = cpuDynamicInfo.Processors[0];
                                // Readings above 100 are clamped, e.g. 104.2 is recorded as 100.
                                AddAndLogDuplication(cpuWorkload.Utilizations, itemTimeMinutes,
                                    Math.Min(Convert.ToDouble(cpu.PercentProcessorTime), 100), item);
                                break;

                            case ThermalInfo thermalInfo:
                                // Thermal samples from locations other than the CPU are ignored.
                                if (thermalInfo.Location != ThermalLocation.Cpu)
                                {
                                    continue;
                                }

                                if (!cpuTemperatures.ContainsKey(itemTimeMinutes))
                                {
                                    cpuTemperatures[itemTimeMinutes] = new List<double>();
                                }

                                cpuTemperatures[itemTimeMinutes].Add(
                                    Convert.ToDouble(thermalInfo.TemperatureInCelsius));
                                break;

                            case MemoryDynamicInfo memoryDynamicInfo:
                                // Total memory comes from the current machine at the time of the
                                // call (bytes to MB), not from the sample. Free memory comes from
                                // the sample (KB to MB). Example: 16384 MB total and 4096 MB free
                                // gives 100 * 12288 / 16384 = 75%.
                                var totalMemory = new ComputerInfo().TotalPhysicalMemory / KiloBytes / KiloBytes;
                                var freeMemory = Convert.ToDouble(memoryDynamicInfo.FreeMemoryInKiloBytes) / KiloBytes;
                                var usedMemory = totalMemory - freeMemory;

                                AddAndLogDuplication(memoryWorkload.Utilizations, itemTimeMinutes,
                                    100 * usedMemory / totalMemory, item);
                                // Pages per second is clamped to 120, and it shares the time key
                                // and cache entry with the utilization value above.
                                AddAndLogDuplication(memoryWorkload.PagePerSeconds, itemTimeMinutes,
                                    Math.Min(Convert.ToDouble(memoryDynamicInfo.PagesPerSecond), 120), item);
                                break;

                            case PhysicalDiskDynamicInfo diskDynamicInfo:
                                if (!disksByItemId.ContainsKey(item.ItemId))
                                {
                                    disksByItemId[item.ItemId] = new List<StampedDatatypeItem>();
                                }

                                disksByItemId[item.ItemId].Add(item);
                                break;
                            // SMART samples are grouped by ItemId so they can be matched later to
                            // the chosen disk's ItemId.
                            case SmartDynamicInfo smartDynamicInfo:
                                if (!nvmeDisksByItemId.ContainsKey(item.ItemId))
                                {
                                    nvmeDisksByItemId[item.ItemId] = new List<StampedDatatypeItem>();
                                }

                                nvmeDisksByItemId[item.ItemId].Add(item);
                                break;
                            case SmartNvmeInfo smartNvmeInfo:
                                if (!nvmeDisk2sByItemId.ContainsKey(item.ItemId))
                                {
                                    nvmeDisk2sByItemId[item.ItemId] = new List<StampedDatatypeItem>();
                                }

                                nvmeDisk2sByItemId[item.ItemId].Add(item);
                                break;
                            // An NVIDIA sample feeds four series; an AMD sample feeds only three
                            // (no memory), so the GPU memory series can hold fewer time keys than
                            // utilization.
                            case NvidiaGraphicDynamicInfo dynamicInfo:
                                if (!gpuUtilizations.ContainsKey(itemTimeMinutes))
                                {
                                    gpuUtilizations[itemTimeMinutes] = new List<double>();
                                }

                                gpuUtilizations[itemTimeMinutes].Add(Convert.ToDouble(dynamicInfo.GpuUtilization));

                                if (!gpuMemories.ContainsKey(itemTimeMinutes))
                                {
                                    gpuMemories[itemTimeMinutes] = new List<double>();
                                }

                                gpuMemories[itemTimeMinutes].Add(Convert.ToDouble(dynamicInfo.MemUtilization));

                                if (!gpuFanSpeed.ContainsKey(itemTimeMinutes))
                                {
                                    gpuFanSpeed[itemTimeMinutes] = new List<double>();
                                }

                                gpuFanSpeed[itemTimeMinutes].Add(Convert.ToDouble(dynamicInfo.FanSpeedPercent));

                                if (!gpuTemperatures.ContainsKey(itemTimeMinutes))
                                {
                                    gpuTemperatures[itemTimeMinutes] = new List<double>();
                                }

                                gpuTemperatures[itemTimeMinutes].Add(Convert.ToDouble(dynamicInfo.TemperatureCelsius));
                                break;
                            case AmdGraphicDynamicInfo amdGpu:
                                if (!gpuUtilizations.ContainsKey(itemTimeMinutes))
                                {
                                    gpuUtilizations[itemTimeMinutes] = new List<double>();
                                }

                                gpuUtilizations[itemTimeMinutes].Add(Convert.ToDouble(amdGpu.Usage));

                                if (!gpuFanSpeed.ContainsKey(itemTimeMinutes))
                                {
                                    gpuFanSpeed[itemTimeMinutes] = new List<double>();
                                }

                                gpuFanSpeed[itemTimeMinutes].Add(Convert.ToDouble(amdGpu.FanPercentage));

                                if (!gpuTemperatures.ContainsKey(itemTimeMinutes))
                                {
                                    gpuTemperatures[itemTimeMinutes] = new List<double>();
                                }

                                gpuTemperatures[itemTimeMinutes].Add(Convert.ToDouble(amdGpu.Temperature));
                                break;
                            // A sample whose value is none of the handled types is logged and
                            // skipped.
                            default:
                                log.Warn($"Unexpected data type received, {item.Value.GetType()}");
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure ends work on the current type only; samples already recorded from
                    // it stay, and the loop moves on to the next type.
                    log.Error("Exception on retrieving workload periodic data: " + e.Message);
                }
            }

            // Only the disk whose ItemId comes first in the dictionary's enumeration is charted,
            // and its ItemId also selects the SMART and NVMe temperature samples below.
            var itemId = disksByItemId.Keys.FirstOrDefault();
            if (itemId != null)
            {
                foreach (var diskItem in disksByItemId[itemId])
                {
                    var disk = diskItem.Value as PhysicalDiskDynamicInfo;
                    var itemTimeMinutes = (diskItem.Timestamp - start).TotalSeconds / SecondsPerMinute;
                    AddAndLogDuplication(diskWorkload.Reads, itemTimeMinutes,
                        Math.Min(Convert.ToDouble(disk.ReadTimePercentage), 100), diskItem);
                    AddAndLogDuplication(diskWorkload.Writes, itemTimeMinutes,
                        Math.Min(Convert.ToDouble(disk.WriteTimePercentage), 100), diskItem);
                }
            }

            if (itemId != null && nvmeDisksByItemId.ContainsKey(itemId))
            {
                foreach (var nvmeDiskItem in nvmeDisksByItemId[itemId])
                {
                    var nvme = nvmeDiskItem.Value as SmartDynamicInfo;
                    var itemTimeMinutes = (nvmeDiskItem.Timestamp - start).TotalSeconds / SecondsPerMinute;
                    // The SMART raw temperature value is recorded as is, with no unit conversion.
                    if (nvme.Temperature != null)
                    {
                        AddAndLogDuplication(diskWorkload.Temperatures, itemTimeMinutes,
                            Convert.ToDouble(nvme.Temperature.RawValue), nvmeDiskItem);
                    }
                }
            }

            if (itemId != null && nvmeDisk2sByItemId.ContainsKey(itemId))
            {
                foreach (var nvmeDiskItem in nvmeDisk2sByItemId[itemId])
                {
                    var nvme = nvmeDiskItem.Value as SmartNvmeInfo;
                    var itemTimeMinutes = (nvmeDiskItem.Timestamp - start).TotalSeconds / SecondsPerMinute;
                    if (nvme.HealthInfo != null)
                    {
                        if (nvme.HealthInfo.CompositeTemperature != null)
                        {
                            // The NVMe composite temperature is in Kelvin and converted to
                            // Celsius, e.g. 313.15 + (-273.15) = 40.0. It is assigned directly, so
                            // it replaces any SMART value at the same minute without a duplicate
                            // warning. Because this loop runs after the SMART loop, NVMe readings
                            // take priority.
                            diskWorkload.Temperatures[itemTimeMinutes] = Convert.ToDouble(nvme.HealthInfo.CompositeTemperature) + KelvinZeroInCelcius;
                        }
                    }
                }
            }

            foreach (var timeKey in gpuUtilizations.Keys)
            {
                // Readings from several GPUs at the same minute are averaged, e.g. 30 and 50 give
                // 40. Each list got at least one value when it was created, so the
                // DefaultIfEmpty(0) fallback is not reached here.
                gpuWorkload.Utilizations.Add(timeKey, gpuUtilizations[timeKey].DefaultIfEmpty(0).Average());
            }

            foreach (var timeKey in gpuMemories.Keys)
            {
                gpuWorkload.Memories.Add(timeKey, gpuMemories[timeKey].DefaultIfEmpty(0).Average());
            }

            foreach (var timeKey in gpuFanSpeed.Keys)
            {
                gpuWorkload.FanSpeeds.Add(timeKey, gpuFanSpeed[timeKey].DefaultIfEmpty(0).Average());
            }

            foreach (var timeKey in gpuTemperatures.Keys)
            {
                gpuWorkload.Temperatures.Add(timeKey, gpuTemperatures[timeKey].DefaultIfEmpty(0).Average());
            }

            // CPU temperatures from several sensors at one minute are averaged the same way as the
            // GPU series.
            foreach (var timeKey in cpuTemperatures.Keys)
            {
                cpuWorkload.Temperatures.Add(timeKey, cpuTemperatures[timeKey].DefaultIfEmpty(0).Average());
            }

            // Clearing the cache means duplicate reporting only compares samples within one call,
            // so items from an earlier window are never named as the origin.
            workloadDebugCache.Clear();
        }
    }
}
