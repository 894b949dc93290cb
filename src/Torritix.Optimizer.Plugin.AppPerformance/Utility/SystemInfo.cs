/*
 * Lists running processes by joining Process.GetProcesses with WMI Win32_Process rows on process
 * id, keeping only those with a known executable path and, when a filter is given, whose
 * executable file name is in it.
 */
using Torritix.Obviria.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;

namespace Torritix.Optimizer.Plugin.AppPerformance.Utility
{
    /// <summary>
    /// System information
    /// </summary>
    internal sealed class SystemInfo
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemInfo));
        
        /// <summary>
        /// Function to return a List of ProcessData objects representing the currently
        /// running processes on the system
        /// </summary>
        /// <returns></returns>
        public static List<ProcessData> GetRunningProcessList(List<string> processNamesFilter = null)
        {
            using (var managementObjectSearcher = new ManagementObjectSearcher(
            "SELECT ProcessId, ExecutablePath, SessionId, ParentProcessId FROM Win32_Process"))
            using (var managementObjects = managementObjectSearcher.Get())
            {
                // ProcessId arrives boxed as UInt32, so it is unboxed to that type before the cast
                // to int. The filter match is case-insensitive on the file name, e.g.
                // "notepad.exe" matches "C:\Windows\NOTEPAD.EXE". ToList runs the query before the
                // WMI collection is disposed.
                return (from proc in Process.GetProcesses()
                        join managementObject in managementObjects.Cast<ManagementObject>() on proc.Id equals
                            (int)(UInt32)managementObject["ProcessId"]
                        where managementObject["ExecutablePath"] != null
                              && !proc.HasExited
                              && (processNamesFilter == null
                                  || processNamesFilter.Contains(Path.GetFileName((string)managementObject["ExecutablePath"]), StringComparer.OrdinalIgnoreCase))
                        select new ProcessData()
                        {
                            // ProcessName keeps the extension, unlike Process.ProcessName; a
                            // SessionId or ParentProcessId that is missing or unparsable becomes
                            // 0.
                            ProcessName = Path.GetFileName((string)managementObject["ExecutablePath"]),
                            Id = proc.Id,
                            SessionId = int.TryParse(managementObject["SessionId"]?.ToString(), out var sessionId) ? sessionId : 0,
                            ParentId = int.TryParse(managementObject["ParentProcessId"]?.ToString(), out var parentProcessId) ? parentProcessId : 0,
                        }).ToList();
            }
        }
    }
}
