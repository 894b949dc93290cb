using Torritix.Obviria.Logger;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;
using Torritix.Optimizer.Plugin.AppPerformance.SystemSnapshot;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Torritix.Optimizer.Plugin.AppPerformance.Prestos
{
    /// <summary>
    /// Prioritize foreground applications. While started, a foreground process that a stored
    /// profile names gets that profile's knobs: its process priority (System.ProcessPriority,
    /// "name:level") here, every other knob through KnobProxy. When the foreground moves on, the
    /// priority is given back and KnobProxy reverts its knobs to the values it replaced. The system
    /// settings are kept in the snapshot before the first change, and RevertPrestosKnobs restores it.
    /// </summary>
    internal sealed class PrestosManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PrestosManager));

        private static readonly IProfileStore _ProfileStore = ProfileStore.Instance;

        private static readonly object _Lock = new object();

        /// <summary>
        /// Processes whose priority was changed, with the priority to give back.
        /// </summary>
        private static readonly Dictionary<int, ProcessPriorityClass> _OriginalPriorities = new Dictionary<int, ProcessPriorityClass>();

        private static bool _IsStarted;

        /// <summary>
        /// The foreground process whose profile is applied; 0 for none.
        /// </summary>
        private static int _AppliedProcessId;

        public static void Start()
        {
            lock (_Lock)
            {
                if (_IsStarted)
                {
                    return;
                }

                _IsStarted = true;
                _Logger.Info($"{nameof(Start)}: Prestos started");
            }

            try
            {
                ForegroundWatcherWrapper.Start();
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(Start)}: Failed to start watching the foreground", e);
            }
        }

        public static void Stop()
        {
            lock (_Lock)
            {
                if (!_IsStarted)
                {
                    return;
                }

                _IsStarted = false;
                RevertAppliedProfile();
                RestorePriorities();
                _Logger.Info($"{nameof(Stop)}: Prestos stopped");
            }

            try
            {
                ForegroundWatcherWrapper.Stop();
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(Stop)}: Failed to stop watching the foreground", e);
            }
        }

        /// <summary>
        /// Gives every changed priority back and restores the system snapshot.
        /// </summary>
        public static void RevertPrestosKnobs()
        {
            lock (_Lock)
            {
                _AppliedProcessId = 0;
                RestorePriorities();
                var result = SnapshotManager.ApplySnapshot(true);
                _Logger.Info($"{nameof(RevertPrestosKnobs)}: Snapshot restored with {result.GetType().Name}");
            }
        }

        public static void SetForegroundProcessChanged(int processId)
        {
            lock (_Lock)
            {
                if (!_IsStarted || processId == _AppliedProcessId)
                {
                    return;
                }

                RevertAppliedProfile();
                Profile profile = FindProfile(processId, out Process process);
                if (profile == null)
                {
                    return;
                }

                SnapshotManager.TakeSnapshot();
                _Logger.Info($"{nameof(SetForegroundProcessChanged)}: Apply profile {profile.Guid} to {profile.Process} ({processId})");
                foreach (KnobActionSet knob in profile.Policies.Where(policy => policy?.KnobAction?.Set != null).SelectMany(policy => policy.KnobAction.Set))
                {
                    try
                    {
                        KnobStatus status = knob.Name == PolicyFactory.SystemPolicyProcessPriority
                            ? SetPriority(process, knob.Value)
                            : KnobProxy.SetKnob(knob.Name, knob.Value);
                        _Logger.Info($"{nameof(SetForegroundProcessChanged)}: {knob.Name}={knob.Value} {status}");
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"{nameof(SetForegroundProcessChanged)}: Failed to set {knob.Name}={knob.Value}", e);
                    }
                }

                _AppliedProcessId = processId;
            }
        }

        /// <summary>
        /// Running processes that a profile names get the profile's process priority at once.
        /// </summary>
        public static void TryToApplyPrestosByProcesses(List<ProcessData> processes)
        {
            lock (_Lock)
            {
                if (!_IsStarted)
                {
                    return;
                }

                foreach (ProcessData processData in processes)
                {
                    KnobActionSet knob = _ProfileStore.GetProfilesByProcessName(processData.ProcessName)
                        .OrderBy(profile => profile, new ProfileComparer())
                        .SelectMany(profile => profile.Policies).Where(policy => policy?.KnobAction?.Set != null)
                        .SelectMany(policy => policy.KnobAction.Set).FirstOrDefault(set => set.Name == PolicyFactory.SystemPolicyProcessPriority);
                    try
                    {
                        if (knob != null)
                        {
                            SetPriority(Process.GetProcessById(processData.Id), knob.Value);
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Warn($"{nameof(TryToApplyPrestosByProcesses)}: Failed to set priority of {processData.ProcessName} ({processData.Id}): {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// The first profile (ProfileComparer's order) naming the process's executable; null when
        /// none does or the process is gone.
        /// </summary>
        private static Profile FindProfile(int processId, out Process process)
        {
            process = null;
            try
            {
                process = Process.GetProcessById(processId);
                string processName = Path.GetFileName(process.MainModule?.FileName);
                return _ProfileStore.GetProfilesByProcessName(processName).OrderBy(profile => profile, new ProfileComparer()).FirstOrDefault();
            }
            catch (Exception e)
            {
                _Logger.Warn($"{nameof(FindProfile)}: Process {processId} is not accessible: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Sets the priority class the value's level names ("app.exe:high" gives High); the first
        /// change of a process keeps its priority to give back.
        /// </summary>
        private static KnobStatus SetPriority(Process process, string value)
        {
            string level = value?.Substring(value.LastIndexOf(':') + 1);
            if (!Enum.TryParse(level, true, out ProcessPriorityClass priority))
            {
                return KnobStatus.Failed;
            }

            if (!_OriginalPriorities.ContainsKey(process.Id))
            {
                _OriginalPriorities[process.Id] = process.PriorityClass;
            }

            process.PriorityClass = priority;
            return KnobStatus.Success;
        }

        private static void RevertAppliedProfile()
        {
            if (_AppliedProcessId == 0)
            {
                return;
            }

            _Logger.Info($"{nameof(RevertAppliedProfile)}: Revert the knobs applied for process {_AppliedProcessId}");
            RestorePriority(_AppliedProcessId);
            _AppliedProcessId = 0;
            try
            {
                KnobProxy.RevertToLastKnobs();
            }
            catch (Exception e)
            {
                _Logger.Error($"{nameof(RevertAppliedProfile)}: Failed to revert the knobs", e);
            }
        }

        private static void RestorePriorities()
        {
            foreach (int processId in _OriginalPriorities.Keys.ToList())
            {
                RestorePriority(processId);
            }
        }

        private static void RestorePriority(int processId)
        {
            if (!_OriginalPriorities.TryGetValue(processId, out ProcessPriorityClass priority))
            {
                return;
            }

            _OriginalPriorities.Remove(processId);
            try
            {
                Process.GetProcessById(processId).PriorityClass = priority;
            }
            catch (Exception e)
            {
                _Logger.Debug($"{nameof(RestorePriority)}: Process {processId} is gone: {e.Message}");
            }
        }
    }
}
