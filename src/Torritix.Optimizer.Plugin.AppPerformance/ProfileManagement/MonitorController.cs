/*
 * Turns process start and stop notifications from ProcessWatcher into the static
 * ProcessStartedEvent and ProcessStoppedEvent. StartMonitoring snapshots the running processes,
 * subscribes the two handlers, then applies prestos to the snapshot in the background.
 * StopMonitoring unsubscribes the same handlers. Both take the same lock, so a start and a stop
 * never interleave.
 */
using Torritix.Obviria.Logger;
using LorveVan.ManagementEvent;
using Torritix.Optimizer.Plugin.AppPerformance.Prestos;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    internal sealed class MonitorController
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(MonitorController));

        /// <summary>
        /// Every add, remove and process-list call goes through these delegate fields, which are
        /// bound once to ProcessWatcher and SystemInfo methods.
        /// </summary>
        private static readonly Action<EventArrivedEventHandler> _AddProcessStartEventCallback = ProcessWatcher.AddStartEventCallback;

        private static readonly Action<EventArrivedEventHandler> _RemoveProcessStartEventCallback = ProcessWatcher.RemoveStartEventCallback;

        private static readonly Action<EventArrivedEventHandler> _AddProcessStopEventCallback = ProcessWatcher.AddStopEventCallback;

        private static readonly Action<EventArrivedEventHandler> _RemoveProcessStopEventCallback = ProcessWatcher.RemoveStopEventCallback;

        private static readonly Func<List<string>, List<ProcessData>> _GetRunningProcessList = SystemInfo.GetRunningProcessList;

        /// <summary>
        /// Static events, so subscribers attach to the class itself and stay attached until they
        /// unsubscribe.
        /// </summary>
        public static event ProcessEventHandler ProcessStartedEvent;

        public static event ProcessEventHandler ProcessStoppedEvent;

        private static readonly object _LockMonitoringObj = new object();

        /// <summary>
        /// With no subscribers, the null-conditional invoke does nothing.
        /// </summary>
        private static void OnProcessStarted(ProcessEventArgs e)
        {
            ProcessStartedEvent?.Invoke(e);
        }

        private static void OnProcessStopped(ProcessEventArgs e)
        {
            ProcessStoppedEvent?.Invoke(e);
        }

        public static bool StartMonitoring()
        {
            lock (_LockMonitoringObj)
            {
                try
                {
                    // The snapshot is taken before subscribing, so a process that starts
                    // afterwards reaches subscribers through ProcessStartedEvent instead.
                    var processList = _GetRunningProcessList(null);
                    _AddProcessStartEventCallback(ProcessStarted);
                    _AddProcessStopEventCallback(ProcessStopped);
                    // The prestos work runs on a thread-pool task, so the lock is released right
                    // away; exceptions thrown inside the task are not caught here and do not
                    // change the return value.
                    Task.Run(() =>
                    {
                        PrestosManager.TryToApplyPrestosByProcesses(processList);
                    });
                }
                catch (Exception e)
                {
                    _Logger.Error("StartMonitoring: Failed to start monitoring", e);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Removes exactly the handler methods that StartMonitoring added.
        /// </summary>
        public static bool StopMonitoring()
        {
            lock (_LockMonitoringObj)
            {
                try
                {
                    _RemoveProcessStartEventCallback(ProcessStarted);
                    _RemoveProcessStopEventCallback(ProcessStopped);
                }
                catch (Exception e)
                {
                    _Logger.Error("StopMonitoring: Failed to stop monitoring", e);
                    return false;
                }
                return true;
            }
        }

        private static void ProcessStarted(object sender, EventArrivedEventArgs e)
        {
            // A null ProcessName gives a null name, and a null ProcessID gives 0, because
            // Convert.ToInt32(null) returns 0.
            OnProcessStarted(new ProcessEventArgs((string)e?.NewEvent["ProcessName"], Convert.ToInt32(e?.NewEvent["ProcessID"])));
        }

        private static void ProcessStopped(object sender, EventArrivedEventArgs e)
        {
            OnProcessStopped(new ProcessEventArgs((string)e?.NewEvent["ProcessName"], Convert.ToInt32(e?.NewEvent["ProcessID"])));
        }
    }
}
