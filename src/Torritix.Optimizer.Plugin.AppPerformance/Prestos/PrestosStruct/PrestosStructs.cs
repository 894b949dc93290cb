/*
 * Interop declarations for process access rights, process information classes, memory priority
 * levels and the power-throttling state, laid out sequentially with Pack = 1 so that field order
 * and size match what native calls expect.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Optimizer.Plugin.AppPerformance.Prestos.PrestosStruct
{
    /// <summary>
    /// Flags, so rights combine with bitwise OR, e.g. PROCESS_QUERY_INFORMATION |
    /// PROCESS_SET_INFORMATION = 0x600.
    /// </summary>
    [Flags]
    internal enum DesiredAccess : uint
    {
        PROCESS_TERMINATE = 0x1,
        PROCESS_CREATE_THREAD = 0x2,
        PROCESS_SET_SESSIONID = 0x4,
        PROCESS_VM_OPERATION = 0x8,
        PROCESS_VM_READ = 0x10,
        PROCESS_VM_WRITE = 0x20,
        PROCESS_DUP_HANDLE = 0x40,
        PROCESS_CREATE_PROCESS = 0x80,
        PROCESS_SET_QUOTA = 0x100,
        PROCESS_SET_INFORMATION = 0x200,
        PROCESS_QUERY_INFORMATION = 0x400,
        PROCESS_SUSPEND_RESUME = 0x800,
        PROCESS_QUERY_LIMITED_INFORMATION = 0x1000,
        PROCESS_SET_LIMITED_INFORMATION = 0x2000,
    }

    /// <summary>
    /// Values are implicit from 0 in declaration order (ProcessMemoryPriority = 0,
    /// ProcessPowerThrottling = 4), so reordering changes the numbers sent to native code.
    /// </summary>
    internal enum ProcessInformationClass
    {
        ProcessMemoryPriority,
        ProcessMemoryExhaustionInfo,
        ProcessAppMemoryInfo,
        ProcessInPrivateInfo,
        ProcessPowerThrottling,
        ProcessReservedValue1,
        ProcessTelemetryCoverageInfo,
        ProcessProtectionLevelInfo,
        ProcessLeapSecondInfo,
        ProcessInformationClassMax
    }

    /// <summary>
    /// Ordered from lowest (0) to normal (5).
    /// </summary>
    internal enum MemoryPriorityLevel: UInt32
    {
        MemoryPriorityLowest    = 0,
        MemoryPriorityVeryLow   = 1,
        MemoryPriorityLow       = 2,
        MemoryPriorityMedium    = 3,
        MemoryPriorityBelowNormal = 4,
        MemoryPriorityNormal    = 5
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    internal struct MemoryPriorityInformation
    {
        public MemoryPriorityLevel MemoryPriorityLevel;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    internal struct ProcessPowerThrottlingState
    {
        public UInt32 Version;
        public UInt32 ControlMask;
        public UInt32 StateMask;
    }
}
