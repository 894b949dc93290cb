/*
 * Wraps a native collector library that samples per-process CPU, memory, GPU and disk use and
 * reports the top processes for each sample. Start and stop calls pass straight through. Reading
 * follows a fixed order: open the report to learn its size, fetch each index into fresh five-slot
 * buffers, then release the report. Each native call sits behind a wrapper that logs any managed
 * exception and returns E_FAIL, so callers only need to check for a non-zero result. Samples
 * inside the configured workload window become PerformanceCounter arrays keyed by minute offset in
 * the caller's workload objects, and PerformanceUtilizationToProcessNames turns those arrays into
 * filtered name lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;

namespace Torritix.Optimizer.Plugin.Analytics
{
    /// <summary>
    /// Element type of the buffers that the native GetData call fills. The marshaler copies each
    /// entry as a BSTR name followed by a double with Pack = 1, so the field order and types here
    /// set the layout the native side sees.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct ProcessInfo
    {
        [MarshalAs(UnmanagedType.BStr)] public string processName;
        public double value;

        public ProcessInfo(string processName, double value)
        {
            this.processName = processName;
            this.value = value;
        }
    }

    [ExcludeFromCodeCoverage]
    internal class PerfCounterWrapperNativeMethods : IPerfCounterWrapper
    {
        #region NativeApi

        /// <summary>
        /// Length of every top-N buffer handed to the native side; any count the native side
        /// reports is clipped to this length during conversion.
        /// </summary>
        private const int TOP_PROCESS_NUMBER = 5;
        /// <summary>
        /// The standard COM HRESULT for an unspecified failure. Every wrapper below returns it when
        /// the native call throws instead of returning.
        /// </summary>
        private const int E_FAIL = unchecked((int) 0x80004005);

        /// <summary>
        /// Relative path shared by every DllImport below and by the check in the static
        /// constructor.
        /// </summary>
        private const string DLL_NAME = "Plugins\\Analytics\\PerfCounterWrapper\\perfCounterWrapper.dll";

        /// <summary>
        /// Process names that PerformanceUtilizationToProcessNames drops, compared as whole strings
        /// and ignoring case.
        /// </summary>
        private static readonly string[] _ExcludedProcesses = { "delloptimizer", "delloptimizer.ui", "appperfanalyzer", "wavessvc64", "wavessyssvc64" };

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "StartCollectPerformanceCounter")]
        private static extern int StartCollectPerformanceCounterNative(UInt32 timeout);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint =  "StopCollectPerformanceCounter")]
        private static extern int StopCollectPerformanceCounterNative();


        /// <summary>
        /// Begins a read by reporting how many samples the report holds and its time range. In
        /// GetPerformanceData a successful open is followed by the release call at the end.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "GetTopPerformance_OpenReport")]
        private static extern int GetTopPerformance_OpenReportNative(out
            UInt32 reportSize,
            [MarshalAs(UnmanagedType.BStr)] out string startTime,
            [MarshalAs(UnmanagedType.BStr)] out string endTime);

        /// <summary>
        /// Fills the six caller-allocated arrays for one sample index and returns how many entries
        /// of each it wrote, plus the sample time as text. [In, Out] makes the marshaler copy the
        /// filled entries back into the managed arrays.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "GetTopPerformance_GetData")]
        private static extern int GetTopPerformance_GetDataNative(
            UInt32 index,
            [In, Out] ProcessInfo[] cpuUtilTopN, out UInt32 cpuUtilSize,
            [In, Out] ProcessInfo[] memoryTopN, out UInt32 memorySize,
            [In, Out] ProcessInfo[] gpuUtilTopN, out UInt32 gpuUtilSize,
            [In, Out] ProcessInfo[] gpuMemoryTopN, out UInt32 gpuMemorySize,
            [In, Out] ProcessInfo[] diskReadTopN, out UInt32 diskReadSize,
            [In, Out] ProcessInfo[] diskWriteTopN, out UInt32 diskWriteSize,
            [MarshalAs(UnmanagedType.BStr)] out string samplingTime);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "GetTopPerformance_ReleaseReport")]
        private static extern int GetTopPerformance_ReleaseReportNative();


        #endregion

        #region Logger
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PerfCounterWrapperNativeMethods));
        #endregion

        /// <summary>
        /// Runs once, before the class is first used, and only creates and disposes an
        /// UnmanagedDllReference for the DLL. Rethrowing the AuthenticationException makes the type
        /// initializer fail, so every later use of this class throws TypeInitializationException.
        /// </summary>
        static PerfCounterWrapperNativeMethods()
        {
            try
            {
                using (new UnmanagedDllReference(DLL_NAME))
                {
                }
            }
            catch (AuthenticationException ex)
            {
                _Logger.Fatal($"PerfCounterWrapperNativeMethods: No valid signature found on {DLL_NAME}", ex);
                throw;
            }
            catch (IOException ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                // An absent DLL has nothing to verify; each native call then fails and returns
                // E_FAIL below.
                _Logger.Error($"PerfCounterWrapperNativeMethods: {DLL_NAME} not found", ex);
            }
        }
        /// <summary>
        /// call StartCollectPerformanceCounter
        /// </summary>
        public int StartCollectPerformanceCounter(uint timeout)
        {
            try
            {
                // A DllNotFoundException, an EntryPointNotFoundException or a marshaling error
                // ends up in the catch below, so the caller gets E_FAIL instead of an exception;
                // the other wrappers follow the same pattern.
                return StartCollectPerformanceCounterNative(timeout);
            }
            catch (Exception ex)
            {
                _Logger.Error("StartCollectPerformanceCounter: Call native function failed", ex);
            }

            return E_FAIL;
        }

        /// <summary>
        /// call StopCollectPerformanceCounter
        /// </summary>
        public int StopCollectPerformanceCounter()
        {
            try
            {
                return StopCollectPerformanceCounterNative();
            }
            catch (Exception ex)
            {
                _Logger.Error("StopCollectPerformanceCounter: Call native function failed", ex);
            }

            return E_FAIL;
        }

        private int OpenTopPerformanceReport(out UInt32 reportSize, out string startTime, out string endTime)
        {
            // The out values are set before the call because the catch path must still leave them
            // assigned; a failed open reports a size of zero and empty times.
            reportSize = 0;
            startTime = string.Empty;
            endTime = string.Empty;

            try
            {
                return GetTopPerformance_OpenReportNative(out reportSize, out startTime, out endTime);
            }
            catch (Exception ex)
            {
                _Logger.Error("OpenTopPerformanceReport: Call native function failed", ex);
            }

            return E_FAIL;
        }

        private int GetTopPerformanceData(
            UInt32 index,
            ref ProcessInfo[] cpuUtilTopN, out UInt32 cpuUtilSize,
            ref ProcessInfo[] memoryTopN, out UInt32 memorySize,
            ref ProcessInfo[] gpuUtilTopN, out UInt32 gpuUtilSize,
            ref ProcessInfo[] gpuMemoryTopN, out UInt32 gpuMemorySize,
            ref ProcessInfo[] diskReadTopN, out UInt32 diskReadSize,
            ref ProcessInfo[] diskWriteTopN, out UInt32 diskWriteSize,
            out string samplingTime)
        {
            // The sizes start at zero so that a throwing native call leaves no counts the caller
            // could mistake for data.
            cpuUtilSize = 0;
            memorySize = 0;
            gpuUtilSize = 0;
            gpuMemorySize = 0;
            diskReadSize = 0;
            diskWriteSize = 0;
            samplingTime = string.Empty;

            try
            {
                return GetTopPerformance_GetDataNative(
                    index,
                    cpuUtilTopN, out cpuUtilSize,
                    memoryTopN, out memorySize,
                    gpuUtilTopN, out gpuUtilSize,
                    gpuMemoryTopN, out gpuMemorySize,
                    diskReadTopN, out diskReadSize,
                    diskWriteTopN, out diskWriteSize,
                    out samplingTime);
            }
            catch (Exception ex)
            {
                _Logger.Error("GetTopPerformanceData: Call native function failed", ex);
            }

            return E_FAIL;
        }

        private int ReleaseTopPerformanceReport()
        {
            try
            {
                return GetTopPerformance_ReleaseReportNative();
            }
            catch (Exception ex)
            {
                _Logger.Error("ReleaseTopPerformanceReport: Call native function failed", ex);
            }

            return E_FAIL;
        }

        /// <summary>
        /// Converts one native buffer to PerformanceCounter entries. It reads at most itemCount
        /// slots, never past the end of the array, and skips slots with no name or a value of zero
        /// or less. Example: a reported count of 7 on a five-slot buffer reads five slots, and if
        /// two of them hold 0 the method returns three entries. A null or empty buffer gives an
        /// empty array, never null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private PerformanceCounter[] ToDoPerformanceCounters(ProcessInfo[] processInfos, int itemCount)
        {
            IList<PerformanceCounter> performanceCounters = new List<PerformanceCounter>();
            if (processInfos == null || processInfos.Length == 0)
            {
                return performanceCounters.ToArray();
            }

            for (int j = 0; j < itemCount && j < processInfos.Length; j++)
            {
                var processInfo = processInfos[j];
                if (!string.IsNullOrEmpty(processInfo.processName) && processInfo.value > 0)
                {
                    performanceCounters.Add(new PerformanceCounter { 
                        ProcessName = processInfo.processName,
                        Value = processInfo.value
                    });
                }
            }

            return performanceCounters.ToArray();
        }

        /// <summary>
        /// Adds entries to the four workload objects passed in; the ref modifiers are never used to
        /// replace them. If the open fails the method returns at once without calling release; if a
        /// fetch fails it stops the loop and still releases.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void GetPerformanceData(ref CpuWorkload cpuWorkload, ref DiskWorkload diskWorkload, ref MemoryWorkload memoryWorkload, ref GpuWorkload gpuWorkload)
        {
            UInt32 reportSize;
            string startTime;
            string endTime;
            var result = OpenTopPerformanceReport(out reportSize, out startTime, out endTime);
            if (result != 0)
            {
                return;
            }

            // Indexes run from 0 to reportSize - 1, so a report size of zero goes straight to the
            // release.
            for (UInt32 index = 0; index < reportSize; index++)
            {
                // Fresh buffers of TOP_PROCESS_NUMBER slots are made for each index, and the
                // native call fills them in place.
                var cpuUtilTopN = new ProcessInfo[TOP_PROCESS_NUMBER];
                var memoryTopN = new ProcessInfo[TOP_PROCESS_NUMBER];
                var gpuUtilTopN = new ProcessInfo[TOP_PROCESS_NUMBER];
                var gpuMemoryTopN = new ProcessInfo[TOP_PROCESS_NUMBER];
                var diskReadTopN = new ProcessInfo[TOP_PROCESS_NUMBER];
                var diskWriteTopN = new ProcessInfo[TOP_PROCESS_NUMBER];

                UInt32 cpuUtilSize, memorySize, gpuUtilSize, gpuMemorySize, diskReadSize, diskWriteSize;
                string samplingTime;

                result = GetTopPerformanceData(
                    index,
                    ref cpuUtilTopN, out cpuUtilSize, 
                    ref memoryTopN, out memorySize, 
                    ref gpuUtilTopN, out gpuUtilSize,
                    ref gpuMemoryTopN, out gpuMemorySize,
                    ref diskReadTopN, out diskReadSize,
                    ref diskWriteTopN, out diskWriteSize,
                    out samplingTime);

                // A failed fetch ends the loop, and samples already added stay in the workloads.
                if (result != 0)
                {
                    break;
                }

                // The window bounds are read from settings on every pass, so the filter uses
                // whatever the settings hold at that moment.
                var startDateTime = (DateTime)Settings.WorkloadAnalysis.StartTime.Value;
                var endDateTime = (DateTime)Settings.WorkloadAnalysis.EndTime.Value;
                // The sampling time must match yyyy-MM-dd HH:mm:ss exactly; any other text throws
                // FormatException out of this method.
                var samplingDateTime = DateTime.ParseExact(samplingTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                // Both bounds are inclusive, so a sample stamped exactly at the start or the end
                // is kept.
                if (samplingDateTime < startDateTime || samplingDateTime > endDateTime)
                {
                    continue;
                }

                // Offset in minutes from the window start, fractions included: a sample 150
                // seconds after the start gives 2.5. Because the text carries whole seconds,
                // samples within the same second share an offset.
                var offset = (samplingDateTime - startDateTime).TotalSeconds / 60;

                var cpuPerformanceCounters = ToDoPerformanceCounters(cpuUtilTopN, (int)cpuUtilSize);
                // A non-empty list is added only when its offset is new. The first sample for an
                // offset wins, and keys already present from earlier calls are kept as they are.
                if (cpuPerformanceCounters !=null && cpuPerformanceCounters.Length > 0 && !cpuWorkload.PerformanceUtilizations.ContainsKey(offset))
                {
                    cpuWorkload.PerformanceUtilizations.Add(offset, cpuPerformanceCounters);
                }

                var memoryPerformanceCounters = ToDoPerformanceCounters(memoryTopN, (int)memorySize);
                if (memoryPerformanceCounters != null && memoryPerformanceCounters.Length > 0 && !memoryWorkload.PerformanceUtilizations.ContainsKey(offset))
                {
                    memoryWorkload.PerformanceUtilizations.Add(offset, memoryPerformanceCounters);
                }

                var gpuPerformanceCounters = ToDoPerformanceCounters(gpuUtilTopN, (int)gpuUtilSize);
                if (gpuPerformanceCounters != null && gpuPerformanceCounters.Length > 0 && !gpuWorkload.PerformanceUtilizations.ContainsKey(offset))
                {
                    gpuWorkload.PerformanceUtilizations.Add(offset, gpuPerformanceCounters);
                }

                var gpuPerformanceMemoryCounters = ToDoPerformanceCounters(gpuMemoryTopN, (int)gpuMemorySize);
                // GPU memory has its own dictionary, so a GPU utilization entry and a GPU memory
                // entry can share an offset.
                if (gpuPerformanceMemoryCounters != null && gpuPerformanceMemoryCounters.Length > 0 && !gpuWorkload.PerformanceMemoryUtilizations.ContainsKey(offset))
                {
                    gpuWorkload.PerformanceMemoryUtilizations.Add(offset, gpuPerformanceMemoryCounters);
                }

                var diskReadPerformanceCounters = ToDoPerformanceCounters(diskReadTopN, (int)diskReadSize);
                if (diskReadPerformanceCounters != null && diskReadPerformanceCounters.Length > 0 && !diskWorkload.PerformanceReadUtilizations.ContainsKey(offset))
                {
                    diskWorkload.PerformanceReadUtilizations.Add(offset, diskReadPerformanceCounters);
                }

                var diskWritePerformanceCounters = ToDoPerformanceCounters(diskWriteTopN, (int)diskWriteSize);
                if (diskWritePerformanceCounters != null && diskWritePerformanceCounters.Length > 0 && !diskWorkload.PerformanceWriteUtilizations.ContainsKey(offset))
                {
                    diskWorkload.PerformanceWriteUtilizations.Add(offset, diskWritePerformanceCounters);
                }
            }

            // Reached after a full pass or after a failed fetch; the result of the release is not
            // checked.
            ReleaseTopPerformanceReport();

        }

        /// <summary>
        /// Keeps every offset and, for each one, its process names in their original order minus
        /// those in _ExcludedProcesses, compared ordinally and ignoring case. An offset whose names
        /// are all excluded still appears, with an empty array. The intermediate dictionary loses
        /// nothing, because its keys come from a sorted dictionary and are already unique.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public SortedDictionary<double, string[]> PerformanceUtilizationToProcessNames(SortedDictionary<double, PerformanceCounter[]> performanceUtilizations) => new SortedDictionary<double, string[]>(performanceUtilizations.Select(kvp => new KeyValuePair<double, string[]>(kvp.Key, kvp.Value.Select(p => p.ProcessName).Where(processName => !_ExcludedProcesses.Contains(processName, StringComparer.OrdinalIgnoreCase)).ToArray())).ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
    }

    /// <summary>
    /// Within this namespace the name PerformanceCounter refers to this struct and not to
    /// System.Diagnostics.PerformanceCounter, because the namespace's own types are looked up
    /// before the file's using directives.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [ExcludeFromCodeCoverage]
    public struct PerformanceCounter
    {
        public string ProcessName { get; set; }
        public double Value { get; set; }
    }
}
