using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;

namespace Torritix.Enterprise.Client.Framework.Contract.Analytics
{
    /// <summary>
    /// Workload analysis (one run over some hours) and system analysis (reports at a frequency).
    /// </summary>
    public interface IAnalytics : IContract
    {
        DataProviderStatus GetDataProviderStatus();

        void StartWorkloadAnalysis(uint duration);

        void StopWorkloadAnalysis();

        bool IsWorkloadAnalysisRunning();

        void StartSystemAnalysis(uint frequency, uint reportCount);

        void StopSystemAnalysis();

        bool IsSystemAnalysisRunning();

        ProcessorInformation GetAllProcessorInformation();

        SystemInformation GetSystemInformation();

        string GetWorkloadReport();

        List<SystemReport> GetSystemReports();

        WorkloadAnalysisInfo GetWorkloadAnalysisInfo();

        SystemAnalysisInfo GetSystemAnalysisInfo();
    }

    public enum DataProviderStatus
    {
        NotInstalled = 0,
        Initializing,
        Ready,
    }

    public sealed class ProcessorInformation
    {
        public string Name { get; set; }

        public int SocketCount { get; set; }

        public int CoreCount { get; set; }

        public bool HyperThreadingEnabled { get; set; }

        public int LogicalProcessorCount { get; set; }

        public uint L1CacheSize { get; set; }

        public uint L2CacheSize { get; set; }

        public uint L3CacheSize { get; set; }
    }


    /// <summary>
    /// A system analysis report file and the time it covers.
    /// </summary>
    public sealed class SystemReport
    {
        public string FilePath { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }

    public sealed class WorkloadAnalysisInfo
    {
        public uint Duration { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public WorkloadAnalysisInfo(uint duration, DateTime startTime, DateTime endTime)
        {
            Duration = duration;
            StartTime = startTime;
            EndTime = endTime;
        }
    }

    public sealed class SystemAnalysisInfo
    {
        public uint ReportFrequency { get; }

        public uint ReportCount { get; }

        public uint GeneratedReportCount { get; }

        public DateTime StartTime { get; }

        public DateTime EndTime { get; }

        public SystemAnalysisInfo(uint reportFrequency, uint reportCount, uint generatedReportCount, DateTime startTime, DateTime endTime)
        {
            ReportFrequency = reportFrequency;
            ReportCount = reportCount;
            GeneratedReportCount = generatedReportCount;
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
