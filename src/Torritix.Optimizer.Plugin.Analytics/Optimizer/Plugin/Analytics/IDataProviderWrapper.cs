/*
 * Declares the analytics plugin's contracts. Report enums and a completion delegate describe
 * analysis runs, and interfaces wrap perf counter collection, system information, the data vault
 * COM objects, report management and toast display. Implementations such as Toaster can then be
 * swapped behind them.
 */
namespace Torritix.Optimizer.Plugin.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Torritix.Enterprise.Client.Framework.Contract.Analytics;

    public enum ReportType
    {
        Workload = 0,

        System = 1,
    }

    /// <summary>
    /// Each member is a distinct bit, so filters combine with bitwise OR; for example, Thermal |
    /// Fan gives 0x06. No member equals zero, so an empty filter has no named value.
    /// </summary>
    [Flags]
    public enum ReportFilter
    {
        Battery = 0x01,
        Thermal = 0x02,
        Fan = 0x04,
        Processor = 0x08,
        Memory = 0x10,
        Network = 0x20,
        Storage = 0x40,
    }

    public enum ReportProgressBarToastAction
    {
        StopWorkloadAnalysis = 0,
        StopSystemAnalysis = 1,
    }

    /// <summary>
    /// Carries the report type that finished and an exception object for that run.
    /// </summary>
    public delegate void AnalysisFinished(ReportType t, Exception e);

    internal enum CacheLevel : ushort
    {
        Level1 = 3,
        Level2 = 4,
        Level3 = 5,
    }

    public interface IPerfCounterWrapper
    {
        int StartCollectPerformanceCounter(uint timeout);

        int StopCollectPerformanceCounter();

        /// <summary>
        /// All four workload containers are passed by ref, so the implementation can fill or
        /// replace the caller's instances.
        /// </summary>
        void GetPerformanceData(ref CpuWorkload cpuWorkload, ref DiskWorkload diskWorkload, ref MemoryWorkload memoryWorkload, ref GpuWorkload gpuWorkload);

        /// <summary>
        /// Keeps the keys of the given counter map and turns each counter array into an array of
        /// process name strings.
        /// </summary>
        SortedDictionary<double, string[]> PerformanceUtilizationToProcessNames(SortedDictionary<double, PerformanceCounter[]> performanceUtilizations);
    }

    public interface ISysInfo
    {
        string GetSystemName();

        string GetServiceTag();

        string GetProcessorName();

        string GetMemoryInformation();

        string GetGraphicsInformation();

        string GetDisplayName();

        string GetDiskInformation();

        string GetNetworkAdapterName();

        void GetCacheInformation(out uint l1CacheSize, out uint l2CacheSize, out uint l3CacheSize);

        void GetProcessorInformation(out string name, out int socketCount, out int coreCount, out bool hyperThreadingEnabled, out int logicalProcessorCount);
    }

    /// <summary>
    /// GetPeriodicInstance hands back the IDDVPeriodic2 COM interface for reading records. The two
    /// performance mode methods take the same client name string that IDDVConfig2 uses.
    /// </summary>
    public interface IDdvComWrapper
    {
        string GetInstallationFolder();

        DataVault.CollectorAPI.IDDVPeriodic2 GetPeriodicInstance();

        void TurnOnPerformanceMode(string clientName);

        void TurnOffPerformanceMode(string clientName);
    }

    public interface IDataProviderWrapper
    {
        event AnalysisFinished AnalysisFinishedEvent;

        void EnableTracing(ReportType type);

        /// <summary>
        /// Returns a Task, so callers can await the stop. pauseDdvProcess defaults to false when it
        /// is omitted.
        /// </summary>
        Task DisableTracing(ReportType type, bool pauseDdvProcess = false);

        string GetWorkloadReport(Action callback);

        void DeleteWorkloadReport();

        bool IsWorkloadProcessing();

        bool IsSystemProcessing();

        List<SystemReport> GetSystemReports();

        void DeleteSystemReports();

        bool IsInstalled();

        bool IsInitialized();

        void ResetWorkloadAnalysisState();
    }

    /// <summary>
    /// Internal so toast display stays inside the plugin; Toaster is the implementation in this
    /// code.
    /// </summary>
    internal interface IToaster
    {
        void SendReportCompleteToast(string friendlyName, string titleId, string buttonId, Torritix.Enterprise.Client.Framework.Contract.Toast.GenericToastAction action);

        void WithdrawReportCompleteToast(string friendlyName);

        void SendProgressBarToastOrUpdate(string friendlyName, string title, string buttonId, double progressValue, bool isUpdate);
    }
}
