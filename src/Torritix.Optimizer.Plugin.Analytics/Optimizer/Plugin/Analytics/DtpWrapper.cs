/*
 * Runs the two analysis modes, workload and system, on top of DTP report requests, and raises
 * AnalysisFinishedEvent when each run ends. EnableTracing starts a run. The workload path requests
 * one report, collects performance counters and waits on a background task until the configured
 * end. The system path waits for DTP to be ready and then writes one XML summary file per
 * frequency interval. Each run has a cancellation source, a worker task and an ending
 * continuation; the Is*Processing checks read the ending task, and DisableTracing cancels the run
 * and awaits it. Progress is kept in Settings (times, generated count, report list JSON), so a
 * paused system run can resume where it stopped.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.FrameworkCore.Serialization;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Analytics;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace Torritix.Optimizer.Plugin.Analytics
{
    /// <summary>
    /// DTP <see cref="IDataProviderWrapper"/>
    /// </summary>
    internal class DtpWrapper : IDataProviderWrapper
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DtpWrapper));

        /// <summary>
        /// All output lives under the local Analytics folder: the system summaries in SystemData,
        /// and the single workload report file in WorkloadData.
        /// </summary>
        private static readonly string AnalyticsFolder = ApplicationData.GetLocalPathName("Analytics");
        private static readonly string SystemDataFolder = Path.Combine(AnalyticsFolder, "SystemData");
        private static readonly string WorkloadDataFolder = Path.Combine(AnalyticsFolder, "WorkloadData");
        private static readonly string WorkloadReportPath = Path.Combine(WorkloadDataFolder, "WorkloadReport.xml");

        private readonly IPerfCounterWrapper perfCounter;
        private readonly IToaster toaster;

        /// <summary>
        /// Invoked on the first use of DtpAdapter, and again only if it returned null.
        /// </summary>
        private readonly Func<IDtpAdapter> dtpAdapterFactory;
        private IDtpAdapter _dtpAdapter;

        /// <summary>
        /// systemCTSource is linked to systemPauseCTSource. Cancelling the pause source also
        /// cancels the run token, but cancelling systemCTSource alone leaves the pause source
        /// untouched; the catch block in StartSystemTracing uses this to tell a pause from a stop.
        /// </summary>
        private CancellationTokenSource workloadCTSource;
        private CancellationTokenSource systemCTSource;
        private CancellationTokenSource systemPauseCTSource;
        /// <summary>
        /// The ending continuations, not the worker tasks, are what the Is*Processing checks and
        /// DisableTracing wait on.
        /// </summary>
        private Task workloadTask;
        private Task<Exception> systemTask;
        private Task workloadEndingTask;
        private Task<Exception> systemEndingTask;
        /// <summary>
        /// Set while GetWorkloadReport builds the report file in the background, so
        /// IsWorkloadProcessing reports busy during that time.
        /// </summary>
        private bool isGeneratingWorkloadReport;
        private DtpReports _dtpReports;

        /// <summary>
        /// Creates the wrapper.
        /// </summary>
        public DtpWrapper(Func<IDtpAdapter> adapterFactory, IPerfCounterWrapper counter, IToaster toast)
        {
            dtpAdapterFactory = adapterFactory;
            perfCounter = counter;
            toaster = toast;
        }

        /// <summary>
        /// Gets dtp adapter.
        /// </summary>
        private IDtpAdapter DtpAdapter
        {
            get
            {
                if (_dtpAdapter == null)
                {
                    _dtpAdapter = dtpAdapterFactory();
                }

                return _dtpAdapter;
            }
        }

        /// <summary>
        /// Created on first use around the adapter, then reused for every report request.
        /// </summary>
        private DtpReports DtpReports
        {
            get
            {
                if (_dtpReports == null)
                {
                    _dtpReports = new DtpReports(DtpAdapter);
                }

                return _dtpReports;
            }
        }

        /// <summary>
        /// Gets or sets generated system analytic report list
        /// </summary>
        private static List<SystemReport> GeneratedSystemReports
        {
            // The list is stored as JSON in settings, and an empty string means no reports. Each
            // get deserializes a new list, so a caller that changes it must assign it back for the
            // change to persist.
            get
            {
                if (Settings.SystemAnalysis.GeneratedSystemReportsJson.Value != string.Empty)
                {
                    return Json.Deserialize<List<SystemReport>>(Settings.SystemAnalysis.GeneratedSystemReportsJson.Value);
                }

                return new List<SystemReport>();
            }

            set
            {
                // Null is stored as the empty string, which the getter reads back as an empty
                // list.
                Settings.SystemAnalysis.GeneratedSystemReportsJson.Value = value != null ? Json.Serialize(value) : string.Empty;
            }
        }


        /// <summary>
        /// Polls DTP readiness until the absolute deadline passes or cancellation is requested.
        /// Returns true only when IsDtpReady succeeds in time, and returns false at once if DTP
        /// reports it is not installed.
        /// </summary>
        private async Task<bool> WaitDtpReadyAsync(DateTime timeout, CancellationToken ct)
        {
            if (DtpAdapter?.IsDtpInstalled() == false)
            {
                return false;
            }

            DateTime waitStart = DateTime.Now;
            while (DateTime.Now < timeout && !ct.IsCancellationRequested)
            {
                if (DtpAdapter.IsDtpReady())
                {
                    return true;
                }

                // Polls every 5 seconds during the first minute of waiting, then once a minute.
                // For example, after 70 seconds of waiting the next delay is 1 minute.
                TimeSpan interval = TimeSpan.FromSeconds(5);
                if (DateTime.Now - waitStart > TimeSpan.FromMinutes(1))
                {
                    interval = TimeSpan.FromMinutes(1);
                }

                try
                {
                    log.Info($"Wait DTP ready for {interval}");
                    await Task.Delay(interval, ct);
                }
                catch (Exception exception)
                {
                    if (exception is OperationCanceledException)
                    {
                        log.Debug("Wait DTP ready is cancelled");
                    }
                    else
                    {
                        log.Error("Unexpected excetion on wait dtp ready", exception);
                    }

                    // Both cancellation and any other delay failure end the wait as not ready.
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the smaller span, clamped at zero, so a deadline that has already passed gives a
        /// zero delay instead of a negative one, which Task.Delay rejects. For example, 1 minute
        /// and 30 seconds gives 30 seconds, and 1 minute and -5 seconds gives zero.
        /// </summary>
        private TimeSpan Min(TimeSpan t1, TimeSpan t2)
        {
            var min = t1 < t2 ? t1 : t2;
            return min >= TimeSpan.Zero ? min : TimeSpan.Zero;
        }

        /// <summary>
        /// Runs after the workload task whether it completed, faulted or was cancelled. It replaces
        /// the progress toast with the completion toast, stops counter collection, records the end
        /// time and releases the task and its token source.
        /// </summary>
        private void OnWorkloadTracingFinished(DateTime expectedEnd, uint duration, bool isCancelled)
        {
            toaster.WithdrawReportCompleteToast("AnalysisWorkloadProgressing");
            toaster.SendReportCompleteToast("AnalysisWorkloadComplete", "Toast_AnalysisWorkloadComplete_Title",
                "Toast_AnalysisWorkloadComplete_Button", GenericToastAction.OpenWorkloadAnalysis);
            perfCounter.StopCollectPerformanceCounter();
            // The end is the earlier of the planned end and now, so a run cancelled early records
            // the time of cancellation rather than the planned end.
            DateTime end = new DateTime(Math.Min(expectedEnd.Ticks, DateTime.Now.Ticks), DateTimeKind.Local);
            Settings.WorkloadAnalysis.EndTime.Value = end;
            string cancelled = isCancelled ? "Cancelled" : "Completed";
            Plugin<Analytics>.Instance.CommandRouter?.Get<ITelemetry>()?.Send(
                new TelemetryReportGeneratedEvent("Workload", duration, 1, cancelled));
            log.Info($"Workload analysis is {cancelled} with a duration of {(Settings.WorkloadAnalysis.EndTime.Value - Settings.WorkloadAnalysis.StartTime.Value).TotalHours:F2} hours");
            // Clearing these fields lets the next StartWorkloadTracing create fresh ones.
            workloadTask?.Dispose();
            workloadTask = null;
            workloadCTSource?.Dispose();
            workloadCTSource = null;
        }

        #region public methods of IDataProviderWrapper

        /// <summary>
        /// Ignored while a run or a report build is in progress. The window starts at the saved
        /// StartTime, not at now, and lasts Duration hours. If the DTP request fails,
        /// AnalysisFinishedEvent is raised with an exception and no task is started.
        /// </summary>
        private void StartWorkloadTracing()
        {
            if (IsWorkloadProcessing())
            {
                return;
            }
            toaster.WithdrawReportCompleteToast("AnalysisWorkloadComplete");

            uint duration = (uint)Settings.WorkloadAnalysis.Duration.Value;
            DateTime start = Settings.WorkloadAnalysis.StartTime.Value;
            TimeSpan dtpDuration = TimeSpan.FromHours(duration);
            log.Info($"Start workload tracing with duration {dtpDuration}");
            bool success = DtpReports.RequestWorkloadReport(dtpDuration);
            if (!success)
            {
                AnalysisFinishedEvent?.Invoke(ReportType.Workload, new Exception("Request workload report failed"));
                return;
            }
            perfCounter.StartCollectPerformanceCounter(duration);
            workloadCTSource = new CancellationTokenSource();
            workloadTask = Task.Run(async () =>
            {
                // The loop only waits out the window; the report data is read later, when
                // GetWorkloadReport builds the file.
                DateTime end = start + dtpDuration;
                int logCounter = 0;
                while (DateTime.Now < end)
                {
                    if ((logCounter++) % 10 == 0)
                    {
                        log.Debug($"[~{Thread.CurrentThread.ManagedThreadId}] Waiting workload report from {DateTime.Now} to {end}...");
                    }

                    // Cancelling workloadCTSource makes this delay throw, which ends the task as
                    // cancelled.
                    await Task.Delay(Min(TimeSpan.FromMinutes(1), end - DateTime.Now), workloadCTSource.Token); // check every minute
                }
            });
            // The cancel flag is read when the continuation runs, before OnWorkloadTracingFinished
            // disposes and nulls workloadCTSource, because arguments are evaluated before the
            // call. With default options, ContinueWith runs for any outcome of the task.
            workloadEndingTask = workloadTask.ContinueWith(_ => OnWorkloadTracingFinished(start + dtpDuration, duration, workloadCTSource.IsCancellationRequested));
            // Raised only after the finish handler has updated the settings, so listeners see the
            // recorded end time.
            workloadEndingTask.ContinueWith(_ =>
            {
                AnalysisFinishedEvent?.Invoke(ReportType.Workload, null);
            });
        }

        /// <summary>
        /// The finish step for the system run. It returns ex unchanged so the next continuation can
        /// pass it to AnalysisFinishedEvent.
        /// </summary>
        private Exception OnSystemTracingFinished(DateTime expectedEnd, uint frequency, uint demandCount, bool isCancelled, Exception ex)
        {
            // The end time and the completion toast are set only when at least one report file was
            // written.
            if ((uint)Settings.SystemAnalysis.GeneratedReportCount.Value > 0)
            {
                DateTime end = new DateTime(Math.Min(expectedEnd.Ticks, DateTime.Now.Ticks), DateTimeKind.Local);
                Settings.SystemAnalysis.EndTime.Value = end;
                toaster.WithdrawReportCompleteToast("SystemAnalysisProgressing");
                toaster.SendReportCompleteToast("SystemAnalysisComplete", "Toast_AnalysisSystemComplete_Title",
                    "Toast_AnalysisSystemComplete_Button", GenericToastAction.OpenSystemAnalysis);
            }

            string cancelled = isCancelled ? "Cancelled" : "Completed";
            Plugin<Analytics>.Instance.CommandRouter?.Get<ITelemetry>()?.Send(
                new TelemetryReportGeneratedEvent("System", frequency, demandCount, cancelled));
            log.Info($"System analysis {cancelled} and generated {Settings.SystemAnalysis.GeneratedReportCount.Value} reports with a duration of {(Settings.SystemAnalysis.EndTime.Value - Settings.SystemAnalysis.StartTime.Value).TotalHours:F2} hours");
            // These are disposed and nulled so that the next StartSystemTracing creates new
            // sources and a new task.
            systemTask.Dispose();
            systemTask = null;
            systemCTSource.Dispose();
            systemCTSource = null;
            systemPauseCTSource.Dispose();
            systemPauseCTSource = null;
            return ex;
        }

        /// <summary>
        /// Ignored while a system run is in progress. Throws if the SystemData folder cannot be
        /// created.
        /// </summary>
        private void StartSystemTracing()
        {
            if (IsSystemProcessing())
            {
                return;
            }

            if (!Directory.Exists(SystemDataFolder))
            {
                try
                {
                    Directory.CreateDirectory(SystemDataFolder);
                }
                catch
                {
                    log.Error("Failed to create system data folder.");
                    throw;
                }
            }

            ConfigValue<uint> resumeGeneratedCount = Settings.SystemAnalysis.GeneratedReportCount.Value;
            List<SystemReport> generatedReports = GeneratedSystemReports;
            // A generated count of zero means a fresh run, so the report list stored from an
            // earlier run is cleared. A nonzero count means a resumed run, which keeps its list.
            if (generatedReports.Count > 0 && (uint)resumeGeneratedCount == 0)
            {
                generatedReports.Clear();
                GeneratedSystemReports = generatedReports;
            }

            uint frequency = (uint)Settings.SystemAnalysis.ReportFrequency.Value;
            uint demandCount = (uint)Settings.SystemAnalysis.ReportCount.Value;
            uint generatedCount = (uint)Settings.SystemAnalysis.GeneratedReportCount.Value;
            // Only the reports still owed are scheduled. For example, frequency 4, demand 6 and
            // generated 2 give 4 remaining reports over 16 hours, starting 8 hours after the saved
            // StartTime.
            uint remainCount = demandCount - generatedCount;
            TimeSpan duration = TimeSpan.FromHours(frequency * remainCount);

            DateTime start = Settings.SystemAnalysis.StartTime.Value + TimeSpan.FromHours(frequency * generatedCount);
            DateTime end = start + duration;
            log.Info($"Start system tracing until {end} to generate {remainCount} reports with frequency {frequency}");
            toaster.WithdrawReportCompleteToast("SystemAnalysisComplete");

            // The pause source must exist before the linked source can be created from its token.
            systemPauseCTSource = new CancellationTokenSource();
            systemCTSource = CancellationTokenSource.CreateLinkedTokenSource(systemPauseCTSource.Token);
            // Returns null on success or on cancel, and an exception describing the failure
            // otherwise. Passing the token to Task.Run means a cancel before the task starts ends
            // it as Canceled without running the body.
            systemTask = Task.Run<Exception>(async () =>
            {
                try
                {
                    // The planned end of the whole run also serves as the deadline for DTP to
                    // become ready.
                    if (!await WaitDtpReadyAsync(end, systemCTSource.Token))
                    {
                        return new Exception((systemCTSource.IsCancellationRequested ? "Cancel" : "Timeout") + " on waiting for DTP to be ready, abort system report");
                    }

                    log.Info($"DTP is ready, requesting for system report");
                    // The DTP request covers the time left until the planned end.
                    if (!DtpReports.RequestSystemReport(end - DateTime.Now))
                    {
                        return new Exception("Request system report failed");
                    }

                    DateTime last = start;
                    while (DateTime.Now < end && !systemCTSource.IsCancellationRequested)
                    {
                        // Due times step forward from the window start. For example, start 08:00
                        // with frequency 4 makes reports due at 12:00, 16:00 and so on; a due time
                        // that has already passed gives an immediate report.
                        DateTime next = last + TimeSpan.FromHours(frequency);
                        TimeSpan interval = next > DateTime.Now ? next - DateTime.Now : TimeSpan.Zero;
                        log.Info($"Next system report will be generated after {interval}");
                        int logCounter = 0;
                        while (DateTime.Now < next)
                        {
                            if ((logCounter++) % 10 == 0)
                            {
                                log.Debug($"[~{Thread.CurrentThread.ManagedThreadId}] Waiting system report from {DateTime.Now} to {next}...");
                            }

                            await Task.Delay(Min(TimeSpan.FromMinutes(1), next - DateTime.Now), systemCTSource.Token); // check every minute
                        }
                        // GenerateSystemReportFile derives its own window from the saved generated
                        // count rather than from next, and increments that count on success.
                        if (!GenerateSystemReportFile())
                        {
                            // Cancelling here makes the ending continuation see the run as
                            // cancelled.
                            systemCTSource.Cancel();
                            return new Exception("Fail to generate system report, abort system tracing procedure");
                        }
                        last = next;
                    }
                }
                catch (Exception exception)
                {
                    // Cancelling the run token alone is a stop. The partial current interval is
                    // written as one more report, and the demanded count is cut to the generated
                    // count so the run counts as complete. A pause also cancels the pause source,
                    // so both steps are skipped and the saved count lets the next start resume.
                    if (exception is OperationCanceledException)
                    {
                        if (!systemPauseCTSource.IsCancellationRequested)
                        {
                            GenerateSystemReportFile();
                            Settings.SystemAnalysis.ReportCount.Value = Settings.SystemAnalysis.GeneratedReportCount.Value;
                        }
                    }
                    else
                    {
                        return exception;
                    }
                }

                return null;
            }, systemCTSource.Token);

            systemEndingTask = systemTask.ContinueWith(t =>
            {
                // Reading t.Result only when no cancel was requested also avoids the exception
                // that Result throws for a task that ended as Canceled.
                bool isCancelled = systemCTSource.IsCancellationRequested;
                return OnSystemTracingFinished(end, frequency, demandCount, isCancelled, isCancelled ? null : t.Result); // there may be remain reports, so not report failure for cancel task
            });
            // Raised after OnSystemTracingFinished, with null for success or cancel and the
            // failure exception otherwise.
            systemEndingTask.ContinueWith(t =>
            {
                AnalysisFinishedEvent?.Invoke(ReportType.System, t.Result);
            });

        }

        /// <summary>
        /// Writes one summary file for the interval that follows the reports already generated,
        /// then records it. Returns false, with the count unchanged, if DTP returns no data or
        /// saving fails.
        /// </summary>
        private bool GenerateSystemReportFile()
        {
            uint frequency = (uint)Settings.SystemAnalysis.ReportFrequency.Value;
            uint generated = (uint)Settings.SystemAnalysis.GeneratedReportCount.Value;
            // For example, StartTime 08:00, frequency 4 and 2 generated reports give the window
            // 16:00 to 20:00. If it is 18:30 now, the window is cut to 18:30, as happens on a
            // stop.
            DateTime StartTime = Settings.SystemAnalysis.StartTime.Value + TimeSpan.FromHours(frequency * generated);
            DateTime EndTime = StartTime + TimeSpan.FromHours(frequency);
            EndTime = DateTime.Now < EndTime ? DateTime.Now : EndTime;
            log.Info($"Generate system report from {StartTime} to {EndTime}");

            // file name is derived from the start time
            string reportPath = Path.Combine(SystemDataFolder, $"summary_{StartTime:MMddyyyyHHmmss}.xml");
            try
            {
                XmlDocument systemData = DtpReports.GetSystemData(StartTime, EndTime);
                if (systemData == null)
                {
                    return false;
                }

                // The data is serialized through an invariant-culture StringWriter without an XML
                // declaration, then written in one call, which replaces any file with the same
                // name.
                using (var sw = new StringWriter(CultureInfo.InvariantCulture))
                {
                    var settings = new XmlWriterSettings
                    { 
                        Indent = true, // this causes the output to be saved on new lines
                        OmitXmlDeclaration = true,
                    };

                    using (XmlWriter writer = XmlWriter.Create(sw, settings))
                    {
                        systemData.Save(writer);
                    }

                    File.WriteAllText(reportPath, sw.ToString());
                }

                log.Info($"system report is saved to {reportPath}");
            }
            catch (Exception e)
            {
                log.Error($"Exception on saving system report file", e);
                return false;
            }

            // The list is persisted before the count is raised, and both happen only after the
            // file has been written.
            List<SystemReport> generatedReports = GeneratedSystemReports;
            generatedReports.Add(new SystemReport
            {
                FilePath = reportPath,
                StartTime = StartTime,
                EndTime = EndTime
            });
            GeneratedSystemReports = generatedReports;

            ((ConfigItem<uint>)Settings.SystemAnalysis.GeneratedReportCount).Value = (uint)Settings.SystemAnalysis.GeneratedReportCount.Value + 1;
            return true;
        }

        /// <summary>
        /// Builds the workload report for the window from DTP data and performance counters, and
        /// serializes it to WorkloadReportPath. Returns false if serialization fails or any
        /// exception occurs.
        /// </summary>
        private bool GenerateWorkloadReportFile(DateTime from, DateTime to)
        {
            log.Info($"Generate workload report from {from} to {to}");
            try
            {
                CpuWorkload cpu = new CpuWorkload();
                DiskWorkload disk = new DiskWorkload();
                MemoryWorkload memory = new MemoryWorkload();
                GpuWorkload gpu = new GpuWorkload();

                // The DTP data is filled in first, then the counter wrapper receives the same four
                // objects.
                DtpReports.GetWorkloadData(from, to, ref cpu, ref disk, ref memory, ref gpu);

                perfCounter.GetPerformanceData(ref cpu, ref disk, ref memory, ref gpu);

                WorkloadAnalysis analysis = new WorkloadAnalysis();

                // DefaultIfEmpty(0) makes Max and Average return 0 for an empty series instead of
                // throwing.
                Workload cpuWorkload = new Workload() { Type = WorkloadType.Cpu,
                    MaxUtilization = cpu.Utilizations.Values.DefaultIfEmpty(0).Max(),
                    AvgUtilization = cpu.Utilizations.Values.DefaultIfEmpty(0).Average() };
                cpuWorkload.AddSeries(SeriesType.Utilization, cpu.Utilizations, perfCounter.PerformanceUtilizationToProcessNames(cpu.PerformanceUtilizations));
                cpuWorkload.AddSeries(SeriesType.Temperature, cpu.Temperatures, null);
                // The turbo series is added only when it has samples; the other series are added
                // even when empty.
                if (cpu.Turbos.Count > 0)
                {
                    cpuWorkload.AddSeries(SeriesType.Turbo, cpu.Turbos, null);
                }
                analysis.Workloads.Add(cpuWorkload);

                Workload memoryWorkload = new Workload() { Type = WorkloadType.Memory,
                    MaxUtilization = memory.Utilizations.Values.DefaultIfEmpty(0).Max(),
                    AvgUtilization = memory.Utilizations.Values.DefaultIfEmpty(0).Average() };
                memoryWorkload.AddSeries(SeriesType.Utilization, memory.Utilizations, perfCounter.PerformanceUtilizationToProcessNames(memory.PerformanceUtilizations));
                memoryWorkload.AddSeries(SeriesType.Page, memory.PagePerSeconds, null);
                analysis.Workloads.Add(memoryWorkload);

                // The GPU maximum is the larger of the two peaks, and its average is the mean of
                // the two averages; for example, averages 40 and 20 give 30.
                Workload gpuWorkload = new Workload()
                {
                    Type = WorkloadType.Gpu,
                    MaxUtilization = Math.Max(gpu.Utilizations.Values.DefaultIfEmpty(0).Max(), gpu.Memories.Values.DefaultIfEmpty(0).Max()),
                    AvgUtilization = (gpu.Utilizations.Values.DefaultIfEmpty(0).Average() + gpu.Memories.Values.DefaultIfEmpty(0).Average()) / 2
                };
                gpuWorkload.AddSeries(SeriesType.Utilization, gpu.Utilizations, perfCounter.PerformanceUtilizationToProcessNames(gpu.PerformanceUtilizations));
                gpuWorkload.AddSeries(SeriesType.MemoryUtilization, gpu.Memories, perfCounter.PerformanceUtilizationToProcessNames(gpu.PerformanceMemoryUtilizations));
                gpuWorkload.AddSeries(SeriesType.Temperature, gpu.Temperatures, null);
                gpuWorkload.AddSeries(SeriesType.FanSpeed, gpu.FanSpeeds, null);
                analysis.Workloads.Add(gpuWorkload);

                // Reads and writes are combined the same way as the GPU utilization and memory
                // series.
                Workload diskWorkload = new Workload() { Type = WorkloadType.Disk,
                    MaxUtilization = Math.Max(disk.Reads.Values.DefaultIfEmpty(0).Max(), disk.Writes.Values.DefaultIfEmpty(0).Max()),
                    AvgUtilization = (disk.Reads.Values.DefaultIfEmpty(0).Average() + disk.Writes.Values.DefaultIfEmpty(0).Average()) / 2 };
                diskWorkload.AddSeries(SeriesType.Read, disk.Reads, perfCounter.PerformanceUtilizationToProcessNames(disk.PerformanceReadUtilizations));
                diskWorkload.AddSeries(SeriesType.Write, disk.Writes, perfCounter.PerformanceUtilizationToProcessNames(disk.PerformanceWriteUtilizations));
                diskWorkload.AddSeries(SeriesType.Temperature, disk.Temperatures, null);
                analysis.Workloads.Add(diskWorkload);

                bool result = analysis.Serialize(WorkloadReportPath);
                if (!result)
                {
                    log.Warn("Failed to serialize workload report!!");
                }

                return result;
            }
            catch (Exception ex)
            {
                log.Error($"Unexpected exception on generating workload report file: {ex.Message}");
                return false;
            }
        }

        /// <inheritdoc/>
        public void EnableTracing(ReportType type)
        {
            // Any other report type is ignored.
            switch (type)
            {
                case ReportType.Workload:
                    StartWorkloadTracing();
                    break;
                case ReportType.System:
                    StartSystemTracing();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cancels the DTP request and runs the finish handler directly with now as the planned
        /// end, so now is recorded as the end and the run is reported as cancelled. Errors are
        /// logged, not thrown.
        /// </summary>
        public void ResetWorkloadAnalysisState()
        {
            try
            {
                // workloadState may still be kept in running but the wapper's internal state could be reset after plugin restart
                DtpReports.CancelWorkloadReport();
                OnWorkloadTracingFinished(DateTime.Now, (uint)Settings.WorkloadAnalysis.Duration.Value, true);
                AnalysisFinishedEvent?.Invoke(ReportType.Workload, null);
            }
            catch (Exception ex)
            {
                log.Error("Error reseting workload analysis state", ex);
            }
        }

        /// <summary>
        /// Does nothing for a type whose run is not in progress. Awaiting the ending task returns
        /// after the finish handler has run, because that continuation runs for any outcome of the
        /// worker. The ending task is then disposed and cleared.
        /// </summary>
        public async Task DisableTracing(ReportType type, bool isPause = false)
        {
            log.Info($"DisableTracing {type}, pauseDdvProcess: {isPause}");
            if (type == ReportType.Workload && IsWorkloadProcessing())
            {
                try
                {
                    DtpReports.CancelWorkloadReport();
                    // The DTP request is cancelled first, then the token stops the local delay
                    // loop at once.
                    workloadCTSource.CancelAfter(0);
                    await workloadEndingTask;
                }
                catch (OperationCanceledException)
                {
                    log.Debug("Workload ending task is cancelled");
                }

                workloadEndingTask.Dispose();
                workloadEndingTask = null;
            }

            if (type == ReportType.System && IsSystemProcessing())
            {
                try
                {
                    DtpReports.CancelSystemReport();
                    // A pause cancels the parent source, which also cancels the linked run token
                    // and tells the catch block that this is a pause. A stop cancels only the run
                    // token.
                    if (isPause)
                    {
                        systemPauseCTSource.CancelAfter(0);
                    }
                    else
                    {
                        systemCTSource.CancelAfter(0);
                    }
                    await systemEndingTask;
                }
                catch (OperationCanceledException)
                {
                    log.Debug("System ending task is cancelled");
                }

                systemEndingTask.Dispose();
                systemEndingTask = null;
            }
        }

        /// <summary>
        /// Returns the path at once. If the file does not exist yet, it is built on a background
        /// task for the saved start and end times, and callback runs when that build ends; the file
        /// exists only after the callback, and only if the build succeeded.
        /// </summary>
        public string GetWorkloadReport(Action callback)
        {

            if (!File.Exists(WorkloadReportPath))
            {
                Task.Run(() =>
                {
                    // Keeps IsWorkloadProcessing true while the file is built, so a new run cannot
                    // start in the meantime.
                    isGeneratingWorkloadReport = true;
                    DateTime from = Settings.WorkloadAnalysis.StartTime.Value;
                    DateTime to = Settings.WorkloadAnalysis.EndTime.Value;
                    GenerateWorkloadReportFile(from, to);
                    isGeneratingWorkloadReport = false;
                    callback?.Invoke();
                });
            }

            return WorkloadReportPath;
        }

        /// <summary>
        /// Removing the file makes the next GetWorkloadReport build it again.
        /// </summary>
        public void DeleteWorkloadReport()
        {
            if (File.Exists(WorkloadReportPath))
            {
                File.Delete(WorkloadReportPath);
            }            
        }

        public List<SystemReport> GetSystemReports()
        {
            return GeneratedSystemReports;
        }
        
        /// <summary>
        /// Deletes the files only; the persisted report list stays until a later start with a
        /// generated count of zero clears it. Failures are logged and ignored.
        /// </summary>
        public void DeleteSystemReports()
        {
            if (Directory.Exists(SystemDataFolder))
            {
                try
                {
                    Array.ForEach(Directory.GetFiles(SystemDataFolder), File.Delete);
                }
                catch
                {
                    log.Warn("Failed to get system reports, skip deleting old system reports.");
                }
            }
        }

        /// <summary>
        /// Both of these checks return false when the factory gave no adapter.
        /// </summary>
        public bool IsInstalled()
        {
            return DtpAdapter?.IsDtpInstalled() ?? false;
        }

        public bool IsInitialized()
        {
            return DtpAdapter?.IsDtpReady() ?? false;
        }

        /// <summary>
        /// Busy while the background report build runs or while the workload ending continuation
        /// has not finished. False once that continuation is cleared or has completed.
        /// </summary>
        public bool IsWorkloadProcessing()
        {
            if (isGeneratingWorkloadReport)
            {
                return true;
            }

            if (workloadEndingTask != null)
            {
                return !workloadEndingTask.IsCompleted;
            }

            return false;
        }

        /// <summary>
        /// Tracks the ending continuation, so a run counts as active until its finish handler has
        /// run.
        /// </summary>
        public bool IsSystemProcessing()
        {
            if (systemEndingTask != null)
            {
                return !systemEndingTask.IsCompleted;
            }

            return false;
        }

        public event AnalysisFinished AnalysisFinishedEvent;

        #endregion public methods of IDataProviderWrapper
    }

}
