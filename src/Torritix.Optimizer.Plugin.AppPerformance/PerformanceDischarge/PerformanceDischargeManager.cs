/*
 * Turns the IBattery.PerformanceDischargeMode setting on while any process whose executable file
 * name is on a fixed list runs, but only while the power mode (EPP) is BatteryOptimized or
 * LowPowerBattery and the system is not plugged in. Start subscribes to process start/stop and
 * power events, scans the running processes and overrides the battery persona. Tracked process IDs
 * live in a shared dictionary with a counter, and the setting is written only when the first
 * process joins or the last one leaves. Power events re-evaluate the environment, then either
 * rescan or release every tracked process. Stop unsubscribes, releases everything and reverts the
 * persona. Start must run first, since it creates the dictionary that the other methods use.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.BatteryExtender;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using LorveVan;
using LorveVan.ManagementEvent;
using Torritix.Optimizer.Plugin.AppPerformance;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;

namespace Torritix.Optimizer.Plugin.AppPerformance.PerformanceDischarge
{
    /// <summary>
    /// performance Discharge.
    /// </summary>
    internal sealed class PerformanceDischargeManager
    {
        private static readonly ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(PerformanceDischargeManager));

        /// <summary>
        /// Serializes Start, Stop and the environment check in OnEnvStatusChange; the per-process
        /// enable and disable paths run outside it and rely on the concurrent dictionary and
        /// Interlocked instead.
        /// </summary>
        private static object _Lock = new object();
        /// <summary>
        /// Last EnvSupported value acted on, so OnEnvStatusChange rescans or deactivates only when
        /// the environment flips.
        /// </summary>
        private static bool _WasActive = false;
        /// <summary>
        /// Number of entries in _CurrentPdActiveApp; the setting is written only on the 0→1 and 1→0
        /// transitions, and Interlocked keeps concurrent process events from losing updates.
        /// </summary>
        private static int _CurrentCount = 0;
        private static SettingsName _PdEnable = new SettingsName("IBattery.PerformanceDischargeMode");

        /// <summary>
        /// Compared case-insensitively against the file name of each process's main module path,
        /// not against Process.ProcessName, so "ACAD.EXE" matches but a renamed executable does
        /// not.
        /// </summary>
        private static List<string> _ISVFileList = new List<string>
        {
            "sldworks.exe",
            "CNEXT.exe",
            "acad.exe",
            "Inventor.exe",
            "ugraf.exe",
            "Revit.exe",
            "revitworker.exe",
            "Parametric.exe",
            "Illustrator.exe",
            "indesign.exe",
            "XD.exe",
            "Photoshop.exe",
            "Afterfx.exe",
            "Lightroom.exe",
            "Adobe Premiere Pro.exe"
        };

        /// <summary>
        /// Prevents a double Start or Stop and makes TryToApplyByProcessId return early after Stop.
        /// </summary>
        private static bool _IsEnabled;
        /// <summary>
        /// Keyed by process ID; only the keys are used, and the value is always 1.
        /// </summary>
        private static ConcurrentDictionary<int, int> _CurrentPdActiveApp;

        /// <summary>
        /// True when EPP is BatteryOptimized or LowPowerBattery and the system is not plugged in;
        /// recomputed by UpdateEnvSupported.
        /// </summary>
        private static bool EnvSupported = false;
        private static IPluginCommandRouter _CommandRouter => Plugin<AppPerformance>.Instance.CommandRouter;

        public static void Start()
        {
            lock (_Lock)
            {
                if (_IsEnabled)
                {
                    return;
                }

                // A new empty dictionary on each Start; Stop has already removed every entry from
                // the previous one through DeactivateAll.
                _CurrentPdActiveApp = new ConcurrentDictionary<int, int>();

                _Logger.Info($"Start: Performance Discharge Start");
                // Events are subscribed before the initial scan, so processes that start during it
                // are still seen; if both paths reach the same PID, TryAdd ignores the second one.
                MonitorController.ProcessStartedEvent += OnProcessStarted;
                MonitorController.ProcessStoppedEvent += OnProcessStopped;

                SystemPowerWatcher.AddEventArrivedCallback(PowerManagementEventArrived);
                PowerSaver.EventOccurred += PowerSaver_EventOccurred;

                // Reset to match the new empty dictionary.
                _CurrentCount = 0;

                // Runs while _Lock is held; C# locks are reentrant, so the lock taken inside
                // OnEnvStatusChange does not block.
                OnEnvStatusChange();
                // A failed persona override is only logged and does not stop _IsEnabled from being
                // set.
                try
                {
                    _Logger.Info($"Override HighPerformanceUser Persona for Performance Discharge");
                    _CommandRouter.Get<IBatteryExtender>().OverridePersona("HighPerformanceUser");
                }
                catch (Exception e)
                {
                    _Logger.Error($"Failure: {e.Message}");
                }
                _IsEnabled = true;
            }
        }

        private static void OnEnvStatusChange()
        {
            lock (_Lock)
            {
                // Only the comparison and the update of _WasActive run under the lock; the scan or
                // DeactivateAll below runs after it is released. Example: unplugging while EPP is
                // BatteryOptimized turns EnvSupported from false to true, so running processes are
                // scanned; a later event with the same state returns here.
                UpdateEnvSupported();
                if (_WasActive == EnvSupported)
                {
                    return;
                }

                _WasActive = EnvSupported;
            }

            if (EnvSupported)
            {
                _Logger.Info($"PerformanceDischargeManager is active for running processes. ");
                Stopwatch _watch = new Stopwatch();
                _watch.Start();
                // Each listed process is looked up again by ID; an exception for any one of them,
                // such as one that exited in between, is swallowed so the scan goes on.
                foreach (ProcessData p in Utility.SystemInfo.GetRunningProcessList(null))
                {
                    try
                    {
                        Process proc = Process.GetProcessById(p.Id);
                        if (!proc.HasExited && IsTargetApplication(proc))
                        {
                            EnableByProcessID(proc.Id, proc.ProcessName);
                        }
                    }
                    catch
                    {

                    }
                }
                _watch.Stop();
                _Logger.Info($"{nameof(PerformanceDischargeManager)} is active for running processes. duration:  {_watch.ElapsedMilliseconds}ms");
            }
            else
            {
                _Logger.Info($"PerformanceDischargeManager Deactivate All");
                DeactivateAll();
            }
        }

        private static void DeactivateAll()
        {
            // Keys are copied with ToArray because DisableByProcessID removes entries during the
            // loop; the empty name is used only in the log line.
            foreach (int processId in _CurrentPdActiveApp.Keys.ToArray() )
            {
                DisableByProcessID(processId, string.Empty);
            }
        }


        private static void UpdateEnvSupported()
        {
            EffectivePowerMode currentEpp = (EffectivePowerMode)_CommandRouter?.Get<ISettings>().GetValue(new SettingsName("IPowerManager.Settings.EPP"));
            EnvSupported = (currentEpp == EffectivePowerMode.BatteryOptimized || currentEpp == EffectivePowerMode.LowPowerBattery) &&
                                !(SystemPowerWatcher.IsSystemPluggedIn());
        }


        /// <summary>
        /// Both power callbacks only re-evaluate the environment; the event payload is logged and
        /// nothing more.
        /// </summary>
        private static void PowerSaver_EventOccurred(object sender, EffectivePowerMode e)
        {
            _Logger.Info($"{nameof(PowerSaver_EventOccurred)} {e}");
            OnEnvStatusChange();
        }

        private static void PowerManagementEventArrived(object sender, EventArrivedEventArgs e)
        {
            _Logger.Info("PowerManagementEventArrived");
            OnEnvStatusChange();
        }

        private static void EnableByProcessID(int processId, string processName)
        {
            // TryAdd turns a repeat for the same PID into a no-op, so each process is counted
            // once.
            if (_CurrentPdActiveApp.TryAdd(processId,1))
            {
                _Logger.Info($"{processId}:{processName} Add into PD");

                // Only the first tracked process (count 0→1) writes the setting and may show a
                // toast; later processes only join the dictionary.
                if (Interlocked.Increment(ref _CurrentCount) == 1)
                {
                    var result = _CommandRouter.Get<ISettings>()?.SetValue(_PdEnable, true);
                    _Logger.Info($"{processId}:{processName} Enable Performance Discharge. Result={result}");

                    if (result.IsSucceeded())
                    {
                        // The toast is posted only if the write succeeded and
                        // Settings.PDNotification is on; it carries an Esc key.
                        if (Settings.PDNotification.Value)
                        {
                            _Logger.Info($"{processId}:{processName}, send notification for PD enabled");
                            var template = new GenericDialogTemplate("AppPerformanceDischargeNotification", "IAppPerformance", "Overlay_AppPerformance_Discharge_Title", string.Empty);
                            template.AddKey("Overlay_Esc", "Esc", PressKey.Esc);
                            var addResult = _CommandRouter?.Get<IToast>()?.Add(template.ToToast());

                            if (addResult != ToastAddRemoveResult.Success)
                            {
                                _Logger.Error($"sent PD notification failed with code {addResult}");
                            }

                            return;
                        }
                    }
                    else
                    {
                        // The process stays tracked and the count stays raised, so the next
                        // process sees a count above 1 and does not attempt the write again.
                        _Logger.Error($"set PD failed : reason={(result as FailResult)?.Reason}");
                    }
                }
            }
        }

        private static void DisableByProcessID(int processId, string processName)
        {
            if (!_CurrentPdActiveApp.ContainsKey(processId))
            {
                return;
            }

            // ContainsKey above is only a quick exit; TryRemove decides, so when two callers race
            // on one PID only one decrements.
            if (_CurrentPdActiveApp.TryRemove(processId, out _))
            {
                _Logger.Info($"{processId}:{processName} Remove from PD");

                // The last removal (count 1→0) writes the setting back to false.
                if (Interlocked.Decrement(ref _CurrentCount) == 0)
                {
                    var result = _CommandRouter.Get<ISettings>()?.SetValue(_PdEnable, false);
                    _Logger.Info($"{processId}:{processName} Disable Performance Discharge. Result={result}");
                }
            }
        }

        private static Task OnProcessStopped(ProcessEventArgs e)
        {
            // Stops are handled even when the environment is unsupported, so tracked processes are
            // still released.
            return Task.Run(() =>
            {
                DisableByProcessID(e.ProcessId, e.ProcessName); 
            });
        }

        private static Task OnProcessStarted(ProcessEventArgs e)
        {
            // Starts are ignored while the environment is unsupported; processes already running
            // are picked up by the scan in OnEnvStatusChange once it becomes supported.
            if (!EnvSupported) return Task.CompletedTask;

            return Task.Run(() =>
            {
                TryToApplyByProcessId(e.ProcessId);
            });
        }

        /// <summary>
        /// if process matches the ISV list, active performance discharge.
        /// </summary>
        /// <param name="processId"></param>
        private static void TryToApplyByProcessId(int processId)
        {
            if (!_IsEnabled)
                return;
            try
            {
                Process proc = Process.GetProcessById(processId);
                if (proc != null)
                {
                    if (!proc.HasExited)
                    {
                        // EnvSupported is checked again because it may have changed after the work
                        // was queued; a process that no longer qualifies is removed, which does
                        // nothing if it was never added.
                        if (EnvSupported && IsTargetApplication(proc))
                        {
                            EnableByProcessID(processId,proc.ProcessName);
                        }
                        else
                        {
                            DisableByProcessID(processId, proc.ProcessName);
                        }
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Lookup failures, such as a process that has already exited, are logged only at
                // debug level.
                _Logger.Debug("Failed to TryToApplyByProcessId " + ex.Message);
            }
        }


        /// <summary>
        /// stop performance discharge, and restart power related settings.
        /// </summary>
        public static void Stop()
        {
            lock (_Lock)
            {
                if (!_IsEnabled)
                    return;
                _Logger.Info($"Stop: Stop");
                // Clearing the flag and unsubscribing first stop new events from arriving before
                // every tracked process is released, which turns the setting off with the last
                // one.
                _IsEnabled = false;
                MonitorController.ProcessStartedEvent -= OnProcessStarted;
                MonitorController.ProcessStoppedEvent -= OnProcessStopped;

                SystemPowerWatcher.RemoveEventArrivedCallback(PowerManagementEventArrived);
                PowerSaver.EventOccurred -=  PowerSaver_EventOccurred;
                DeactivateAll();
                // Reset so that the next Start's OnEnvStatusChange acts on the current state even
                // if it matches the state before Stop.
                _WasActive = false;
                try
                {
                    _Logger.Info($"Revert the persona for Performance Discharge");
                    // An empty persona name reverts the override made in Start.
                    _CommandRouter.Get<IBatteryExtender>().OverridePersona("");
                }
                catch (Exception e)
                {
                    _Logger.Error($"Failure: {e.Message}");
                }
            }

        }

        /// <summary>
        /// check the running process
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private static bool IsTargetApplication(Process p)
        {
            try
            {
                // Reading MainModule can throw for processes whose modules cannot be read; those
                // are logged and treated as non-targets.
                string fileName = System.IO.Path.GetFileName(p.MainModule?.FileName);
                return _ISVFileList.Contains(fileName, StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                _Logger.Warn($"{nameof(IsTargetApplication)}: Failed to check target process " + ex.Message);
                return false;
            }

        }

    }

}
