// Stands in for AMD's ADLX .NET binding (AMDDeviceLibraryExtra), a vendor driver library: a plain
// stand-in for a machine without an AMD driver. Only what 025 calls.
using System;

namespace AMDDeviceLibraryExtra
{
    public enum ADLXResults
    {
        OK = 0,
        ADLX_FAIL = 2,
        ADLX_NOT_SUPPORTED = 8
    }

    public enum ADLXGpuType
    {
        GPUTYPE_UNDEFINED = 0,
        GPUTYPE_INTEGRATED = 1,
        GPUTYPE_DISCRETE = 2
    }

    public class Library
    {
        /// <summary>Loads the driver's ADLX library: false, there is no AMD driver here.</summary>
        public bool Initialize() => false;

        public ADLXResults GetGPUs(out ADLXGPUList gpuList)
        {
            gpuList = null;
            return ADLXResults.ADLX_FAIL;
        }

        public ADLXResults GetPerformanceMonitoringServices(out ADLXPerformanceMonitoringServices services)
        {
            services = null;
            return ADLXResults.ADLX_FAIL;
        }
    }

    public class ADLXGPUList : IDisposable
    {
        public uint Begin() => 0;

        public uint End() => 0;

        public ADLXResults At(uint index, out ADLXGPU gpu)
        {
            gpu = null;
            return ADLXResults.ADLX_FAIL;
        }

        public void Dispose()
        {
        }
    }

    public class ADLXGPU : IDisposable
    {
        public ADLXResults Name(out string name) => NotAvailable(out name);

        public ADLXResults VendorId(out string vendorId) => NotAvailable(out vendorId);

        public ADLXResults DeviceId(out string deviceId) => NotAvailable(out deviceId);

        public ADLXResults SubSystemVendorId(out string subSystemVendorId) => NotAvailable(out subSystemVendorId);

        public ADLXResults SubSystemId(out string subSystemId) => NotAvailable(out subSystemId);

        public ADLXResults PhysicalLocation(out int bus, out int device, out int function)
        {
            bus = device = function = 0;
            return ADLXResults.ADLX_FAIL;
        }

        public ADLXResults Type(out ADLXGpuType type)
        {
            type = ADLXGpuType.GPUTYPE_UNDEFINED;
            return ADLXResults.ADLX_FAIL;
        }

        public void Dispose()
        {
        }

        private static ADLXResults NotAvailable(out string value)
        {
            value = null;
            return ADLXResults.ADLX_FAIL;
        }
    }

    public class ADLXPerformanceMonitoringServices
    {
        public ADLXResults GetSupportedGPUMetrics(ADLXGPU gpu, out ADLXGPUMetricsSupport support)
        {
            support = null;
            return ADLXResults.ADLX_FAIL;
        }

        public ADLXResults GetCurrentGPUMetrics(ADLXGPU gpu, out ADLXGPUMetrics metrics)
        {
            metrics = null;
            return ADLXResults.ADLX_FAIL;
        }
    }

    public class ADLXGPUMetricsSupport
    {
        public ADLXResults GetGPUFanSpeedRange(out int min, out int max) => NoRange(out min, out max);

        public ADLXResults GetGPUClockSpeedRange(out int min, out int max) => NoRange(out min, out max);

        public ADLXResults GetGPUVRAMClockSpeedRange(out int min, out int max) => NoRange(out min, out max);

        public ADLXResults IsSupportedGPUClockSpeed(out bool supported) => NotSupported(out supported);

        public ADLXResults IsSupportedGPUVoltage(out bool supported) => NotSupported(out supported);

        public ADLXResults IsSupportedGPUTemperature(out bool supported) => NotSupported(out supported);

        public ADLXResults IsSupportedGPUUsage(out bool supported) => NotSupported(out supported);

        public ADLXResults IsSupportedGPUPower(out bool supported) => NotSupported(out supported);

        public ADLXResults IsSupportedGPUVRAMClockSpeed(out bool supported) => NotSupported(out supported);

        public ADLXResults IsSupportedGPUFanSpeed(out bool supported) => NotSupported(out supported);

        private static ADLXResults NoRange(out int min, out int max)
        {
            min = max = 0;
            return ADLXResults.ADLX_NOT_SUPPORTED;
        }

        private static ADLXResults NotSupported(out bool supported)
        {
            supported = false;
            return ADLXResults.OK;
        }
    }

    public class ADLXGPUMetrics : IDisposable
    {
        public ADLXResults GPUClockSpeed(out int value) => Unavailable(out value);

        public ADLXResults GPUVoltage(out int value) => Unavailable(out value);

        public ADLXResults GPUVRAMClockSpeed(out int value) => Unavailable(out value);

        public ADLXResults GPUFanSpeed(out int value) => Unavailable(out value);

        public ADLXResults GPUTemperature(out double value) => Unavailable(out value);

        public ADLXResults GPUUsage(out double value) => Unavailable(out value);

        public ADLXResults GPUPower(out double value) => Unavailable(out value);

        public void Dispose()
        {
        }

        private static ADLXResults Unavailable<T>(out T value)
        {
            value = default;
            return ADLXResults.ADLX_NOT_SUPPORTED;
        }
    }
}
