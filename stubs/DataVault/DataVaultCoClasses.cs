// Stands in for the coclasses of the DataVault collector's COM server (a collector service of the
// maker, not in this tree), as the legacy DataVault path of the Analytics plugin (DdvComWrapper)
// creates them. Plain stand-in: performance mode has nothing to switch and no periodic record is held.
// Built into Torritix.Optimizer.Plugin.Analytics beside the collector's interfaces (011's
// DataVault/CollectorAPI), which these classes implement.
using System;
using System.Runtime.InteropServices;

namespace Torritix.DataVault.CollectorAPI
{
    public class DDVComInterface2 : IDDVConfig2, IDDVRawPeriodicInterface2
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// No collector is installed: the folder this program runs from, where the collector's
        /// files (ddvSummaryGen.exe) are not.
        /// </summary>
        public string GetInstallationFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        public DDVPeriodicInterface2 GetPeriodicInstance()
        {
            return new DDVPeriodicInterface2();
        }

        public void TurnOnPerformanceMode(string clientName)
        {
        }

        public void TurnOffPerformanceMode(string clientName)
        {
        }

        /// <summary>
        /// The periodic record cursor over an empty record store: every call fails as the COM
        /// server does when no record is there.
        /// </summary>
        internal static Exception NoRecord()
        {
            return new COMException("No periodic record", E_FAIL);
        }
    }

    public class DDVPeriodicInterface2 : IDDVPeriodic2
    {
        public void GetFirstRecord(out PERIODIC_RECORD_TYPE code, out long timeStamp) => throw DDVComInterface2.NoRecord();

        public void GetNextRecord(out PERIODIC_RECORD_TYPE code, out long timeStamp) => throw DDVComInterface2.NoRecord();

        public void GetCpuData(out int numProcessors, out int C1, out int C2, out int C3, out int CPUUtilization, out int Throttle) => throw DDVComInterface2.NoRecord();

        public void GetThermTemperature(out int thermistorNum, out int Temperature) => throw DDVComInterface2.NoRecord();

        public void GetMemoryData(out ulong pagesPerSec, out ulong freeMem, out ulong availMem) => throw DDVComInterface2.NoRecord();

        public void GetDiskData(out int diskNum, out ulong estimatedReads, out ulong estimatedWrites, out int percentDiskReadTime, out int percentDiskWriteTime, out int percentDiskIdleTime) => throw DDVComInterface2.NoRecord();

        public void GetDiskTemperature(out int diskNum, out int Temperature) => throw DDVComInterface2.NoRecord();

        public void GetIntelPerfData(uint Cpu, out uint acState, out float ActiveFreq) => throw DDVComInterface2.NoRecord();

        public void GetGraphicsPerfData(uint gpu, out uint acState, out uint gpuUtilization, out uint memUtilization, out uint engineUtilization, out uint busUtilization, out uint fanSpeedPercent, out uint temperatureC) => throw DDVComInterface2.NoRecord();
    }
}
