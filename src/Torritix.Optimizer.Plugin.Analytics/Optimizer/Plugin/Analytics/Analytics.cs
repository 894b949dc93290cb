/*
 * Runs the analytics plugin, which starts, stops, pauses and resumes workload and system analysis
 * through a data provider wrapper and reports machine information. Each run's parameters are kept
 * in Settings: a StartTime of MinValue means no run, and an EndTime of MaxValue marks a run that
 * has not ended. Progress reaches the user through toasts refreshed by one-time scheduler events,
 * which re-register themselves every two minutes while a run is active. OnStart configures the
 * persistent settings file; OnActivate attaches handlers, resumes an unfinished system run and
 * clears a leftover workload run; OnDeactivate and OnStop undo this. Completion comes back through
 * the wrapper's AnalysisFinishedEvent, and status changes are broadcast asynchronously through the
 * client annunciator.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Analytics;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Torritix.Optimizer.Plugin.Analytics
{
    [PluginInfo("0CE9DE97-9975-456E-BAC0-BFF062ABE25F", "Analytics", Version = "1.0",
                Description = "Analytics Plugin.")]
    public sealed class Analytics : Plugin<Analytics>, IAnalytics
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Analytics));

        /// <summary>
        /// Created lazily by GetDataProviderStatus the first time the provider is found
        /// uninitialized, polled every 2 seconds, and disposed only in OnStop.
        /// </summary>
        private System.Timers.Timer _InitializeTimer;
        /// <summary>
        /// Every tracing, report and processing-state call goes through this wrapper; running state
        /// is read from it, not from Settings.
        /// </summary>
        private readonly IDataProviderWrapper _DataProviderWrapper;
        private readonly ISysInfo _sysInfo = new SysInfo();
        private readonly Toaster _toaster = new Toaster();

        /// <summary>
        /// Scheduler event IDs that keep the two progress cycles apart; ProgressUpdate ignores any
        /// other ID.
        /// </summary>
        private const int _WorkloadProgressEventId = 3951;
        private const int _SystemProgressEventId = 3952;
        /// <summary>
        /// Gap between toast updates: each tick registers the next one-time event this many minutes
        /// ahead.
        /// </summary>
        private const int _ProgressUpdatePeriodInMinutes = 2;

        /// <summary>
        /// Initializes a new instance of the Plugin class with and injected
        /// IAgent instance. This constructor is required for plugins that use
        /// dependency injection to receive their DCF Client Agent reference.
        /// </summary>
        /// <param name="agent">DCF Client Agent</param>
        [ExcludeFromCodeCoverage]
        public Analytics(IAgent agent) : this(agent, null)
        {

        }


        /// <summary>
        /// Lets a wrapper be supplied; when none is, the default DtpWrapper is built with the same
        /// toaster the plugin uses.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal Analytics(IAgent agent, IDataProviderWrapper wrapper) : base(agent)
        {
            if (wrapper == null)
            {
                var wrapperNativeMethods = new PerfCounterWrapperNativeMethods();
                // The adapter is passed as a delegate, so the CommandRouter lookup happens only
                // when the wrapper invokes it, not during construction.
                wrapper = new DtpWrapper(() => CommandRouter.Get<IDtpAdapter>(), wrapperNativeMethods, _toaster);
            }
            _DataProviderWrapper = wrapper;
            // Subscribed once for the plugin's lifetime, unlike the settings and scheduler
            // handlers, which are attached on each activation.
            _DataProviderWrapper.AnalysisFinishedEvent += OnAnalysisFinished;
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            // A single persistent handler; its values are saved automatically and survive agent
            // restarts.
            return new SettingsRequestHandler[]
            {
                // persistent remember across agent sessions; true on isPersistent enables autosave of the values
                new StaticSettingsHandler<Settings>(true)
            };
        }

        protected override void OnStart()
        {
            // Sets up the Analytics.cfg binding for PersistentSettings, which CheckForFirstLaunch
            // reads and writes.
            ConfigurePersistentSettingsFile();
        }

        protected override void OnActivate()
        {
            // Handlers attached here are detached in OnDeactivate, so repeated activate and
            // deactivate cycles never subscribe twice.
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;
            // Without a scheduler no progress ticks arrive; RegisterReportProgressEvent and
            // IsProgressEventRegistered also return early in that case.
            if (Scheduler != null)
            {
                Scheduler.EventExpired += ProgressUpdate;
            }
            CheckForFirstLaunch();
            ResumeSystemAnalysis();
            ClearWorkAnalysisState();
        }

        protected override void OnDeactivate()
        {
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            if (Scheduler != null)
            {
                Scheduler.EventExpired -= ProgressUpdate;
            }

            // Workload analysis is stopped outright, while system analysis is only paused so
            // ResumeSystemAnalysis can pick it up on the next activation.
            StopWorkloadAnalysis();
            PauseSystemAnalysis();
        }

        protected override void OnStop()
        {
            StopWorkloadAnalysis();
            PauseSystemAnalysis();
            // The timer exists only if GetDataProviderStatus ever saw an uninitialized provider,
            // hence the null-conditional.
            _InitializeTimer?.Dispose();
        }

        protected override void OnUserAction(ActionInfo actionInfo)
        {
            // this method can be triggered by other plugins - unregistered plugins can also trigger it
            // avoid doing anything complex or time consuming in this method
            ReportProgressBarToastAction buttonClicked;
            // Any action string that does not parse to a ReportProgressBarToastAction, such as one
            // from an unrelated plugin, is ignored.
            if (!Enum.TryParse(actionInfo.Action, out buttonClicked))
            {
                return;
            }

            if (buttonClicked == ReportProgressBarToastAction.StopWorkloadAnalysis)
            {
                // Stop workload analysis when clicked the Stop button on toast
                _Logger.Info("User click stop button on toast to stop workload analysis");
                StopWorkloadAnalysis();
            }
            else if (buttonClicked == ReportProgressBarToastAction.StopSystemAnalysis)
            {
                // Stop system analysis when clicked the Stop button on toast
                _Logger.Info("User click stop button on toast to stop system analysis");
                StopSystemAnalysis();
            }
        }

        public DataProviderStatus GetDataProviderStatus()
        {
            // Three outcomes in order: not installed, still initializing (which also starts
            // polling), or ready.
            if (!_DataProviderWrapper.IsInstalled())
            {
                return DataProviderStatus.NotInstalled;
            }

            if (!_DataProviderWrapper.IsInitialized())
            {
                // no need to create timer if there is one alread existing.
                if (_InitializeTimer == null)
                {
                    _InitializeTimer = new System.Timers.Timer
                    {
                        // Timer delay is depending on the length of the initialization, could be improved based on tests.
                        Interval = 2000
                    };
                    _InitializeTimer.Elapsed += new ElapsedEventHandler(InitializeTimedEvent);
                    // AutoReset keeps the timer firing every 2 seconds until InitializeTimedEvent
                    // disables it; the timer object is kept until OnStop.
                    _InitializeTimer.AutoReset = true;
                    _InitializeTimer.Enabled = true;
                }
                return DataProviderStatus.Initializing;
            }
            return DataProviderStatus.Ready;
        }

        private void InitializeTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Runs on a timer thread; once the provider is ready, polling stops and a refresh for
            // IAnalytics is broadcast so listeners learn the status changed.
            if (_DataProviderWrapper.IsInitialized())
            {
                _InitializeTimer.Enabled = false;
                AnalyticsStatusDataChange();
            }
        }

        public void StartWorkloadAnalysis(uint duration)
        {
            // Duration is in hours, as the log line and ProgressUpdate's conversion show; a call
            // made while a run is active changes nothing.
            if (IsWorkloadAnalysisRunning())
            {
                return;
            }

            // The previous workload report is deleted before a new run begins.
            _DataProviderWrapper.DeleteWorkloadReport();

            DateTime startTime = DateTime.Now;
            Settings.WorkloadAnalysis.StartTime.Value = startTime;
            // EndTime MaxValue with a real StartTime is the pattern ClearWorkAnalysisState treats
            // as an interrupted run.
            Settings.WorkloadAnalysis.EndTime.Value = DateTime.MaxValue;
            Settings.WorkloadAnalysis.Duration.Value = duration;

            _Logger.Info($"Workload analysis starts for {duration} hours at {startTime}");
            // Any earlier toast with this tag is withdrawn before the new progress toast is shown
            // at 0.
            _toaster.WithdrawReportCompleteToast("AnalysisWorkloadProgressing");
            try
            {
                EnableDdvTracing(ReportType.Workload);
                _toaster.SendProgressBarToastOrUpdate("AnalysisWorkloadProgressing",
                                    "Analytics_RunningWorkloadAnalysisReport",
                                    ReportProgressBarToastAction.StopWorkloadAnalysis.ToString(), 0, false); // IsUpdate == false
            }
            catch (Exception ex)
            {
                // Resetting puts StartTime back to MinValue, so a failed start is not later
                // mistaken for an interrupted run.
                _Logger.Error("Error on starting working analysis", ex);
                ResetWorkloadSettings();
            }
        }

        public void StopWorkloadAnalysis()
        {
            // A no-op unless the wrapper reports workload processing; Settings are left as they
            // are.
            if (!IsWorkloadAnalysisRunning())
            {
                return;
            }

            // Removes the pending progress event first, so no further tick updates the toast for
            // this run.
            DisableDdvTracing(ReportType.Workload);
            _toaster.WithdrawReportCompleteToast("AnalysisWorkloadProgressing");
            _Logger.Info("Workload analysis is stopped");
        }

        public bool IsWorkloadAnalysisRunning()
        {
            return _DataProviderWrapper.IsWorkloadProcessing();
        }

        /// <summary>
        /// Frequency is hours between reports and reportCount is how many; ProgressUpdate expects
        /// the run to last reportCount × frequency hours.
        /// </summary>
        public void StartSystemAnalysis(uint frequency, uint reportCount)
        {
            if (IsSystemAnalysisRunning())
            {
                return;
            }

            _DataProviderWrapper.DeleteSystemReports();

            DateTime startTime = DateTime.Now;
            Settings.SystemAnalysis.StartTime.Value = startTime;
            Settings.SystemAnalysis.EndTime.Value = DateTime.MaxValue;
            Settings.SystemAnalysis.ReportCount.Value = reportCount;
            // GeneratedReportCount starts at 0; ResumeSystemAnalysis compares it with ReportCount
            // to decide whether a run is unfinished.
            Settings.SystemAnalysis.GeneratedReportCount.Value = 0;
            Settings.SystemAnalysis.ReportFrequency.Value = frequency;

            _Logger.Info($"System analysis starts for {reportCount} reports with {frequency} hours frequency at {startTime}");
            _toaster.WithdrawReportCompleteToast("SystemAnalysisProgressing");
            try
            {
                EnableDdvTracing(ReportType.System);
                _toaster.SendProgressBarToastOrUpdate("SystemAnalysisProgressing",
                                    "Analytics_RunningSystemAnalysisReport",
                                    ReportProgressBarToastAction.StopSystemAnalysis.ToString(), 0, false); // IsUpdate == false
            }
            catch (Exception ex)
            {
                _Logger.Error("Error on starting system analysis", ex);
                // Zeroing both counts makes ResumeSystemAnalysis skip this run on the next
                // activation.
                ResetSystemSettings();
            }
        }

        public void StopSystemAnalysis()
        {
            if (!IsSystemAnalysisRunning())
            {
                return;
            }

            DisableDdvTracing(ReportType.System);
            _toaster.WithdrawReportCompleteToast("SystemAnalysisProgressing");
            _Logger.Info("System analysis is stopped");
        }

        private void PauseSystemAnalysis()
        {
            // pause system analysis without deleting reports when plugin is deactivated
            if (!IsSystemAnalysisRunning())
            {
                return;
            }

            // Passes true where the stop path passes false, and blocks with Wait until the
            // wrapper's task completes.
            _DataProviderWrapper.DisableTracing(ReportType.System, true).Wait();
            _Logger.Info("System analysis is paused");
        }

        public bool IsSystemAnalysisRunning()
        {
            return _DataProviderWrapper.IsSystemProcessing();
        }

        public ProcessorInformation GetAllProcessorInformation()
        {
            // Combines the processor and cache queries into one ProcessorInformation value.
            _sysInfo.GetProcessorInformation(out string name, out int socketCount, out int coreCount, out bool htEnabled, out int logicalProcessorCount);
            _sysInfo.GetCacheInformation(out uint L1CacheSize, out uint L2CacheSize, out uint L3CacheSize);
            ProcessorInformation profile = new ProcessorInformation()
            {
                Name = name,
                SocketCount = socketCount,
                CoreCount = coreCount,
                HyperThreadingEnabled = htEnabled,
                L1CacheSize = L1CacheSize,
                L2CacheSize = L2CacheSize,
                L3CacheSize = L3CacheSize,
                LogicalProcessorCount = logicalProcessorCount
            };
            return profile;
        }

        public SystemInformation GetSystemInformation()
        {
            // Eight separate queries, made in this order and copied field by field into the
            // result.
            var systemName = _sysInfo.GetSystemName();
            var serviceTag = _sysInfo.GetServiceTag();
            var processor = _sysInfo.GetProcessorName();
            var memory = _sysInfo.GetMemoryInformation();
            var graphics = _sysInfo.GetGraphicsInformation();
            var display = _sysInfo.GetDisplayName();
            var disk = _sysInfo.GetDiskInformation();
            var network = _sysInfo.GetNetworkAdapterName();

            return new SystemInformation()
            {
                SystemName = systemName,
                ServiceTag = serviceTag,
                Processor = processor,
                Memory = memory,
                Graphics = graphics,
                Display = display,
                Disk = disk,
                Network = network
            };
        }

        public string GetWorkloadReport()
        {
            // AnalyticsStatusDataChange is handed over as a callback, so the wrapper can trigger
            // the refresh broadcast itself.
            return _DataProviderWrapper.GetWorkloadReport(AnalyticsStatusDataChange);
        }

        public List<SystemReport> GetSystemReports()
        {
            return _DataProviderWrapper.GetSystemReports();
        }

        public WorkloadAnalysisInfo GetWorkloadAnalysisInfo()
        {
            // Reads the persisted values as they stand, so after a reset StartTime is MinValue and
            // EndTime is MaxValue.
            return new WorkloadAnalysisInfo((uint)Settings.WorkloadAnalysis.Duration.Value,
                (DateTime)Settings.WorkloadAnalysis.StartTime.Value,
                (DateTime)Settings.WorkloadAnalysis.EndTime.Value);
        }

        public SystemAnalysisInfo GetSystemAnalysisInfo()
        {
            return new SystemAnalysisInfo((uint)Settings.SystemAnalysis.ReportFrequency.Value,
                (uint)Settings.SystemAnalysis.ReportCount.Value,
                (uint)Settings.SystemAnalysis.GeneratedReportCount.Value,
                (DateTime)Settings.SystemAnalysis.StartTime.Value,
                (DateTime)Settings.SystemAnalysis.EndTime.Value);
        }

        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            bool stateValue;
            // Only a setting whose name ends in "State" is acted on; any other name is logged as
            // an error, but the refresh broadcast still happens.
            if (e.Name.LastPart == "State")
            {
                // when user disable analytics, stop workload/system analysis only
                if (bool.TryParse(e.ValueTo.ToString(), out stateValue) && stateValue == false)
                {
                    StopWorkloadAnalysis();
                    StopSystemAnalysis();
                }
            }
            else
            {
                _Logger.Error($"{nameof(PluginSettings_ValueChanged)}: {e.Name} is not the setting item of Analytics");
            }
            AnalyticsStatusDataChange();
        }

        #region private class method
        private void EnableDdvTracing(ReportType type)
        {
            // If EnableTracing throws, the state is not set to Busy and the caller resets the
            // Settings for that type.
            _DataProviderWrapper.EnableTracing(type);
            PluginStateInfo = PluginStateInfo.Busy;
            RegisterReportProgressEvent(type);
        }

        private void DisableDdvTracing(ReportType type)
        {
            // The matching progress event is unregistered before tracing is disabled, so no tick
            // arrives for a stopped run.
            int progressEventId = type == ReportType.Workload ? _WorkloadProgressEventId : _SystemProgressEventId;
            if (IsProgressEventRegistered(progressEventId))
            {
                Scheduler.UnregisterEvent(progressEventId);
            }
            _DataProviderWrapper.DisableTracing(type, false);
        }

        private void UpdatePluginState()
        {
            // Busy while either analysis runs, otherwise Active, followed by a refresh broadcast.
            PluginStateInfo = (IsSystemAnalysisRunning() || IsWorkloadAnalysisRunning())
                ? PluginStateInfo.Busy : PluginStateInfo.Active;
            AnalyticsStatusDataChange();
        }

        private void AnalyticsStatusDataChange()
        {
            // Fire and forget to avoid blocking the main thread and the sender plugin that may in its lock
            var task = Task.Run(
                () => CommandRouter.Get<IClientAnnunciator>().SendMessage(new RefreshMessage(typeof(IAnalytics), null)));
        }

        private void ClearWorkAnalysisState()
        {
            // A set StartTime with EndTime still at MaxValue means a run began and never ended, so
            // the wrapper's workload state is reset.
            if ((DateTime)Settings.WorkloadAnalysis.StartTime.Value != DateTime.MinValue &&
               (DateTime)Settings.WorkloadAnalysis.EndTime.Value == DateTime.MaxValue)
            {
                _Logger.Info("Workload analysis was not stopped successfully on last service stop. Reset workload analysis now");
                _DataProviderWrapper.ResetWorkloadAnalysisState();
            }
        }

        private void ResumeSystemAnalysis()
        {
            var count = Settings.SystemAnalysis.ReportCount.GetValue();
            var generatedCount = Settings.SystemAnalysis.GeneratedReportCount.GetValue();
            // Example: ReportCount 5 and GeneratedReportCount 2 differ, so tracing restarts; after
            // ResetSystemSettings both are 0 and nothing resumes.
            if ((uint)count != (uint)generatedCount)
            {
                try
                {
                    // StartTime is not touched, so progress continues to be measured from the
                    // original start.
                    EnableDdvTracing(ReportType.System);
                }
                catch (Exception ex)
                {
                    _Logger.Error("Error on resuming system analysis", ex);
                    ResetSystemSettings();
                }
            }
        }

        public void ResetSystemSettings()
        {
            // StartTime MinValue and both counts at 0 form the state that ResumeSystemAnalysis
            // skips.
            Settings.SystemAnalysis.StartTime.Value = DateTime.MinValue;
            Settings.SystemAnalysis.EndTime.Value = DateTime.MaxValue;
            Settings.SystemAnalysis.ReportCount.Value = 0U;
            Settings.SystemAnalysis.GeneratedReportCount.Value = 0U;
        }

        public void ResetWorkloadSettings()
        {
            // Duration is left unchanged; only the timestamps are reset.
            Settings.WorkloadAnalysis.StartTime.Value = DateTime.MinValue;
            Settings.WorkloadAnalysis.EndTime.Value = DateTime.MaxValue;
        }

        public void OnAnalysisFinished(ReportType type, Exception e)
        {
            string exceptionInfo = e == null ? "without exception" : "with exception " + e.Message;
            _Logger.Info($"{type} report is finished {exceptionInfo}");

            // An error resets only the Settings of the report type that failed; the plugin state
            // is recomputed in every case.
            if (e != null)
            {
                if (type == ReportType.System)
                {
                    ResetSystemSettings();
                }
                else if (type == ReportType.Workload)
                {
                    ResetWorkloadSettings();
                }
            }
            UpdatePluginState();
        }

        /// <summary>
        /// Update progress status at regular interval.
        /// </summary>
        /// <param name="source">Name of the plugin</param>
        /// <param name="e">The PluginScheduleEvent</param>
        private void ProgressUpdate(object source, PluginSchedulerEventArgs e)
        {
            // The scheduler raises this handler for every plugin event, so IDs other than the two
            // progress ones are dropped.
            if (e.ScheduledEvent.EventID != (EventID)_WorkloadProgressEventId && e.ScheduledEvent.EventID != (EventID)_SystemProgressEventId)
            {
                return;
            }

            // A tick for a run that has since ended returns before re-registering, which ends that
            // progress cycle.
            if ((e.ScheduledEvent.EventID == (EventID)_WorkloadProgressEventId && !IsWorkloadAnalysisRunning()) ||
               (e.ScheduledEvent.EventID == (EventID)_SystemProgressEventId && !IsSystemAnalysisRunning()))
            {
                return;
            }

            ReportType type = (e.ScheduledEvent.EventID == (EventID)_WorkloadProgressEventId) ? ReportType.Workload : ReportType.System;
            if (type == ReportType.Workload)
            {
                // Example: Duration 8 gives 28800 s; 7200 s elapsed gives 0.25 and a toast at 25%.
                double totalTime = TimeSpan.FromHours(Convert.ToDouble((uint)Settings.WorkloadAnalysis.Duration.Value)).TotalSeconds;
                double passedTime = (DateTime.Now - (DateTime)Settings.WorkloadAnalysis.StartTime.Value).TotalSeconds;
                double progress = RoundingDown(passedTime / totalTime);
                _toaster.SendProgressBarToastOrUpdate("AnalysisWorkloadProgressing",
                                    "Analytics_RunningWorkloadAnalysisReport",
                                    ReportProgressBarToastAction.StopWorkloadAnalysis.ToString(), progress, true); // IsUpdate == true
            }
            else
            {
                // Example: 4 reports every 6 hours give 86400 s; 36000 s elapsed gives 0.4166,
                // which RoundingDown turns into 0.41.
                double totalTime = TimeSpan.FromHours(Convert.ToDouble((uint)Settings.SystemAnalysis.ReportCount.Value * (uint)Settings.SystemAnalysis.ReportFrequency.Value)).TotalSeconds;
                double passedTime = (DateTime.Now - (DateTime)Settings.SystemAnalysis.StartTime.Value).TotalSeconds;
                double progress = RoundingDown(passedTime / totalTime);
                _toaster.SendProgressBarToastOrUpdate("SystemAnalysisProgressing",
                                    "Analytics_RunningSystemAnalysisReport",
                                    ReportProgressBarToastAction.StopSystemAnalysis.ToString(), progress, true); // IsUpdate == true
            }
            // Re-registering schedules the next tick two minutes out, which is what keeps updates
            // periodic.
            RegisterReportProgressEvent(type);
        }

        private double RoundingDown(double toBeRounded)
        {
            // Truncates to two decimals: 0.4567 becomes 45.67, then 45, then 0.45.
            double progress = toBeRounded * 100.0;
            progress = Math.Floor(progress);
            progress /= 100.0;

            // To make it consistent with Torritix user interface design,
            // we use 99% completion to let SCEP/DDS send out notification if there isn't enough diagnostics data
            if (progress > 0.99)
            {
                progress = 0.99;
            }
            return progress;
        }

        private void RegisterReportProgressEvent(ReportType reportType)
        {
            if (Scheduler == null)
            {
                return;
            }
            if (reportType != ReportType.Workload && reportType != ReportType.System)
            {
                return;
            }

            // An existing event for this ID is replaced, so at most one pending progress event
            // exists per report type.
            int eventId = reportType == ReportType.Workload ? _WorkloadProgressEventId : _SystemProgressEventId;
            if (IsProgressEventRegistered(eventId))
            {
                Scheduler.UnregisterEvent(eventId);
            }
            Scheduler.RegisterOneTimeEvent(eventId, DateTime.Now.AddMinutes(_ProgressUpdatePeriodInMinutes));
        }

        private bool IsProgressEventRegistered(int targetEventId)
        {
            if (Scheduler == null)
            {
                return false;
            }

            // Checks the IDs of every event the scheduler currently holds.
            return Scheduler.GetEvents().Select(x => x.EventID).Contains((EventID)targetEventId);
        }
        #endregion

        #region internal method
        internal static void ConfigurePersistentSettingsFile()
        {
            // A first attempt keeps the existing file; if it throws, the file is deleted and
            // recreated, and a second failure propagates.
            try
            {
                ConfigureFile(false);
            }
            catch (Exception e)
            {
                // An exception here means that our first launch settings file has since been corrupted.
                // Recreate from scratch.
                _Logger.Error(nameof(ConfigurePersistentSettingsFile) + ": Exception: ", e);
                ConfigureFile(true);
            }
        }

        internal static void ConfigureFile(bool deleteFile)
        {
            // The file sits in the application's local data path; with deleteFile true it is
            // removed before being rebound.
            string localPerfPath = ApplicationData.GetLocalPathName("Analytics.cfg");

            if (deleteFile)
            {
                File.Delete(localPerfPath);
            }

            XmlFileStorage xmlFile = new XmlFileStorage(localPerfPath);
            // Binds PersistentSettings to the XML file through a FirstReadLastWriteSelector.
            ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(xmlFile), true);

            _Logger.Info("Persistent settings file configured.");
        }

        private void CheckForFirstLaunch()
        {
            try
            {
                // remove the workload report complete toast on initial launch only
                if ((bool)PersistentSettings.IsFirstLaunch)
                {
                    PersistentSettings.IsFirstLaunch = false;
                }
                else
                {
                    // re-check for complete to restore workload report complete toast on deactviate-to-activate scenario
                    _toaster.WithdrawReportCompleteToast("AnalysisWorkloadProgressing");
                }
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown, so activation continues with resume and
                // cleanup.
                _Logger.Error($"{nameof(CheckForFirstLaunch)} throw exception.", e);
            }
        }
        #endregion
    }
}
