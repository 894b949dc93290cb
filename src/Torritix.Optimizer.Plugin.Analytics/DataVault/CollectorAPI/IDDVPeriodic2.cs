namespace Torritix.DataVault.CollectorAPI
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines an interface to the <see cref="IDDVPeriodic2"/> interface.
    /// </summary>
    /// <remarks>
    /// This interface exposes methods to read enterprise system and device related performance metrics.
    /// </remarks>
    [ComImport]
    [Guid("9BD7C3E5-4934-4A1D-8321-42AE00A6FDD2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDDVPeriodic2
    {
        /// <summary>
        /// Records are read as a cursor: call this first, then GetNextRecord, and use the returned
        /// code to decide which Get method reads the current record.
        /// </summary>
        void GetFirstRecord(out PERIODIC_RECORD_TYPE code, out long timeStamp);

        void GetNextRecord(out PERIODIC_RECORD_TYPE code, out long timeStamp);

        /// <summary>
        /// These getters read the record the cursor stands on, so the code must match, for example
        /// call this only after a CPU data record.
        /// </summary>
        void GetCpuData(out int numProcessors, out int C1, out int C2, out int C3, out int CPUUtilization, out int Throttle);

        void GetThermTemperature(out int thermistorNum, out int Temperature);

        void GetMemoryData(out UInt64 pagesPerSec, out UInt64 freeMem, out UInt64 availMem);

        void GetDiskData(out int diskNum, out UInt64 estimatedReads, out UInt64 estimatedWrites, out int percentDiskReadTime, out int percentDiskWriteTime, out int percentDiskIdleTime);

        void GetDiskTemperature(out int diskNum, out int Temperature);

        /// <summary>
        /// The processor index goes in; the AC state and active frequency for that processor come
        /// out.
        /// </summary>
        void GetIntelPerfData([In] uint Cpu, out uint acState, out float ActiveFreq);

        // <summary>
        // Gets GPU perf data.
        // </summary>
        // <param name="gpu">In. gpu index.</param>
        // <param name="acState">Out. ac state.</param>
        // <param name="gpuUtilization">Out. GPU utilization percentage.</param>
        // <param name="memUtilization">Out. memory utilization percentage.</param>
        // <param name="engineUtilization">Out. Engine utilization percentage.</param>
        // <param name="busUtilization">Out. Bus utilization percentage.</param>
        // <param name="fanSpeedPercent">Out. fan speed percent.</param>
        // <param name="temperatureC">Out. temperature in Celsius.</param>
        void GetGraphicsPerfData([In] uint gpu, out uint acState, out uint gpuUtilization, out uint memUtilization, out uint engineUtilization, out uint busUtilization, out uint fanSpeedPercent, out uint temperatureC);
    }
}
