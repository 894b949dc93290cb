/*
 * Runs two kinds of timed background analysis on top of a data-collection service that is reached
 * through `_DdvComWrapper`. A workload run waits out a configured number of hours while
 * performance counters collect data. `GetWorkloadReport` later merges the service's periodic
 * records from that window into an XML report. A system run repeatedly launches the signed
 * `ddvSummaryGen.exe` to write one XML summary per report period, and records each summary in a
 * JSON list held in settings. Both runs share a reference-counted performance mode (static
 * `_DdvConsumers` under `_Lock`), and each raises `AnalysisFinishedEvent` when its task ends.
 * `EnableTracing` starts a run, and `DisableTracing` stops either run or pauses the system run so
 * it can later resume from the persisted report count.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.Logger;
using Torritix.DataVault.CollectorAPI;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Microsoft.Win32;
using Microsoft.VisualBasic.Devices;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.FrameworkCore;
using Torritix.Enterprise.Client.Framework.Contract.Analytics;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;

namespace Torritix.Optimizer.Plugin.Analytics
{
    internal class DdvWrapper : IDataProviderWrapper
    {
        /// <summary>
        /// Passed to both `TurnOnPerformanceMode` and `TurnOffPerformanceMode` on the COM wrapper,
        /// so the same client name is used to claim and release the mode.
        /// </summary>
        private const string CLIENT_NAME = "TorritixOptimizer";

        private static readonly string _AnalyticsFolder = ApplicationData.GetLocalPathName("Analytics");
        private static readonly string _SystemDataFolder = System.IO.Path.Combine(_AnalyticsFolder, "SystemData");
        private static readonly string _WorkloadDataFolder = System.IO.Path.Combine(_AnalyticsFolder, "WorkloadData");
        /// <summary>
        /// While this file exists, `GetWorkloadReport` returns its path without rebuilding
        /// anything; `DeleteWorkloadReport` removes it so the next request rebuilds it from
        /// records.
        /// </summary>
        private static readonly string _WorkloadReportPath = System.IO.Path.Combine(_WorkloadDataFolder, "WorkloadReport.xml");

        /// <summary>
        /// Guards only `_DdvConsumers`, which the caller thread and both worker tasks can change at
        /// the same time.
        /// </summary>
        private static readonly object _Lock = new object();
        private static readonly ILog _Log = LogManager.GetLogger(typeof(DdvWrapper));
        /// <summary>
        /// Lazy, so the native performance counter wrapper is created on the first use of
        /// `_PerfCounter`.
        /// </summary>
        private static readonly Lazy<IPerfCounterWrapper> _PerfCounterInstance = new Lazy<IPerfCounterWrapper>(() => new PerfCounterWrapperNativeMethods());
        private static readonly IDdvComWrapper _DdvComWrapper = DdvComWrapper.Instance;
        /// <summary>
        /// Backs the singleton `Instance`; the constructor is private, so every caller shares one
        /// set of task and token fields.
        /// </summary>
        private static readonly Lazy<IDataProviderWrapper> _Instance = new Lazy<IDataProviderWrapper>(() => new DdvWrapper());
        /// <summary>
        /// Number of runs currently holding performance mode. The COM mode is switched on only on
        /// the 0 to 1 step and off only on the 1 to 0 step.
        /// </summary>
        private static int _DdvConsumers = 0;

        //Workload related
        private CancellationTokenSource _WorkloadCancellationTokenSource = null;
        /// <summary>
        /// Null when no workload run was started or after a stop; `IsWorkloadProcessing` treats
        /// null as not running.
        /// </summary>
        private Task _WorkloadTask = null;

        //System related
        private CancellationTokenSource _SystemCancellationTokenSource = null;
        /// <summary>
        /// Cancelled by `PauseSystemDdvProcessing`, while `_SystemCancellationTokenSource` is
        /// cancelled by a stop. The worker receives only the linked composite token and checks this
        /// source to tell a pause from a stop.
        /// </summary>
        private CancellationTokenSource _SystemPauseTokenSource = null;
        /// <summary>
        /// Linked to the pause and stop sources, so it cancels when either of them is cancelled.
        /// </summary>
        private CancellationTokenSource _SystemCompositeTokenSource = null;
        private Task _SystemTask = null;

        /// <summary>
        /// `null == false` is false, so a missing task counts as not running, and a task that is
        /// finished, faulted or cancelled also counts as not running.
        /// </summary>
        public bool IsWorkloadProcessing()
        {
            return _WorkloadTask?.IsCompleted == false;
        }

        /// <summary>
        /// Same rule as `IsWorkloadProcessing`: true only while a system task exists and has not
        /// completed.
        /// </summary>
        public bool IsSystemProcessing()
        {

            return _SystemTask?.IsCompleted == false;
        }

        private static IPerfCounterWrapper _PerfCounter => _PerfCounterInstance.Value;

        /// <summary>
        /// Persisted as a JSON string in settings. Every get deserializes a new list, so a change
        /// to the returned list is kept only when the list is assigned back, as `GenerateReport`
        /// and `EnableTracing` do. An empty string reads as an empty list, and assigning null
        /// stores an empty string.
        /// </summary>
        private static List<SystemReport> GeneratedSystemReports
        {
            get => (string)Settings.SystemAnalysis.GeneratedSystemReportsJson.Value !=
                   string.Empty
                ? Json.Deserialize<List<SystemReport>>((string)Settings.SystemAnalysis.GeneratedSystemReportsJson.Value)
                : new List<SystemReport>();
            set => Settings.SystemAnalysis.GeneratedSystemReportsJson.Value =
                value != null ? Json.Serialize(value) : string.Empty;
        }

        /// <summary>
        /// Raised with a null second argument by the `ContinueWith` continuations in
        /// `EnableTracing` and by `ResetWorkloadAnalysisState`.
        /// </summary>
        public event AnalysisFinished AnalysisFinishedEvent;
        
        [ExcludeFromCodeCoverage]
        public static IDataProviderWrapper Instance => _Instance.Value;

        private readonly Toaster _toaster = new Toaster();

        private DdvWrapper()
        {

        }

        /// <summary>
        /// The `UnmanagedDllReference` is constructed and disposed at once, only for its checks. An
        /// `AuthenticationException` is logged as fatal and rethrown, so callers abort before
        /// launching the executable. Any other exception passes through without being logged here.
        /// </summary>
        private static void ValidateTorritixSigned(string path)
        {
            try
            {
                using (new UnmanagedDllReference(path)) { }
            }
            catch (AuthenticationException ex)
            {
                _Log.Fatal($"DdvWrapper: No valid signature found on {path}", ex);
                throw;
            }
        }

        /// <summary>
        /// Launches the summary generator for one time window, blocks until it exits, and records
        /// the window in `GeneratedSystemReports` only if the output file then exists. The exit
        /// code is not read, so success is judged only by the file being present.
        /// </summary>
        private void GenerateReport(
            DateTime start,
            DateTime end,
            string summaryFileName,
            ReportFilter filter
            )
        {
            // The installation folder is fetched again on every call, and the signature is checked
            // before each launch, so a failed check throws before any process starts.
            var exePath = System.IO.Path.Combine(_DdvComWrapper.GetInstallationFolder(), "ddvSummaryGen.exe");
            ValidateTorritixSigned(exePath);

            var arguments = new StringBuilder();
            // Each time is written as `hh:mm:ss MM/dd/yyyy` with zero padding. For example, hour
            // 9, minute 5 and second 0 become `09:05:00`. The arguments are the start time, the
            // end time and the output file name, separated by spaces.
            arguments
                .AppendFormat("{0:D2}:{1:D2}:{2:D2} {3:D2}/{4:D2}/{5:D4} ", start.Hour, start.Minute, start.Second, start.Month, start.Day, start.Year)
                .AppendFormat("{0:D2}:{1:D2}:{2:D2} {3:D2}/{4:D2}/{5:D4} ", end.Hour, end.Minute, end.Second, end.Month, end.Day, end.Year)
                .Append(summaryFileName)
                .Append(' ');

            // `Enum.GetValues` lists every named member of `ReportFilter`. A member gets `-d Name`
            // when none of its bits are set in `filter`, so the flags that are set are the ones
            // left enabled, and every other member is passed as an exclusion.
            foreach(ReportFilter f in Enum.GetValues(filter.GetType())) { 

                if((filter&f)==0)
                {
                    arguments.AppendFormat("-d {0} ", f.ToString());
                }
            }

            // Started directly rather than through the shell, with a hidden window.
            var startInfo = new ProcessStartInfo()
            {
                Arguments = arguments.ToString(),
                FileName = exePath,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            var process = new Process
            {
                StartInfo = startInfo
            };

            process.Start();
            // Blocks the calling thread, which is normally the system worker task, for as long as
            // the generator runs. Cancelling the token does not interrupt this wait.
            process.WaitForExit();

            if (System.IO.File.Exists(summaryFileName))
            {
                // A read-modify-write of the JSON setting; the new entry is saved only by the
                // assignment two lines down.
                var generatedSystemReports = GeneratedSystemReports;
                generatedSystemReports.Add(new SystemReport { FilePath = summaryFileName, StartTime = start, EndTime = end});
                GeneratedSystemReports = generatedSystemReports;
                _Log.Info($"Generate report successfully with arguments {arguments.ToString()} ");
            }
            else
            {
                // Nothing is recorded and no exception is thrown, so the system worker still
                // counts this period as generated.
                _Log.Error($"{summaryFileName} fail to generate.");
            }
        }

        /// <summary>
        /// Starts the requested run only if one of that type is not already running; a repeat call
        /// while running does nothing.
        /// </summary>
        public void EnableTracing(ReportType type)
        {
            switch (type)
            {
                case ReportType.Workload:
                    if (!IsWorkloadProcessing())
                    {
                        // A new token source for each run, because `StopWorkloadDdvProcessing`
                        // disposes the previous one.
                        _WorkloadCancellationTokenSource = new CancellationTokenSource();
                        _WorkloadTask = WorkloadDdvProcessing(_WorkloadCancellationTokenSource.Token);
                        // `ContinueWith` runs however the task ends (completion, stop or fault),
                        // so listeners are told every time a workload run ends.
                        _WorkloadTask.ContinueWith(_ => { AnalysisFinishedEvent?.Invoke(type, null); });
                    }
                    break;
                case ReportType.System:
                    if (!IsSystemProcessing())
                    {
                        // The signature is checked on the caller's thread before any state is
                        // changed, so an `AuthenticationException` reaches the caller and no task
                        // is started.
                        var exePath = System.IO.Path.Combine(_DdvComWrapper.GetInstallationFolder(), "ddvSummaryGen.exe");
                        ValidateTorritixSigned(exePath);

                        // A failure to create the folder is logged and rethrown, and no task is
                        // started.
                        if (!Directory.Exists(_SystemDataFolder))
                        {
                            try
                            {
                                Directory.CreateDirectory(_SystemDataFolder);
                            }
                            catch
                            {
                                _Log.Error("Failed to create system data folder.");
                                throw;
                            }
                        }

                        // A stored count of zero means a fresh run rather than a resume after a
                        // pause, so any earlier summary list is cleared. A nonzero count keeps the
                        // list, and the resumed run appends to it.
                        var generatedReportCount = Settings.SystemAnalysis.GeneratedReportCount.Value;
                        var generatedSystemReports = GeneratedSystemReports;
                        if (generatedSystemReports.Count > 0 && (uint)generatedReportCount == 0)
                        {
                            generatedSystemReports.Clear();
                            GeneratedSystemReports = generatedSystemReports;
                        }

                        // New pause and stop sources on every start, because the pause and stop
                        // paths each dispose their own source and the composite.
                        _SystemPauseTokenSource = new CancellationTokenSource();
                        _SystemCancellationTokenSource = new CancellationTokenSource();
                        _SystemCompositeTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_SystemPauseTokenSource.Token, _SystemCancellationTokenSource.Token);
                        _SystemTask = SystemDdvProcessing(_SystemCompositeTokenSource.Token);
                        // Fires after a pause as well as after a stop or a finished run, since the
                        // pause path also ends the task.
                        _SystemTask.ContinueWith(_ => { AnalysisFinishedEvent?.Invoke(type, null); });
                    }
                    break;
            }
        }

        /// <summary>
        /// `pauseDdvProcess` applies only to the system run; a workload run is always stopped.
        /// </summary>
        public async Task DisableTracing(ReportType type, bool pauseDdvProcess)
        {
            if (type == ReportType.Workload)
            {
                await StopWorkloadDdvProcessing();
            }

            if (type == ReportType.System)
            {
                if (!pauseDdvProcess)
                {
                    await StopSystemDdvProcessing();
                }
                else
                {
                    await PauseSystemDdvProcessing();
                }
            }
        }

        /// <summary>
        /// Marks the workload as ended now, swaps the progress toast for the completion toast, and
        /// sends "Cancelled" telemetry. It also stops the counters, releases one performance-mode
        /// reference and raises the event. It does not cancel or clear `_WorkloadTask` or its token
        /// source.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void ResetWorkloadAnalysisState()
        {
            Settings.WorkloadAnalysis.EndTime.Value = DateTime.Now;
            _toaster.WithdrawReportCompleteToast("AnalysisWorkloadProgressing");
            _toaster.SendReportCompleteToast("AnalysisWorkloadComplete", "Toast_AnalysisWorkloadComplete_Title", "Toast_AnalysisWorkloadComplete_Button", GenericToastAction.Workload);
            Plugin<Analytics>.Instance.CommandRouter?.Get<ITelemetry>()
                ?.Send(new TelemetryReportGeneratedEvent("Workload", (uint)Settings.WorkloadAnalysis.Duration.Value, 1, "Cancelled"));
            _PerfCounter.StopCollectPerformanceCounter();
            TurnOffPerformanceMode();
            AnalysisFinishedEvent?.Invoke(ReportType.Workload, null);
        }

        /// <summary>
        /// Does nothing unless a workload task is running.
        /// </summary>
        private async Task StopWorkloadDdvProcessing()
        {
            if (!IsWorkloadProcessing())
            {
                return;
            }

            // Performance mode is released before cancelling. The worker releases it only when its
            // token is not cancelled, so each run releases exactly one reference.
            TurnOffPerformanceMode();
            try
            {
                _WorkloadCancellationTokenSource.Cancel();
                // The worker ends with `ThrowIfCancellationRequested`, so this await rethrows an
                // `OperationCanceledException`, which is caught below. Any other exception
                // propagates after the `finally` block runs.
                await _WorkloadTask;
            }
            catch (OperationCanceledException)
            {
                _Log.Debug("Workload analysis is cancelled");
            }
            finally
            {
                _PerfCounter.StopCollectPerformanceCounter();
                _WorkloadTask.Dispose();
                _WorkloadTask = null;
            }

            _WorkloadCancellationTokenSource.Dispose();
            _WorkloadCancellationTokenSource = null;
        }

        /// <summary>
        /// Does nothing unless a system task is running. On a stop that is not a pause, the worker
        /// writes a final partial summary ending now before it exits.
        /// </summary>
        private async Task StopSystemDdvProcessing()
        {
            if (!IsSystemProcessing())
            {
                return;
            }

            // Released before cancelling, for the same reason as in `StopWorkloadDdvProcessing`:
            // the worker skips its own release once the token is cancelled.
            TurnOffPerformanceMode();
            try
            {
                _SystemCancellationTokenSource.Cancel();
                await _SystemTask;
            }
            catch (OperationCanceledException)
            {
                _Log.Debug("System analysis is cancelled");
            }
            finally
            {
                _SystemTask.Dispose();
                _SystemTask = null;
            }

            // Only the stop source and the composite are disposed here. The pause source stays in
            // place, still readable, until the next `EnableTracing` replaces it.
            _SystemCancellationTokenSource.Dispose();
            _SystemCancellationTokenSource = null;
            _SystemCompositeTokenSource.Dispose();
            _SystemCompositeTokenSource = null;
        }

        /// <summary>
        /// Ends the system task without writing a partial summary. The stored
        /// `GeneratedReportCount` and `ReportCount` are left as they are, so a later
        /// `EnableTracing` resumes at the next period.
        /// </summary>
        public async Task PauseSystemDdvProcessing()
        {
            if (!IsSystemProcessing())
            {
                return;
            }

            TurnOffPerformanceMode();
            try
            {
                // The worker reads `_SystemPauseTokenSource.Token` after cancellation, so this
                // source is disposed only after the await, once the worker has finished.
                _SystemPauseTokenSource.Cancel();
                await _SystemTask;
            }
            catch (OperationCanceledException)
            {
                _Log.Info("System analysis is paused");
            }
            finally
            {
                _SystemTask.Dispose();
                _SystemTask = null;
            }

            _SystemPauseTokenSource.Dispose();
            _SystemPauseTokenSource = null;
            _SystemCompositeTokenSource.Dispose();
            _SystemCompositeTokenSource = null;
        }

        [ExcludeFromCodeCoverage]
        public string GetWorkloadReport(Action callback)
        {
            if (System.IO.File.Exists(_WorkloadReportPath))
            {
                return _WorkloadReportPath;
            }

            var cpuWorkload = new CpuWorkload();
            var diskWorkload = new DiskWorkload();
            var memoryWorkload = new MemoryWorkload();
            var gpuWorkload = new GpuWorkload();

            // Passed by ref, so the counter wrapper can fill or replace each workload object
            // before the periodic records are merged in. Their per-process utilization data is
            // used later by `GenerateWorkloadReport`.
            _PerfCounter.GetPerformanceData(ref cpuWorkload, ref diskWorkload, ref memoryWorkload, ref gpuWorkload);

            var sysInfo = new SysInfo();
            // Only the physical processor count is kept; it sets how many per-processor Intel
            // performance readings are taken for each record.
            sysInfo.GetProcessorInformation(out var _, out var _, out var _, out var _, out var physicalProcessorCount);

            // The window is inclusive at both ends; records timed outside it are skipped but still
            // advanced past.
            var startTime = (DateTime)Settings.WorkloadAnalysis.StartTime.Value;
            var endTime = (DateTime)Settings.WorkloadAnalysis.EndTime.Value;

            try
            {
                var recordExisted = true;
                // If the service returns no periodic instance, no records are merged and the
                // report is built from counter data alone.
                var ddvPeriodic2 = _DdvComWrapper.GetPeriodicInstance();
                if (ddvPeriodic2 != null)
                {
                    // A cursor over the records. It reads the first record here and the next one
                    // at the end of each pass, and an exception from `GetNextRecord` is the only
                    // end-of-data signal. An exception from `GetFirstRecord` goes to the outer
                    // catch.
                    ddvPeriodic2.GetFirstRecord(out var type, out var time);
                    while (recordExisted)
                    {
                        // The record time is a Windows file time, converted to local time to
                        // compare with the local start and end settings.
                        var dateTime = DateTime.FromFileTime(time);
                        if (dateTime >= startTime && dateTime <= endTime)
                        {
                            // Seconds since the workload start. Every series below uses this
                            // divided by 60 as its key. For example, a record 90 seconds in is
                            // stored at key 1.5.
                            var deltaTime = (dateTime - startTime).TotalSeconds;
                            // Shared out targets that several cases reuse; each case reads them
                            // only right after its own call fills them.
                            int adjustedTemperature, adjustedSpeedC;

                            switch (type)
                            {
                                // Network, fan and LCD records are not used in the workload
                                // report.
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_NET_DATA:
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_FAN_RPM:
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_LCD_DATA:
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_CPU_DATA:
                                    try
                                    {
                                        // Only the fifth output, the utilization, is used. The
                                        // first record for a given minute key wins and later
                                        // duplicates are dropped, as in every case below.
                                        ddvPeriodic2.GetCpuData(out _, out _, out _, out _, out var cpuUtilization, out _);
                                        var timestamp = (deltaTime) / 60;
                                        if (!cpuWorkload.Utilizations.ContainsKey(timestamp))
                                        {
                                            cpuWorkload.Utilizations.Add(timestamp, cpuUtilization);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_CPU_DATA}", e);
                                    }
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_THERMISTOR_TEMPERATURE:
                                    try
                                    {
                                        // A temperature is stored only when the first output is
                                        // zero, and only if no temperature was stored yet for that
                                        // key.
                                        ddvPeriodic2.GetThermTemperature(out adjustedSpeedC, out adjustedTemperature);
                                        var timestamp = (deltaTime) / 60;
                                        if (adjustedSpeedC == 0 && !cpuWorkload.Temperatures.ContainsKey(timestamp))
                                        {
                                            cpuWorkload.Temperatures.Add(timestamp, adjustedTemperature);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_THERMISTOR_TEMPERATURE}", e);
                                    }
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_INTEL_PERF_DATA:
                                    // For an AMD processor no boost series is collected, and
                                    // `GenerateWorkloadReport` then omits the Boost series because
                                    // `Turbos` stays empty.
                                    if (IsAMDCpu())
                                    {
                                        break;
                                    }

                                    try
                                    {
                                        var speeds = new List<float>();
                                        // One ratio per physical processor, scaled by 100 and
                                        // averaged. For example, ratios 0.8 and 1.2 become 80 and
                                        // 120, giving 100. With zero processors, `DefaultIfEmpty`
                                        // gives 0.
                                        for (uint j = 0; j < physicalProcessorCount; ++j)
                                        {
                                            ddvPeriodic2.GetIntelPerfData(j, out _, out var adjustedRatio);
                                            speeds.Add(adjustedRatio * 100);
                                        }

                                        var timestamp = (deltaTime) / 60;
                                        if (!cpuWorkload.Turbos.ContainsKey(timestamp))
                                        {
                                            cpuWorkload.Turbos.Add(timestamp, speeds.DefaultIfEmpty().Average());
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_INTEL_PERF_DATA}", e);
                                    }
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_DISK_DATA:
                                    try
                                    {
                                        // Only the read-time and write-time percentages are used,
                                        // each capped at 100 by `ProcessDiskReadWriteData`; the
                                        // other outputs fill shared targets that are not read
                                        // here.
                                        ddvPeriodic2.GetDiskData(out adjustedSpeedC, out _,
                                            out _, out var percentDiskReadTime, out var percentDiskWriteTime,
                                            out adjustedTemperature);

                                        var timestamp = (deltaTime) / 60;
                                        if (!diskWorkload.Reads.ContainsKey(timestamp))
                                        {
                                            diskWorkload.Reads.Add(timestamp, ProcessDiskReadWriteData(percentDiskReadTime));
                                        }
                                        if (!diskWorkload.Writes.ContainsKey(timestamp))
                                        {
                                            diskWorkload.Writes.Add(timestamp, ProcessDiskReadWriteData(percentDiskWriteTime));
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_DISK_DATA}", e);
                                    }
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_DISK_TEMPERATURE:
                                    try
                                    {
                                        // Only the second output, the temperature, is stored for
                                        // this key.
                                        ddvPeriodic2.GetDiskTemperature(out adjustedSpeedC, out adjustedTemperature);
                                        var timestamp = (deltaTime) / 60;
                                        if (!diskWorkload.Temperatures.ContainsKey(timestamp))
                                        {
                                            diskWorkload.Temperatures.Add(timestamp, adjustedTemperature);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_DISK_TEMPERATURE}", e);
                                    }
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_MEMORY_DATA:
                                    try
                                    {

                                        // Free memory is turned into a used percentage by
                                        // `ProcessMemoryDataFunction`, and pages per second are
                                        // capped at 120. For example, 250 is stored as 120.
                                        ddvPeriodic2.GetMemoryData(out var adjustPagesPerSec, out var freeMemory, out _);

                                        var timestamp = (deltaTime) / 60;
                                        if (!memoryWorkload.Utilizations.ContainsKey(timestamp))
                                        {
                                            memoryWorkload.Utilizations.Add(timestamp, ProcessMemoryDataFunction(freeMemory));
                                        }
                                        if (!memoryWorkload.PagePerSeconds.ContainsKey(timestamp))
                                        {
                                            memoryWorkload.PagePerSeconds.Add(timestamp, adjustPagesPerSec > 120 ? 120 : adjustPagesPerSec);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_MEMORY_DATA}", e);
                                    }
                                    break;
                                case PERIODIC_RECORD_TYPE.PERIODIC_RECORD_GRAPHICS_PERF_DATA:
                                {
                                    // Declared outside the `try` so the catch can tell whether the
                                    // failure was on the first adapter.
                                    uint adapterIndex = 0;
                                    var gpuTotalUtilizations = new List<double>();
                                    var gpuDedicateds = new List<double>();
                                    var gpuTemperatures = new List<double>();
                                    var gpuFanSpeeds = new List<double>();
                                    try
                                    {
                                        // Queries up to 64 adapter indexes. An output of
                                        // `uint.MaxValue` means that value is absent and is
                                        // skipped. The loop normally ends when the call throws for
                                        // an index past the last adapter.
                                        for (adapterIndex = 0; adapterIndex < 64; ++adapterIndex)
                                        {
                                            ddvPeriodic2.GetGraphicsPerfData(adapterIndex, out _, out var adjustedUtilization, out var adjustedDedicated, out _, out _, out var adjustedSpeed, out var adjustedGpuTemperature);
                                            if (adjustedUtilization != uint.MaxValue)
                                            {
                                                gpuTotalUtilizations.Add(adjustedUtilization);
                                            }
                                            if (adjustedDedicated != uint.MaxValue)
                                            {
                                                gpuDedicateds.Add(adjustedDedicated);
                                            }
                                            if (adjustedGpuTemperature != uint.MaxValue)
                                            {
                                                gpuTemperatures.Add(adjustedGpuTemperature);
                                            }
                                            if (adjustedSpeed != uint.MaxValue)
                                            {
                                                gpuFanSpeeds.Add(adjustedSpeed);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Only a failure on adapter 0 is logged; a failure on a
                                        // later index is treated as the end of the adapter list.
                                        if (adapterIndex == 0)
                                        {
                                            _Log.Error($"{nameof(GetWorkloadReport)}: Periodic Record Type: {PERIODIC_RECORD_TYPE.PERIODIC_RECORD_GRAPHICS_PERF_DATA}", e);
                                        }
                                    }
                                    // Entries are added even when no adapter reported a value, and
                                    // `DefaultIfEmpty` turns such an empty list into 0.
                                    var timestamp = (deltaTime) / 60;
                                    if (!gpuWorkload.Utilizations.ContainsKey(timestamp))
                                    {
                                        gpuWorkload.Utilizations.Add(timestamp, gpuTotalUtilizations.DefaultIfEmpty().Average());
                                    }
                                    if (!gpuWorkload.Memories.ContainsKey(timestamp))
                                    {
                                        gpuWorkload.Memories.Add(timestamp, gpuDedicateds.DefaultIfEmpty().Average());
                                    }
                                    if (!gpuWorkload.Temperatures.ContainsKey(timestamp))
                                    {
                                        gpuWorkload.Temperatures.Add(timestamp, gpuTemperatures.DefaultIfEmpty().Average());
                                    }
                                    if (!gpuWorkload.FanSpeeds.ContainsKey(timestamp))
                                    {
                                        gpuWorkload.FanSpeeds.Add(timestamp, gpuFanSpeeds.DefaultIfEmpty().Average());
                                    }
                                }
                                    break;
                            }
                        }

                        try
                        {
                            // Called for every record, including skipped and failed ones, so one
                            // bad record does not stop the walk.
                            ddvPeriodic2.GetNextRecord(out type, out time);
                        }
                        catch
                        {
                            _Log.Info($"{nameof(GetWorkloadReport)}: No more periodic data");
                            recordExisted = false;
                        }
                    }
                }

                if (ddvPeriodic2 != null)
                {
                    // Releases the COM reference after the walk; this runs only when the code
                    // above did not throw.
                    Marshal.ReleaseComObject(ddvPeriodic2);
                }
            }
            catch (Exception e)
            {
                _Log.Error($"{nameof(GetWorkloadReport)}: Unexpected error", e);
            }

            // Caps a disk busy percentage at 100; for example, 130 becomes 100.
            double ProcessDiskReadWriteData(double data)
            {
                return data > 100 ? 100 : data;
            }

            // Total physical memory is converted from bytes to units of 1024 × 1024 with integer
            // division, and the returned value is the used share of it in percent. For example, a
            // total of 16384 and `data` of 4096 give 12288 used, which is 75.
            double ProcessMemoryDataFunction(ulong data)
            {
                var totalMemory = (new ComputerInfo().TotalPhysicalMemory / 1024 / 1024);
                double currMemory = totalMemory - data;
                return (100 * currMemory / totalMemory);
            }

            // Any earlier record errors are only logged, so a report is written from whatever data
            // was gathered.
            if (!GenerateWorkloadReport(cpuWorkload, diskWorkload, memoryWorkload, gpuWorkload))
            {
                return string.Empty;
            }

            return _WorkloadReportPath;
        }

        /// <summary>
        /// Removes the cached report so the next `GetWorkloadReport` rebuilds it.
        /// </summary>
        public void DeleteWorkloadReport()
        {
            if (System.IO.File.Exists(_WorkloadReportPath))
            {
                System.IO.File.Delete(_WorkloadReportPath);
            }
        }

        /// <summary>
        /// Returns a new deserialized copy; changes to it are not saved.
        /// </summary>
        public List<SystemReport> GetSystemReports()
        {
            return GeneratedSystemReports;
        }

        /// <summary>
        /// Deletes the files in the summary folder but does not clear the `GeneratedSystemReports`
        /// list in settings. The first failure stops the remaining deletions and is logged as a
        /// warning.
        /// </summary>
        public void DeleteSystemReports()
        {
            if (Directory.Exists(_SystemDataFolder))
            {
                try
                {
                    Array.ForEach(Directory.GetFiles(_SystemDataFolder), System.IO.File.Delete);
                }
                catch
                {
                    _Log.Warn("Failed to get system reports, skip deleting old system reports.");
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private bool GenerateWorkloadReport(CpuWorkload cpuWorkload, DiskWorkload diskWorkload, MemoryWorkload memoryWorkload, GpuWorkload gpuWorkload)
        {
            var wa = new WorkloadAnalysis();
            var workload = new Workload
            {
                Type = WorkloadType.CPU,
                MaxUtilization = cpuWorkload.Utilizations.Values.DefaultIfEmpty().Max(),
                AvgUtilization = cpuWorkload.Utilizations.Values.DefaultIfEmpty().Average()
            };

            workload.AddSeries(SeriesType.Usage, cpuWorkload.Utilizations, _PerfCounter.PerformanceUtilizationToProcessNames(cpuWorkload.PerformanceUtilizations));
            workload.AddSeries(SeriesType.Temperature, cpuWorkload.Temperatures);

            // The Boost series is added only when boost data exists, which is never the case on
            // AMD processors.
            if (cpuWorkload.Turbos.Count > 0)
            {
                workload.AddSeries(SeriesType.Boost, cpuWorkload.Turbos);
            }

            wa.Workloads.Add(workload);

            workload = new Workload
            {
                Type = WorkloadType.MEMORY,
                MaxUtilization = memoryWorkload.Utilizations.Values.DefaultIfEmpty().Max(),
                AvgUtilization = memoryWorkload.Utilizations.Values.DefaultIfEmpty().Average()
            };

            workload.AddSeries(SeriesType.Usage, memoryWorkload.Utilizations, _PerfCounter.PerformanceUtilizationToProcessNames(memoryWorkload.PerformanceUtilizations));
            workload.AddSeries(SeriesType.PagePerSecond, memoryWorkload.PagePerSeconds);

            wa.Workloads.Add(workload);

            // GPU maximum is the larger of the utilization and VRAM maxima; the average is the
            // mean of the two averages. For example, averages of 40 and 20 give 30.
            workload = new Workload
            {
                Type = WorkloadType.GPU,
                MaxUtilization = Math.Max(gpuWorkload.Utilizations.Values.DefaultIfEmpty().Max(), gpuWorkload.Memories.Values.DefaultIfEmpty().Max()),
                AvgUtilization = (gpuWorkload.Utilizations.Values.DefaultIfEmpty().Average() + gpuWorkload.Memories.Values.DefaultIfEmpty().Average()) / 2
            };
            
            workload.AddSeries(SeriesType.Usage, gpuWorkload.Utilizations, _PerfCounter.PerformanceUtilizationToProcessNames(gpuWorkload.PerformanceUtilizations));
            workload.AddSeries(SeriesType.VRAM, gpuWorkload.Memories, _PerfCounter.PerformanceUtilizationToProcessNames(gpuWorkload.PerformanceMemoryUtilizations));
            workload.AddSeries(SeriesType.Temperature, gpuWorkload.Temperatures);
            workload.AddSeries(SeriesType.FanSpeed, gpuWorkload.FanSpeeds);

            wa.Workloads.Add(workload);

            // Storage combines reads and writes the same way as the GPU workload: the larger
            // maximum, and the mean of the two averages.
            workload = new Workload
            {
                Type = WorkloadType.STORAGE,
                MaxUtilization = Math.Max(diskWorkload.Reads.Values.DefaultIfEmpty().Max(), diskWorkload.Writes.Values.DefaultIfEmpty().Max()),
                AvgUtilization = (diskWorkload.Reads.Values.DefaultIfEmpty().Average() + diskWorkload.Writes.Values.DefaultIfEmpty().Average()) / 2
            };

            workload.AddSeries(SeriesType.Read, diskWorkload.Reads, _PerfCounter.PerformanceUtilizationToProcessNames(diskWorkload.PerformanceReadUtilizations));
            workload.AddSeries(SeriesType.Write, diskWorkload.Writes, _PerfCounter.PerformanceUtilizationToProcessNames(diskWorkload.PerformanceWriteUtilizations));
            workload.AddSeries(SeriesType.Temperature, diskWorkload.Temperatures);

            wa.Workloads.Add(workload);

            return wa.Serialize(_WorkloadReportPath);
        }

        /// <summary>
        /// Queries WMI for three named services and returns true only when all three are found. Any
        /// query failure is logged and returns false.
        /// </summary>
        public bool IsInstalled()
        {
            try
            {
                using var mos = new ManagementObjectSearcher("Select Name From Win32_Service Where (Name = 'DDVDataCollector' or Name = 'DDVRulesProcessor' or Name = 'DDVCollectorSvcApi')");
                return mos.Get().Count == 3;
            }
            catch(Exception e) 
            {
                _Log.Error("IsInstalled: Failed to get is installed", e);
                return false;
            }
        }
        
        [ExcludeFromCodeCoverage]
        public bool IsInitialized()
        {
            // The `Name` of the opened key is its full path, to which the value name is appended
            // for the framework's `Registry.GetValue`. The default of false applies when the value
            // cannot be read.
            var registryPath = Registry.LocalMachine.OpenSubKey("Software",false)?.OpenSubKey("Torritix Inc.")?.OpenSubKey("TorritixDataVault")?.Name;

            if (!(bool)Torritix.Obviria.FrameworkCore.Storage.Registry.GetValue(registryPath + "\\SummaryCreatedAtStart", false))
            {
                return false;
            }

            // `DateTime.MinValue` marks a process that is not running. Absence has to be checked
            // separately, because `Now - MinValue` is huge and would pass the five-minute test.
            var ddvCollectorStartTime = GetProcessStartTime("DDVCollectorSvcApi");
            var ddvDataCollectorStartTime = GetProcessStartTime("DDVDataCollector");
            var ddvRulesProcessorStartTime = GetProcessStartTime("DDVRulesProcessor");

            var bothProcessExisted = ddvCollectorStartTime != DateTime.MinValue
                                     && ddvDataCollectorStartTime != DateTime.MinValue
                                     && ddvRulesProcessorStartTime != DateTime.MinValue;

            var fiveMinutes = new TimeSpan(0, 5, 0);

            var processesRunningLongTime = DateTime.Now - ddvCollectorStartTime > fiveMinutes
                                           && DateTime.Now - ddvDataCollectorStartTime > fiveMinutes
                                           && DateTime.Now - ddvRulesProcessorStartTime > fiveMinutes;

            return bothProcessExisted && processesRunningLongTime;
        }

        /// <summary>
        /// Reference-counted claim on performance mode: only the first consumer calls the COM
        /// wrapper. If that call throws, the count stays at 0.
        /// </summary>
        private static void TurnOnPerformanceMode()
        {
            lock (_Lock)
            {
                if (_DdvConsumers > 0)
                {
                    ++_DdvConsumers;
                }
                else
                {
                    _DdvComWrapper.TurnOnPerformanceMode(CLIENT_NAME);
                    _DdvConsumers = 1;
                }
            }
        }

        /// <summary>
        /// Extra releases at a count of zero are ignored, so the count never goes below zero. The
        /// COM mode is switched off only when the last consumer releases it.
        /// </summary>
        private static void TurnOffPerformanceMode()
        {
            lock (_Lock)
            {
                if (_DdvConsumers == 0)
                {
                    return;
                }

                if (_DdvConsumers > 1)
                {
                    --_DdvConsumers;
                }
                else
                {
                    _DdvComWrapper.TurnOffPerformanceMode(CLIENT_NAME);
                    _DdvConsumers = 0;
                }
            }
        }

        /// <summary>
        /// Settings are read on the caller's thread, and performance mode is claimed before the
        /// task is queued. A stop that comes before the task starts can therefore still release it;
        /// if the token is already cancelled, `Task.Run` never runs the action.
        /// </summary>
        private Task WorkloadDdvProcessing(CancellationToken token)
        {
            var duration = (uint)Settings.WorkloadAnalysis.Duration.Value;
            var startTime = (DateTime)Settings.WorkloadAnalysis.StartTime.Value;

            TurnOnPerformanceMode();

            return Task.Run(() => WorkloadDdvProcessingAction(duration, startTime, token), token);
        }

        /// <summary>
        /// Waits in steps of up to one minute until the stored start plus `duration` hours, or
        /// until cancellation, which wakes the wait handle early. Because the start comes from
        /// settings, a run started 30 minutes earlier with a duration of 2 waits about 90 more
        /// minutes.
        /// </summary>
        private void WorkloadDdvProcessingAction(uint duration, DateTime startTime, CancellationToken token)
        {
            _toaster.WithdrawReportCompleteToast("AnalysisWorkloadComplete");
            var timeSpan = new TimeSpan((int)duration, 0, 0);
            _PerfCounter.StartCollectPerformanceCounter(duration);

            while (!token.IsCancellationRequested && DateTime.Now < startTime + timeSpan)
            {
                token.WaitHandle.WaitOne(60000);
            }

            // The end time is capped at the planned end, because the last one-minute wait can
            // overshoot it; on cancellation it is the current time.
            Settings.WorkloadAnalysis.EndTime.Value = new DateTime(Math.Min((startTime + timeSpan).Ticks, DateTime.Now.Ticks), DateTimeKind.Local);
            _toaster.WithdrawReportCompleteToast("AnalysisWorkloadProgressing");
            _toaster.SendReportCompleteToast("AnalysisWorkloadComplete", "Toast_AnalysisWorkloadComplete_Title", "Toast_AnalysisWorkloadComplete_Button", GenericToastAction.Workload);
            Plugin<Analytics>.Instance.CommandRouter?.Get<ITelemetry>()
                ?.Send(new TelemetryReportGeneratedEvent("Workload", duration, 1, token.IsCancellationRequested?"Cancelled":"Completed"));

            // Counters and performance mode are released here only on natural completion; on a
            // stop, `StopWorkloadDdvProcessing` releases both.
            if (!token.IsCancellationRequested)
            {
                _Log.Info($"Workload analysis is completed with a duration of {((DateTime)Settings.WorkloadAnalysis.EndTime.Value - (DateTime)Settings.WorkloadAnalysis.StartTime.Value).TotalHours:F2} hours");
                _PerfCounter.StopCollectPerformanceCounter();
                TurnOffPerformanceMode();
            }
            else
            {
                _Log.Info($"Workload analysis is cancelled with a duration of {((DateTime)Settings.WorkloadAnalysis.EndTime.Value - (DateTime)Settings.WorkloadAnalysis.StartTime.Value).TotalHours:F2} hours");
            }

            // Ends the task as cancelled when the token fired, which is why
            // `StopWorkloadDdvProcessing` catches `OperationCanceledException`.
            token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Same pattern as `WorkloadDdvProcessing`: performance mode is claimed before the task is
        /// queued with the composite token.
        /// </summary>
        private Task SystemDdvProcessing(CancellationToken token)
        {
            TurnOnPerformanceMode();

            return Task.Run(() => SystemDdvProcessingAction(token), token);
        }

        private void SystemDdvProcessingAction(CancellationToken token)
        {
            // On a resume, the stored generated count shifts the first window forward. For
            // example, a frequency of 4, a count of 6 and 2 already generated give a remaining
            // count of 4 and a first window starting 8 hours after the stored start.
            // `maximumDuration` then lies 24 hours after that window start, since it uses the full
            // count.
            var reportCount = (uint)Settings.SystemAnalysis.ReportCount.Value;
            var startIndex = Settings.SystemAnalysis.GeneratedReportCount.Value;
            // Signed, so a GeneratedReportCount at or above ReportCount gives zero or less instead
            // of wrapping.
            var remainCount = (long)reportCount - (uint)startIndex;
            var reportFrequency = (uint)Settings.SystemAnalysis.ReportFrequency.Value;
            var adjustedStartTime = (DateTime)Settings.SystemAnalysis.StartTime.Value + new TimeSpan((int)(reportFrequency * (uint)startIndex), 0, 0);
            // Each window covers `ReportFrequency` hours.
            var timeSpan = new TimeSpan((int)reportFrequency, 0, 0);
            var maximumDuration = adjustedStartTime + new TimeSpan((int)(reportFrequency * reportCount), 0, 0);

            _toaster.WithdrawReportCompleteToast("SystemAnalysisComplete");
            // Before `maximumDuration` each pass waits up to a minute; after it, passes run
            // without waiting so the remaining windows are produced at once.
            while (!token.IsCancellationRequested)
            {
                if (DateTime.Now < maximumDuration)
                {
                    token.WaitHandle.WaitOne(60000);
                }

                // On cancellation the current window ends now, giving a partial summary; otherwise
                // it ends one period after its start.
                var endOfReport = token.IsCancellationRequested ? DateTime.Now : adjustedStartTime + timeSpan;

                if (DateTime.Now >= endOfReport || token.IsCancellationRequested)
                {
                    // A pause writes no summary, so the unfinished window is redone after a
                    // resume. A stop or the normal end writes one.
                    if (!_SystemPauseTokenSource.Token.IsCancellationRequested)
                    {
                        // The file name comes from the window start, so each period gets its own
                        // summary file.
                        var summaryFileName = System.IO.Path.Combine(_SystemDataFolder, $"summary_{adjustedStartTime:MMddyyyyHHmmss}.xml");
                        try
                        {
                            GenerateReport(adjustedStartTime, endOfReport, summaryFileName, GetReportFilter());
                            // The next window starts where this one ended, and the count is saved
                            // at once so a pause resumes from it.
                            adjustedStartTime = endOfReport;
                            ++Settings.SystemAnalysis.GeneratedReportCount.Value;
                        }
                        catch
                        {
                            // A failure to generate a summary resets the stored system settings
                            // and ends the run through the stop source. This does not count as a
                            // pause. Performance mode is released here, unless a stop or pause
                            // already released it.
                            Plugin<Analytics>.Instance.ResetSystemSettings();
                            if (!token.IsCancellationRequested)
                            {
                                TurnOffPerformanceMode();
                            }
                            _SystemCancellationTokenSource.Cancel();
                        }
                    }

                    // A stop or pause has already released performance mode before cancelling,
                    // so the worker releases it only when the count runs out.
                    if (--remainCount <= 0 || token.IsCancellationRequested)
                    {
                        if (!token.IsCancellationRequested)
                        {
                            TurnOffPerformanceMode();
                        }
                        break;
                    }
                }
            }

            // Completion bookkeeping runs only if at least one summary exists in total, including
            // those from before a pause.
            if ((uint)Settings.SystemAnalysis.GeneratedReportCount.Value > 0)
            {
                // Capped at `maximumDuration`, because passes can finish after it.
                Settings.SystemAnalysis.EndTime.Value = new DateTime(Math.Min(maximumDuration.Ticks, DateTime.Now.Ticks), DateTimeKind.Local);
                _toaster.WithdrawReportCompleteToast("SystemAnalysisProgressing");
                _toaster.SendReportCompleteToast("SystemAnalysisComplete", "Toast_AnalysisSystemComplete_Title", "Toast_AnalysisSystemComplete_Button", GenericToastAction.System);

                if (!_SystemPauseTokenSource.Token.IsCancellationRequested)
                {
                    _Log.Info($"System analysis completed and generated {Settings.SystemAnalysis.GeneratedReportCount.Value} reports with a duration of {((DateTime)Settings.SystemAnalysis.EndTime.Value - (DateTime)Settings.SystemAnalysis.StartTime.Value).TotalHours:F2} hours");
                    // After a normal end or a stop, the total is overwritten with the number
                    // actually generated. After a pause it is kept so the resumed run knows how
                    // many remain.
                    Settings.SystemAnalysis.ReportCount.Value = Settings.SystemAnalysis.GeneratedReportCount.Value;
                }
                else
                {
                    _Log.Info($"System analysis cancelled and generated {Settings.SystemAnalysis.GeneratedReportCount.Value} reports with a duration of {((DateTime)Settings.SystemAnalysis.EndTime.Value - (DateTime)Settings.SystemAnalysis.StartTime.Value).TotalHours:F2} hours");
                }
            }
            // Telemetry reports the configured frequency and count, not the number of summaries
            // generated.
            Plugin<Analytics>.Instance.CommandRouter?.Get<ITelemetry>()
                ?.Send(new TelemetryReportGeneratedEvent("System", reportFrequency, reportCount, token.IsCancellationRequested?"Cancelled":"Completed"));

            // Ends the task as cancelled after a stop, a pause or a generation failure, so the
            // awaiting stop or pause method catches `OperationCanceledException`.
            token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The stored category number is cast to the flags enum. Its set bits are the categories
        /// kept; every other named member is excluded with `-d` in `GenerateReport`.
        /// </summary>
        private ReportFilter GetReportFilter()
        {
            return (ReportFilter)(int)Settings.SystemAnalysis.Category.Value;
        }

        [ExcludeFromCodeCoverage]
        private DateTime GetProcessStartTime(string processName)
        {
            var process = System.Diagnostics.Process.GetProcessesByName(processName);
            return process.Length != 0
                ? process[0].StartTime
                : DateTime.MinValue;
        }

        [ExcludeFromCodeCoverage]
        private bool IsAMDCpu()
        {
            return ((string)Torritix.Obviria.FrameworkCore.Storage.Registry.GetValue(
                @"HKLM\SYSTEM\CurrentControlSet\Control\Session Manager\Environment" +
                "\\" + "PROCESSOR_IDENTIFIER", string.Empty)).Contains("AMD64");
        }
    }
}
