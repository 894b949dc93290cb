using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.DtpAdapter
{
    // The datatypes DTP collects, asked for by their Type. A value DTP did not report is null.

    public sealed class SystemInformation
    {
        public string Name { get; set; }

        public string SystemName { get; set; }

        public string ServiceTag { get; set; }

        public string Processor { get; set; }

        public string Memory { get; set; }

        public string Graphics { get; set; }

        public string Display { get; set; }

        public string Disk { get; set; }

        public string Network { get; set; }
    }

    public sealed class OperatingSystemInfo
    {
        public string OSVersion { get; set; }
    }

    public sealed class MemoryStaticInfo
    {
        public long? TotalCapacityInBytes { get; set; }
    }

    public sealed class MemoryDynamicInfo
    {
        public long? FreeMemoryInKiloBytes { get; set; }

        public double? PagesPerSecond { get; set; }
    }

    public sealed class MemoryAvailability
    {
        public double? Memory0To256MbInPct { get; set; }
        public double? Memory256To512MbInPct { get; set; }
        public double? Memory512To768MbInPct { get; set; }
        public double? Memory768To1024MbInPct { get; set; }
        public double? Memory1024To1280MbInPct { get; set; }
        public double? Memory1280To1536MbInPct { get; set; }
        public double? Memory1536To1792MbInPct { get; set; }
        public double? Memory1792To2048MbInPct { get; set; }
        public double? Memory2048To2304MbInPct { get; set; }
        public double? Memory2304To2560MbInPct { get; set; }
        public double? Memory2560To2816MbInPct { get; set; }
        public double? Memory2816To3072MbInPct { get; set; }
        public double? MemoryGT3072MbInPct { get; set; }
    }

    public sealed class MemoryAnalysis
    {
        public double? PagesPerSecondInPct { get; set; }

        public MemoryAvailability Available { get; set; }
    }

    public sealed class BatteryStaticData
    {
        public string Name { get; set; }

        public string Manufacturer { get; set; }

        public DateTime? ManufactureDate { get; set; }

        public long? SerialNumber { get; set; }

        public int? FullChargeCapacityInmAh { get; set; }

        public int? DesignCapacityInmAh { get; set; }

        public string Chemistry { get; set; }
    }

    public sealed class BatterySessionAnalysis
    {
        public double? HoursOn { get; set; }

        public double? HoursOnAc { get; set; }

        public double? HoursOnBattery { get; set; }
    }

    public sealed class ProcessorUsageAnalysis
    {
        public double? Usage0InPct { get; set; }
        public double? Usage1To20InPct { get; set; }
        public double? Usage21To40InPct { get; set; }
        public double? Usage41To60InPct { get; set; }
        public double? Usage61To80InPct { get; set; }
        public double? Usage81To100InPct { get; set; }
        public double? C0StatePercentageAverage { get; set; }
        public double? C1StatePercentageAverage { get; set; }
        public double? C2StatePercentageAverage { get; set; }
        public double? C3StatePercentageAverage { get; set; }
    }

    public sealed class Statistics
    {
        public double? Minimum { get; set; }

        public double? Maximum { get; set; }

        public double? Average { get; set; }
    }

    public sealed class LogicalProcessorAnalysis
    {
        public string Name { get; set; }

        public double? AverageCpuUsed { get; set; }

        public Statistics UsageStatistics { get; set; }
    }

    public sealed class CpuAnalysis
    {
        public ProcessorUsageAnalysis TotalPhysicalProcessor { get; set; }

        public double? Throttle0InPct { get; set; }
        public double? Throttle1To25InPct { get; set; }
        public double? Throttle26To50InPct { get; set; }
        public double? Throttle51To75InPct { get; set; }
        public double? Throttle76To100InPct { get; set; }

        public List<LogicalProcessorAnalysis> LogicalProcessors { get; set; }
    }

    public sealed class ProcessorDynamicInfo
    {
        public double? PercentProcessorTime { get; set; }
    }

    public sealed class CpuDynamicData
    {
        public List<ProcessorDynamicInfo> Processors { get; set; } = new List<ProcessorDynamicInfo>();
    }

    public sealed class CpuThermalData
    {
        public int? PackageTemperatureInCelsius { get; set; }

        public int? MaximumJunctionTemperatureInCelsius { get; set; }
    }

    public enum ThermalLocation
    {
        Cpu = 0,
    }

    public sealed class ThermalInfo
    {
        public ThermalLocation Location { get; set; }

        public double? TemperatureInCelsius { get; set; }
    }

    public sealed class ProcessorQueueLength
    {
        public double Length0InPct { get; set; }
        public double Length1InPct { get; set; }
        public double Length2InPct { get; set; }
        public double Length3InPct { get; set; }
        public double Length4InPct { get; set; }
        public double Length5InPct { get; set; }
        public double Length6To10InPct { get; set; }
        public double Length11To20InPct { get; set; }
        public double LengthGT20InPct { get; set; }
    }

    public sealed class ThreadCountAnalysis
    {
        public Statistics Statistics { get; set; }
    }

    public sealed class OsSystemPerfAnalysis
    {
        public ProcessorQueueLength PQL { get; set; }

        public ThreadCountAnalysis ThreadCount { get; set; }
    }

    public sealed class PhysicalDiskStaticInfo
    {
        public string Name { get; set; }

        public string MakeModel { get; set; }

        public long? Size { get; set; }
    }

    public sealed class PhysicalDiskDynamicInfo
    {
        public double? ReadTimePercentage { get; set; }

        public double? WriteTimePercentage { get; set; }
    }

    public sealed class PhysicalDiskAnalysis
    {
        public double? TotalByteReadInMB { get; set; }

        public double? TotalByteWriteInMB { get; set; }

        public double? ReadTimePercentageAvg { get; set; }

        public double? WriteTimePercentageAvg { get; set; }

        public double? IdleTimePercentageAvg { get; set; }
    }

    public sealed class SmartAttribute
    {
        public long? RawValue { get; set; }
    }

    public sealed class SmartDynamicInfo
    {
        public SmartAttribute Temperature { get; set; }
    }

    public sealed class NvmeHealthInfo
    {
        public double? CompositeTemperature { get; set; }
    }

    public sealed class SmartNvmeInfo
    {
        public NvmeHealthInfo HealthInfo { get; set; }
    }

    public sealed class NvidiaGraphicDynamicInfo
    {
        public double? GpuUtilization { get; set; }

        public double? MemUtilization { get; set; }

        public double? FanSpeedPercent { get; set; }

        public double? TemperatureCelsius { get; set; }
    }

    public sealed class AmdGraphicDynamicInfo
    {
        public double? Usage { get; set; }

        public double? FanPercentage { get; set; }

        public double? Temperature { get; set; }
    }

    public sealed class ProcessInformation
    {
        public uint? ProcessId { get; set; }

        public double? ProcessorTimeInSeconds { get; set; }

        public double? SamplingIntervalInSeconds { get; set; }
    }

    public sealed class ProcessInformationSet
    {
        public List<ProcessInformation> ProcessInfoList { get; set; } = new List<ProcessInformation>();
    }

    /// <summary>
    /// A BIOS alert, which DTP hands to its subscribers as it comes. EventType names it: a
    /// BiosAlert.PrivacyStatusAlertType member, "AlsStatusChange_Bright|Normal|Dark" (ambient
    /// light), "StatusChange.&lt;code&gt;".
    /// </summary>
    public sealed class BiosAlertMessage
    {
        public string EventType { get; set; }
    }
}
