/*
 * Drives a CPU performance setting by writing OEM variable index 3 through a WMI class, choosing
 * the value from the foreground process's CPU usage and the CPU package temperature. It acts only
 * while the system is on battery, the charge is at or above a configured threshold and USTT
 * reports the long-running thermal mode with normal fans. A foreground change restarts a 5-second
 * one-shot timer, and its handler records the process and calls Activate, which starts a polling
 * loop and the DTP subscription. DTP data then feeds per-process usage and thermal readings that
 * the loop turns into values 0 to 3. Power, battery and USTT events clear a condition through
 * Deactivate, which stops the loop, writes 0, resets the state and unsubscribes. All state is
 * static, most of it guarded by _ProcLockObj, and Start must run before any timer or event
 * handling takes place.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.BiosIntf;
using Torritix.Enterprise.Client.Framework.Contract.AppPerformance;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using LorveVan;
using LorveVan.ManagementEvent;
using Torritix.Optimizer.Environment.Extension;
using Torritix.Optimizer.Plugin.AppPerformance.Prestos;
using Torritix.Optimizer.Plugin.AppPerformance.TelemetryEvent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Torritix.Optimizer.Plugin.AppPerformance.PrestosThree
{
    internal sealed class PrestosThreeManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PrestosThreeManager));
        /// <summary>
        /// Cancels the evaluation loop; it is created in StartOEMVarThreeSettingMonitoring and
        /// disposed and set to null in StopOEMVarThreeSettingMonitoring.
        /// </summary>
        private static CancellationTokenSource _TokenSource;
        /// <summary>
        /// The process that matched the usage threshold in the latest evaluation pass, or null; it
        /// is read only for logging in SetOem3Variable.
        /// </summary>
        private static PrestosThreeProcess _triggerProcess;
        /// <summary>
        /// Set by SetForegroundProcessChanged without a lock and read by the timer handler under
        /// the lock; 0 means no foreground process is known yet.
        /// </summary>
        private static uint _CurrentForegroundProcessId = 0;
        /// <summary>
        /// Only the timer handler adds entries, and it removes the previous foreground entry first,
        /// so the map holds at most the current foreground process keyed by process id.
        /// </summary>
        private static Dictionary<uint, PrestosThreeProcess> _runningProcList = new Dictionary<uint, PrestosThreeProcess>();
        private static System.Timers.Timer _ForegroundDelayTimer;
        private const int _FOREGROUND_DELAY_INTERVAL = 5 * 1000;    // 5 second
        /// <summary>
        /// Starts at 0 °C package against a 100 °C maximum, so until DTP reports arrive the
        /// temperature check passes and evaluates as low temperature.
        /// </summary>
        private static CpuThermalData _CpuThermalData = new CpuThermalData { PackageTemperatureInCelsius = 0, MaximumJunctionTemperatureInCelsius = 100 };
        /// <summary>
        /// Non-null while the evaluation loop exists; StartOEMVarThreeSettingMonitoring refuses to
        /// start a second loop while it is set.
        /// </summary>
        private static Task _SetOEMVarThreeTask = null;
        /// <summary>
        /// Counts consecutive evaluation passes at or above the temperature threshold; it is reset
        /// whenever usage or temperature drops below its threshold.
        /// </summary>
        private static int _TempExcursionCount = 0;
        /// <summary>
        /// Cached last value written to or read from OEM variable 3, used to skip WMI writes when
        /// the value is unchanged and to detect the 0-to-active transition.
        /// </summary>
        private static int _OEMVar3Val = 0;

        private static readonly Guid DTP_APP_ID = new Guid("00000000-0000-0000-0000-000000000000");

        private const string BIOSATTRIBUTE_PRESTOS3 = "Prestos3";
        private const string BIOSATTRIBUTE_ENABLED = "Enabled";

        /// <summary>
        /// The DTP data types that are requested and subscribed together; ReceiveDtpData handles
        /// instances of both.
        /// </summary>
        private static readonly List<Type> _SubscribingTypes = new List<Type>
        {
            typeof(ProcessInformationSet),
            typeof(CpuThermalData),
        };

        /// <summary>
        /// Serializes Start and Stop so that the enabled flag, the timer and the watcher
        /// registrations change together.
        /// </summary>
        private static object _StartStopLock = new object();
        private static bool _IsEnabledPrestos = false;
        /// <summary>
        /// The foreground process that currently has an entry in _runningProcList, so the handler
        /// can remove it when the foreground changes.
        /// </summary>
        private static uint _LastForegroundProcessId = 0u;

        /// <summary>
        /// These three conditions are all required by IsProcMonitoring; the event handlers set them
        /// to true directly, but set them to false only inside Deactivate under the process lock.
        /// </summary>
        public static bool IsUSTTOptimized = false;
        public static bool IsOnDCMode = false;
        public static bool IsBatteryRSOCAboveThreshold = false;

        /// <summary>
        /// Guards the process map, thermal data, excursion count, the cached OEM value and the
        /// three condition flags used by Activate.
        /// </summary>
        private static object _ProcLockObj = new object();
        /// <summary>
        /// Set only after both the periodic request and the subscription succeed, and
        /// ReceiveDtpData drops incoming data while it is false.
        /// </summary>
        private static bool _IsSubscribeDTP = false;
        private static object _DTPLockObj = new object();

        /// <summary>
        /// Converts the configured percentage into a fraction on every read, so config changes
        /// apply to the next pass; for example, 85 gives 0.85.
        /// </summary>
        private static double _CPU_Temperature_Threshold_Factor => 0.01 * (int) AppPerfConfig.CPUTemperatureThreshold;
        /// <summary>
        /// Read on each evaluation, so a changed CPU utilization threshold applies without a
        /// restart.
        /// </summary>
        private static float _CPU_Utilization_Threshold => (int) AppPerfConfig.CPUUtilizationThreshold;


        /// <summary>
        /// Resolved through the plugin's command router on each access and null if the plugin or
        /// router is not available.
        /// </summary>
        private static IPowerManagement _PowerManagement =>
            Plugin<AppPerformance>.Instance?.CommandRouter?.Get<IPowerManagement>();

        private static IPluginCommandRouter _CommandRouter => Plugin<AppPerformance>.Instance.CommandRouter;
        /// <summary>
        /// True only when all three conditions hold; Activate checks it under _ProcLockObj before
        /// starting the evaluation loop.
        /// </summary>
        public static bool IsProcMonitoring
        {
            get => IsUSTTOptimized && IsOnDCMode && IsBatteryRSOCAboveThreshold;
        }

        /// <summary>
        /// Called from Start after the enabled flag is set, so an exception here is logged while
        /// the manager remains enabled with whatever flags were set before the failure.
        /// </summary>
        private static void Init()
        {
            try
            {
                // The power, battery and USTT registrations are the ones that UnInit reverses in
                // the same grouping.
                SystemPowerWatcher.AddEventArrivedCallback(PowerManagementEventArrived);

                BatteryMonitor.ReportUpdated += BatteryDataOnReportUpdated;
                BatteryMonitor.Init();

                Plugin<AppPerformance>.Instance.RegisterNotifyingEvent(new List<Guid>()
                {
                    SystemPowerConfigurationEvent.USTTStateChanged,
                });

                lock (_ProcLockObj)
                {
                    var report = BatteryMonitor.Report;
                    // Integer percentage, for example 30000 mWh remaining of 60000 mWh full gives
                    // 3000000 / 60000 = 50.
                    var EstimatedChargeRemaining = (report.RemainingCapacityInMilliwattHours * 100) / report.FullChargeCapacityInMilliwattHours;
                    IsBatteryRSOCAboveThreshold = EstimatedChargeRemaining >= (int)AppPerfConfig.BatteryRSOCThreshold;

                    var isSupported = IsPrestos3Supported();

                    IsOnDCMode = !SystemPowerWatcher.IsSystemPluggedIn();

                    // USTT counts as optimized only when the fans are in normal failure mode and
                    // the thermal mode is long-running; any other combination leaves it false.
                    var ustt = _PowerManagement.GetUsttInformation();
                    IsUSTTOptimized = (ustt.FanFailureMode == FanFailureModesEnum.Normal &&
                                       ustt.CurrentThermalMode == ThermalModeEnum.LongRunning);

                    _Logger.Info($"{nameof(PrestosThreeManager)} initialized with IsOnDCMode = {IsOnDCMode}," +
                        $" IsUSTTOptimized = {IsUSTTOptimized}, IsBatteryRSOCAboveThreshold = {IsBatteryRSOCAboveThreshold}" +
                        $" isPrestos3Supported = {isSupported}");
                }
            }
            catch (Exception e)
            {
                _Logger.Error("Init throws", e);
            }
        }

        /// <summary>
        /// Called only from Stop, with no exception handling of its own, so a throw here is caught
        /// by Stop and skips the following Deactivate.
        /// </summary>
        private static void UnInit()
        {
            SystemPowerWatcher.RemoveEventArrivedCallback(PowerManagementEventArrived);

            BatteryMonitor.ReportUpdated -= BatteryDataOnReportUpdated;
            BatteryMonitor.Uninit();

            Plugin<AppPerformance>.Instance.UnRegisterNotifyingEvent(new List<Guid>()
                {
                    SystemPowerConfigurationEvent.USTTStateChanged,
                });
        }

        /// <summary>
        /// Runs on a thread-pool thread 5 seconds after the last foreground change, so rapid
        /// switches collapse into one update for the process left in front.
        /// </summary>
        private static void ForegroundDelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_ProcLockObj)
            {
                // Ignores ticks after Stop and ticks before any foreground process has been
                // reported.
                if (!_IsEnabledPrestos || _CurrentForegroundProcessId <= 0)
                {
                    return;
                }

                // When the foreground has not changed, the existing entry and its measured usage
                // are kept and only Activate runs again.
                if (_LastForegroundProcessId != _CurrentForegroundProcessId)
                {
                    _runningProcList.Remove(_LastForegroundProcessId);

                    var process = System.Diagnostics.Process.GetProcessById(Convert.ToInt32(_CurrentForegroundProcessId));
                    // The new entry starts with 0 usage until a DTP report for this id arrives, so
                    // the next evaluation sees no qualifying process.
                    _runningProcList[_CurrentForegroundProcessId] = new PrestosThreeProcess(process.ProcessName, 0);

                    _LastForegroundProcessId = _CurrentForegroundProcessId;
                }
            }
            // Called outside the lock on every tick that passes the checks; a loop already running
            // makes Activate return early without subscribing again.
            Activate();
        }


        /// <summary>
        /// Does nothing on platforms that fail IsPrestos3Supported, and returns early when already
        /// enabled, so repeated calls are harmless.
        /// </summary>
        public static void Start()
        {
            lock (_StartStopLock)
            {
                try
                {
                    if (!IsPrestos3Supported())
                    {
                        _Logger.Info($"{nameof(PrestosThreeManager)} not support for this platform");
                        return;
                    }

                    if (_IsEnabledPrestos)
                    {
                        return;
                    }

                    _IsEnabledPrestos = true;
                    // Foreground changes reported before the timer below is created are dropped,
                    // because SetForegroundProcessChanged uses null-conditional calls on it.
                    ForegroundWatcherWrapper.Start();
                    // One-shot and disabled until the first foreground change starts it, which
                    // makes each change wait the full 5 seconds.
                    _ForegroundDelayTimer = new System.Timers.Timer
                    {
                        Interval = _FOREGROUND_DELAY_INTERVAL,
                        AutoReset = false,
                        Enabled = false
                    };
                    _ForegroundDelayTimer.Elapsed += ForegroundDelayTimer_Elapsed;

                    Init();
                }
                catch (Exception e)
                {
                    _Logger.Error($"Start throws " + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns at once when not enabled; the Deactivate it starts runs in the background and is
        /// not awaited before the lock is released.
        /// </summary>
        public static void Stop()
        {
            lock (_StartStopLock)
            {
                try
                {
                    if (!_IsEnabledPrestos)
                    {
                        return;
                    }

                    _IsEnabledPrestos = false;
                    ForegroundWatcherWrapper.Stop();
                    // The timer is stopped but kept, and Start replaces it with a new instance on
                    // the next enable.
                    _ForegroundDelayTimer?.Stop();
                    UnInit();
                    Deactivate();
                }
                catch (Exception e)
                {
                    _Logger.Error($"Stop throws " + e.Message);
                }
            }
        }

        /// <summary>
        /// Checks the conditions and starts the loop under the process lock, but subscribes to DTP
        /// outside it, because SubscribeDTP can wait for up to 30 seconds for DTP to become ready.
        /// </summary>
        private static void Activate()
        {
            try
            {
                lock (_ProcLockObj)
                {
                    //Avoid start DTP polling if it is not in DC mode or when USTT/BatteryRSOC is not in the target state
                    if (!IsProcMonitoring)
                    {
                        _Logger.Info($"Failed to start because IsProcMonitoring = {IsProcMonitoring} with " +
                            $"IsOnDCMode = {IsOnDCMode}, IsUSTTOptimized = {IsUSTTOptimized}, IsBatteryRSOCAboveThreshold = {IsBatteryRSOCAboveThreshold}");
                        return;
                    }

                    // False means a loop already exists, and then the DTP subscription step is
                    // skipped as well.
                    if (!StartOEMVarThreeSettingMonitoring())
                    {
                        return;
                    }
                }

                SubscribeDTP();
            }
            catch (Exception e)
            {
                _Logger.Error($"Start throws " + e.Message);
            }
        }

        /// <summary>
        /// Runs on the thread pool so event handlers do not block on the loop shutdown; the
        /// optional action clears a condition flag inside the same lock, so Activate cannot see the
        /// old value between the flag change and the shutdown.
        /// </summary>
        private static Task Deactivate(Action UpdateIsProcMonitoring = null)
        {
            return Task.Run(() =>
            {
                try
                {
                    lock (_ProcLockObj)
                    {
                        UpdateIsProcMonitoring?.Invoke();

                        //Stop the task to force evaluation to go false
                        StopOEMVarThreeSettingMonitoring();

                        //Stopping evaluation keeps the last OEM var 3 state, so need to set it off
                        SetOem3Variable(0);

                        // Clearing the map and the last id makes the next timer tick add a fresh
                        // entry for the current foreground process.
                        _TempExcursionCount = 0;
                        _runningProcList.Clear();
                        _LastForegroundProcessId = 0u;
                    }

                    // Runs outside the process lock, like SubscribeDTP in Activate, because it
                    // takes the separate DTP lock.
                    UnsubscribeDTP();
                }
                catch (Exception e)
                {
                    _Logger.Error($"Deactivate throws " + e.Message);
                }
            });
        }

        /// <summary>
        /// Must be called under _ProcLockObj, which is how Activate calls it; returns true only
        /// when it creates a new loop.
        /// </summary>
        private static bool StartOEMVarThreeSettingMonitoring()
        {
            if (_SetOEMVarThreeTask != null)
            {
                return false;
            }

            // The activity feed entry is logged once for each new loop, not once for each value
            // written.
            SendActivityFeed();

            _TokenSource = new CancellationTokenSource();
            CancellationToken ct = _TokenSource.Token;
            // Passing the token to Task.Run means that a cancellation before the task begins stops
            // it from running at all.
            _SetOEMVarThreeTask = Task.Run(() =>
            {
                _Logger.Info($"{nameof(_SetOEMVarThreeTask)} threadId {Thread.CurrentThread.ManagedThreadId} begins evaluation loop" +
                    $" every {AppPerfConfig.OemVarThreeCheckTimerInterval} seconds...");
                while (!ct.IsCancellationRequested)
                {
                    // Each pass evaluates first and then waits, so the first value is written as
                    // soon as the loop starts.
                    SetOEMVariableThree();

                    // Using a timeout on the delay function to poll the cancel token
                    try
                    {
                        // Waits the configured number of seconds, for example 5 gives 5000 ms;
                        // cancelling the token ends the wait at once with TaskCanceledException.
                        Task.Delay(1000 * (int)AppPerfConfig.OemVarThreeCheckTimerInterval, ct).GetAwaiter().GetResult();
                    }
                    catch (TaskCanceledException)
                    {
                        _Logger.Info("SetOEMVarThreeTask canceled");
                        return;
                    }
                }
                _Logger.Info("SetOEMVarThreeTask ended");
            }, _TokenSource.Token);

            return true;
        }
        /// <summary>
        /// Expects to run under _ProcLockObj, as Deactivate calls it, because Monitor.Wait below
        /// requires the caller to hold that lock.
        /// </summary>
        private static void StopOEMVarThreeSettingMonitoring()
        {
            try
            {
                //Stop SetOEMVarThree Task
                _TokenSource?.Cancel();
                _TokenSource?.Dispose();
                _TokenSource = null;

                // Waits for the loop to exit before the variable is reset, so a last pass of the
                // loop cannot overwrite the 0 written afterwards. The process lock is released
                // while waiting so that a pass waiting on it can finish.
                while (_SetOEMVarThreeTask != null && !_SetOEMVarThreeTask.IsCompleted)
                {
                    System.Threading.Monitor.Wait(_ProcLockObj, 100);
                }
                // Rethrows any exception the loop ended with, and the catch below then still
                // clears the task reference so a later Activate can start a new loop.
                _SetOEMVarThreeTask?.GetAwaiter().GetResult();
                _SetOEMVarThreeTask?.Dispose();
                _SetOEMVarThreeTask = null;
            }
            catch (Exception e)
            {
                _Logger.Debug("StopOEMVarThreeSettingMonitoring failed", e);
                _SetOEMVarThreeTask = null;
            }
        }

        /// <summary>
        /// Picks the first tracked process above the usage threshold, then chooses 0 with no such
        /// process, 3 below the temperature threshold, 2 for the first N passes at or above it and
        /// 1 after that.
        /// </summary>
        private static void SetOEMVariableThree()
        {
            lock (_ProcLockObj)
            {
                // FirstOrDefault on a dictionary returns a default pair whose Value is null when
                // nothing matches, which the null check below handles.
                var procDict = _runningProcList.FirstOrDefault(x => x.Value.procUsage > _CPU_Utilization_Threshold);
                _triggerProcess = procDict.Value;

                if (procDict.Value == null)
                {
                    SetOem3Variable(0);
                    _TempExcursionCount = 0;
                    return;
                }

                // With a 100 °C maximum and a configured value of 90, the threshold is 100 × 0.9 =
                // 90 °C, so a package reading of 89 gives 3 and 90 gives 2 or 1.
                var thresholdTemp = _CpuThermalData.MaximumJunctionTemperatureInCelsius *
                                    _CPU_Temperature_Threshold_Factor;
                if (_CpuThermalData.PackageTemperatureInCelsius < thresholdTemp)
                {
                    // Prestos Aggressive (Temperature is too low)
                    SetOem3Variable(3);
                    _TempExcursionCount = 0;
                    return;
                }

                // With a counter threshold of 3, passes at or above the temperature write 2, 2, 2
                // and then 1 from the fourth pass on; the count stays at 3 while it remains hot.
                if (_TempExcursionCount < (int)AppPerfConfig.TemperatureExcursionCounterThreshold)
                {
                    // Max CPU Throttling
                    SetOem3Variable(2);
                    _TempExcursionCount++;
                    return;
                }

                //Max CPU Speed
                SetOem3Variable(1);
            }
        }
        /// <summary>
        /// Only USTT state changes are handled; the thermal mode is read from the first argument's
        /// text.
        /// </summary>
        public static void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            try
            {
                if (eventId == SystemPowerConfigurationEvent.USTTStateChanged)
                {
                    ThermalModeEnum thermalMode;
                    // If parsing fails, thermalMode keeps the enum's default value and is handled
                    // by the same comparison below.
                    Enum.TryParse(args[0].Value.ToString(), out thermalMode);

                    if(thermalMode == ThermalModeEnum.LongRunning)
                    {
                        // Setting the flag does not activate anything by itself; activation waits
                        // for the next foreground timer tick.
                        IsUSTTOptimized = true;
                    }
                    else
                    {
                        Deactivate(() => { IsUSTTOptimized = false; });
                    }
                }
            }
            catch(Exception e) 
            {
                _Logger.Debug("OnNotification throws", e);
            }
        }

        /// <summary>
        /// Items of any other type are ignored, and single ProcessInformation values are handled as
        /// well as sets.
        /// </summary>
        public static void ReceiveDtpData(List<StampedDatatypeItem> data)
        {
            if (!_IsSubscribeDTP)
            {
                return;
            }

            foreach (var each in data)
            {
                if (each.Value is ProcessInformationSet processInformationSet)
                {
                    _Logger.Debug($"ReceiveDtpData: ProcessInformationSet Count:{processInformationSet.ProcessInfoList.Count} ");
                    UpdateCPUUtilization(processInformationSet);
                }
                else if (each.Value is ProcessInformation processInformation)
                {
                    UpdateCPUUtilization(processInformation);
                }
                else if (each.Value is CpuThermalData thermalData)
                {
                    UpdateCPUThermalData(thermalData);
                }
            }
        }

        /// <summary>
        /// Only fields that carry a value overwrite the stored ones, so the stored temperatures
        /// never become null and partial reports keep the other field.
        /// </summary>
        public static void UpdateCPUThermalData(CpuThermalData thermalData)
        {
            lock (_ProcLockObj)
            {
                if (thermalData.PackageTemperatureInCelsius.HasValue)
                {
                    _CpuThermalData.PackageTemperatureInCelsius = thermalData.PackageTemperatureInCelsius;
                }

                if (thermalData.MaximumJunctionTemperatureInCelsius.HasValue)
                {
                    _CpuThermalData.MaximumJunctionTemperatureInCelsius = thermalData.MaximumJunctionTemperatureInCelsius;
                }

                _Logger.Debug($"CPU ThermalData: PackageTemperatureInCelsius={thermalData.PackageTemperatureInCelsius}, Maximum={thermalData.MaximumJunctionTemperatureInCelsius}");
            }
        }

        /// <summary>
        /// Ids that are missing or not in the map are ignored; a missing id becomes 0, which is
        /// never a key because the timer handler skips process id 0.
        /// </summary>
        public static void UpdateCPUUtilization(ProcessInformation processInfo)
        {
            if (processInfo == null)
            {
                _Logger.Warn("Failed to Update CPUUtilization due to null");
                return;
            }

            lock (_ProcLockObj)
            {
                var dictKey =processInfo.ProcessId.GetValueOrDefault();
                
                if (_runningProcList.ContainsKey(dictKey) && processInfo.ProcessorTimeInSeconds != null && processInfo.SamplingIntervalInSeconds != null)
                {
                    // Usage is processor time over sampling interval as a percentage, for example
                    // 1.5 s over 2 s gives 75; values can exceed 100 when a process uses several
                    // cores, and a zero interval gives 0.
                    var procValPercent = (float) (processInfo.SamplingIntervalInSeconds == 0  ? 0 : (processInfo.ProcessorTimeInSeconds / processInfo.SamplingIntervalInSeconds * 100));

                    _runningProcList[dictKey].procUsage = procValPercent;
                    _Logger.Debug($"Processor Usage: [{dictKey}]: {procValPercent}");
                }
            }
        }

        public static void UpdateCPUUtilization(ProcessInformationSet processInfoSet)
        {
            if (processInfoSet == null)
            {
                _Logger.Warn("Failed to Update CPUUtilization due to null");
                return;
            }

            // Each item takes and releases the process lock on its own, so an evaluation pass can
            // run between items of one set.
            foreach (var processInfo in processInfoSet.ProcessInfoList)
            {
                UpdateCPUUtilization(processInfo);

            }
        }

        /// <summary>
        /// Every call restarts the one-shot timer, so the handler fires only after 5 seconds with
        /// no further change.
        /// </summary>
        public static void SetForegroundProcessChanged(uint processId)
        {
            _CurrentForegroundProcessId = processId;
            _ForegroundDelayTimer?.Stop();
            _ForegroundDelayTimer?.Start();
        }

        /// <summary>
        /// Support needs the BIOS attribute to read "Enabled" in any letter case and the WMI class
        /// to expose WriteOemVariable with at least one parameter; any exception gives false.
        /// </summary>
        public static bool IsPrestos3Supported()
        {
            try
            {
                BiosIntfStatus biosStatus = BiosIntfAgent.GetAttribute(BIOSATTRIBUTE_PRESTOS3, out string biosAttribute);
                if (biosStatus != BiosIntfStatus.SUCCESS)
                {
                    _Logger.Info("Not Support GetBiosAttribute for Prestos3. Status: " + Enum.GetName(typeof(BiosIntfStatus), biosStatus) + ".");
                    return false;
                }

                bool isBiosAttributeEnabled = String.Equals(biosAttribute, BIOSATTRIBUTE_ENABLED, StringComparison.OrdinalIgnoreCase);
                _Logger.Info($"{BIOSATTRIBUTE_PRESTOS3}. Value: {isBiosAttributeEnabled}.");

                if (!isBiosAttributeEnabled)
                {
                    return false;
                }

                using (var ecinterface = new ManagementClass("ROOT/dcim/sysman/ecinterface", "DTTOemFn", null))
                {
                    using (ManagementBaseObject inParams = ecinterface.GetMethodParameters("WriteOemVariable"))
                    {
                        _Logger.Info($"Properties count of MethodParameters. Value: {inParams.Properties.Count}.");
                        return (inParams.Properties.Count > 0);
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Debug("IsPrestos3Supported trow exception.", e);
            }

            return false;
        }

        /// <summary>
        /// Returns true without a WMI call when the cached value already matches; after a failed
        /// write the cache is unchanged, so the next call with the same value tries the write
        /// again.
        /// </summary>
        private static bool SetOem3Variable(int value)
        {
            if (_OEMVar3Val == value)
            {
                return true;
            }

            _Logger.Info($"{nameof(SetOem3Variable)} value:{value}, {nameof(_triggerProcess.procName)} = {_triggerProcess?.procName}," +
                            $" {nameof(_triggerProcess.procUsage)} = {_triggerProcess?.procUsage}," +
                            $" {nameof(_CpuThermalData.PackageTemperatureInCelsius)} = {_CpuThermalData.PackageTemperatureInCelsius}," +
                            $" {nameof(_TempExcursionCount)} = {_TempExcursionCount}");

            try
            {
                using (var ecinterface = new ManagementClass("ROOT/dcim/sysman/ecinterface", "DTTOemFn", null))
                {
                    using (ManagementBaseObject inParams = ecinterface.GetMethodParameters("WriteOemVariable"))
                    {
                        // Writes to the first instance only and returns from inside the loop; with
                        // no instances the method returns false and the cache stays as it was.
                        foreach (ManagementObject instance in ecinterface.GetInstances())
                        {
                            inParams["Index"] = 0x03;
                            inParams["Value"] = value;

                            instance.InvokeMethod("WriteOemVariable", inParams, null);

                            // The activation telemetry is sent only on a change from 0 to an
                            // active value, not on changes between 1, 2 and 3.
                            if (_OEMVar3Val == 0 && value > 0)
                            {
                                SendActivateTelemetryEvent();
                            }

                            _OEMVar3Val = value;
                            // Gains data is sent for every value actually written, including
                            // writes of 0.
                            SendGainsData();
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Debug("SetOem3Variable trow exception.", e);
            }

            return false;
        }

        /// <summary>
        /// Reads the variable as the byte at index 3 of the output buffer, uses 0 when the reported
        /// length is 3 or less, and updates the cache; it returns -1 if no instance answers or the
        /// call throws.
        /// </summary>
        private static int GetOem3Variable()
        {
            try
            {
                using (var ecinterface = new ManagementClass("ROOT/dcim/sysman/ecinterface", "DTTOemFn", null))
                {
                    foreach (ManagementObject instance in ecinterface.GetInstances())
                    {
                        var outParams = instance.InvokeMethod("ReadOemVariable", null, null);
                        if (outParams != null)
                        {
                            var outLen = (uint)outParams.GetPropertyValue("VarOutLen");
                            byte[] outVal = (byte[])outParams.GetPropertyValue("VarOut");
                            byte valueToRead = outLen > 0x03 ? outVal[0x03] : (byte)0;

                            _Logger.Info($"{nameof(GetOem3Variable)} value:{valueToRead}");
                            _OEMVar3Val = valueToRead;

                            return valueToRead;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _Logger.Debug("GetOem3Variable trow exception.", e);
            }

            return -1;  // Unknown value
        }

        /// <summary>
        /// Exceptions from logging the feed entry are caught so that they cannot stop the loop from
        /// starting.
        /// </summary>
        private static void SendActivityFeed()
        {
            try
            {
                _Logger.ActivityNormal(
                    PerformanceFeedStatus.Succeeded,
                    "PerfFeed_Feature_Title_Applications",
                    "APPLICATIONS",
                    "PerfFeed_Adaptive_Workload_Optimization_Activated",
                    "Adaptive Optimization was activated to improve your foreground application performance."
                );
            }
            catch(Exception e)
            {
                _Logger.Debug($"SendActivityFeed throws", e);
            }
        }

        private static void SendGainsData()
        {
            try
            {
                _CommandRouter?.Get<IGains>()
                            ?.SendGainsData(new AdaptiveWorkloadOptimizationEntry());
            }
            catch (Exception e)
            {
                _Logger.Debug($"SendGainsData throws", e);
            }
        }

        /// <summary>
        /// Moving onto battery only sets the flag, and activation waits for the next foreground
        /// timer tick; moving onto AC deactivates in the background.
        /// </summary>
        private static void PowerManagementEventArrived(object sender, EventArrivedEventArgs e)
        {
            if (!SystemPowerWatcher.IsSystemPluggedIn())
            {
                _Logger.Info($"{nameof(AppPerformance)}, PowerManagementEventArrived on DC power");
                IsOnDCMode = true;
                return;
            }

            _Logger.Info($"{nameof(AppPerformance)}, PowerManagementEventArrived on AC power");
            Deactivate(() => { IsOnDCMode = false; });
        }

        /// <summary>
        /// Each report below the threshold runs Deactivate even when the flag is already false,
        /// which only repeats the resets and writes nothing when the cached value is already 0.
        /// </summary>
        private static void BatteryDataOnReportUpdated(object sender, EventArgs e)
        {
            try
            {
                var report = BatteryMonitor.Report;
                var EstimatedChargeRemaining = (report.RemainingCapacityInMilliwattHours * 100) / report.FullChargeCapacityInMilliwattHours;
                _Logger.Debug($"Battery percentage: {EstimatedChargeRemaining} %");

                if (EstimatedChargeRemaining >= (int)AppPerfConfig.BatteryRSOCThreshold)
                {
                    if (!IsBatteryRSOCAboveThreshold)
                    {
                        _Logger.Info($"Battery percentage changed: now at {EstimatedChargeRemaining} %");
                        IsBatteryRSOCAboveThreshold = true;
                    }
                }
                else
                {
                    Deactivate(() =>
                    {
                        if (IsBatteryRSOCAboveThreshold)
                        {
                            _Logger.Info($"Battery percentage changed: now at {EstimatedChargeRemaining} %");
                            IsBatteryRSOCAboveThreshold = false;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug($"{nameof(BatteryDataOnReportUpdated)} throws", ex);
            }
        }

        private static void SubscribeDTP()
        {
            // Waits up to 5 minutes for the DTP lock; if that times out, the method returns
            // without subscribing and without any log entry.
            if (System.Threading.Monitor.TryEnter(_DTPLockObj, new TimeSpan(0, 5, 0)))
            {
                try
                {
                    // An existing subscription makes repeated Activate calls return here without
                    // contacting DTP.
                    if (_IsSubscribeDTP)
                    {
                        return;
                    }

                    _Logger.Info("SubscribeDTP");
                    IDtpAdapter dtpAdapter = _CommandRouter.Get<IDtpAdapter>();
                    TimeSpan interval = TimeSpan.FromDays(30);

                    if (!dtpAdapter.IsDtpInstalled())
                    {
                        _Logger.Error("DTP is not installed ");
                        return;
                    }

                    int retryDtpReady = 10;
                    // Checks up to 11 times with 3-second sleeps between them, about 30 seconds in
                    // all, and then goes on whether or not DTP reports ready.
                    while (!dtpAdapter.IsDtpReady() && retryDtpReady-- > 0)
                    {
                        _Logger.Info("IsDtpReady is checking...");
                        Thread.Sleep(3000);
                    }

                    // Removes any earlier subscription and periodic request for this application
                    // id before requesting new ones, so the two are not registered twice.
                    dtpAdapter.Unsubscribe(DTP_APP_ID, _SubscribingTypes);
                    dtpAdapter.CancelPeriodicRequests(DTP_APP_ID, _SubscribingTypes);
                    if (!dtpAdapter.RequestPeriodicCollections(DTP_APP_ID, _SubscribingTypes, interval, 10u))
                    {
                        _Logger.Error("RequestPeriodicCollections failed");
                        return;
                    }

                    if (!dtpAdapter.Subscribe(DTP_APP_ID, typeof(IAppPerformance), _SubscribingTypes))
                    {
                        _Logger.Error($"DTP Subscribe failed");
                        return;
                    }

                    // The flag is set only after both calls succeed; on any failure it stays
                    // false, so the next Activate tries the whole sequence again.
                    _IsSubscribeDTP = true;
                    _Logger.Info("SubscribeDTP Done");
                }
                catch (Exception e)
                {
                    _Logger.Error("SubscribeDTP failed " + e.Message);
                }
                finally
                {
                    System.Threading.Monitor.Exit(_DTPLockObj);
                }

            }
        }

        private static void UnsubscribeDTP()
        {
            // Uses the same lock and timeout as SubscribeDTP, so subscribing and unsubscribing
            // never overlap.
            if (System.Threading.Monitor.TryEnter(_DTPLockObj, new TimeSpan(0, 5, 0)))
            {
                try
                {
                    if (!_IsSubscribeDTP)
                    {
                        return;
                    }

                    _Logger.Info("UnsubscribeDTP");
                    // Both calls mirror the two registrations made in SubscribeDTP, for the same
                    // application id and types.
                    _CommandRouter.Get<IDtpAdapter>().Unsubscribe(DTP_APP_ID, _SubscribingTypes);
                    _CommandRouter.Get<IDtpAdapter>().CancelPeriodicRequests(DTP_APP_ID, _SubscribingTypes);

                    _IsSubscribeDTP = false;
                    _Logger.Info("UnsubscribeDTP Done");
                }
                catch (Exception e)
                {
                    _Logger.Error("UnsubscribeDTP failed " + e.Message);
                }
                finally
                {
                    System.Threading.Monitor.Exit(_DTPLockObj);
                }
            }
        }

        /// <summary>
        /// Sends one event for each tracked process, with its name, usage and the current package
        /// temperature.
        /// </summary>
        private static void SendActivateTelemetryEvent()
        {
            try
            {
                var processList = new List<KeyValuePair<uint, PrestosThreeProcess>>();
                lock (_ProcLockObj)
                {
                    // Takes a snapshot of the map under the lock, so the sends below iterate over
                    // a copy.
                    processList = _runningProcList.ToList();
                }

                processList.ForEach(proc => {

                    var telemetryEvent = new PrestosThreeActivateEvent(proc.Value.procName,
                                                                        proc.Value.procUsage, 
                                                                        _CpuThermalData.PackageTemperatureInCelsius);

                    // Nothing is sent when the router or the telemetry service is unavailable.
                    _CommandRouter?.Get<ITelemetry>()?.Send(telemetryEvent);
                });
            }
            catch (Exception e)
            {
                _Logger.Error("SendActivateTelemetryEvent failed " + e.Message);
            }
        }
    }
}
