/*
 * Discovers a GPU's identity, clock ranges and fan-speed range through the ADLX objects when
 * constructed, then serves live readings (clock, voltage, temperature, usage, power, VRAM clock,
 * fan speed) as nullable properties. Every live property first calls RefreshMetrics, which keeps
 * one cached metrics snapshot and replaces it when it is missing or older than 10 ms. A reading is
 * non-null only when the support object reports the metric as supported and the snapshot read
 * returns OK. A failed or null service along the way leaves a value null or zero rather than
 * throwing.
 */
using System;

using AMDDeviceLibraryExtra;

using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace AmdCommonLibrary
{
    internal sealed class AmdGpuInfoX : GpuInfo
    {
        private readonly Library _lib;
        private readonly ADLXGPU _gpu;

        private readonly ADLXPerformanceMonitoringServices _monitoring;
        private readonly ADLXGPUMetricsSupport _metricsSupport;
        private static IDtpLog _log;
        /// <summary>
        /// Shared metrics snapshot; null when no fetch has succeeded yet or the last fetch failed.
        /// </summary>
        private ADLXGPUMetrics _metrics;
        private int _metricsTickCount;

        /// <summary>
        /// Item1 is (min, max) fan speed as reported by the range query; Item2 is (min, max) as
        /// percentages of that max; all four stay 0 when the range is unavailable.
        /// </summary>
        private readonly ((int, int), (int, int)) _fanSpeed;

        public AmdGpuInfoX(Library lib, ADLXGPU gpu, IDtpLog log)
        {
            _metricsTickCount = Environment.TickCount;
            _lib = lib;
            _gpu = gpu;
            _log = log;
            // The null-conditional calls leave _monitoring and _metricsSupport null when a service
            // is missing, which turns every later query into a null result.
            _lib?.GetPerformanceMonitoringServices(out _monitoring);
            _monitoring?.GetSupportedGPUMetrics(_gpu, out _metricsSupport);

            if (gpu.Name(out string name) == ADLXResults.OK)
            {
                Name = name;
            }

            Manufacturer = "AMD";

            // && short-circuits, so DeviceId stays unset unless all four id queries succeed.
            if (gpu.VendorId(out string vendorId) == ADLXResults.OK &&
                gpu.DeviceId(out string deviceId) == ADLXResults.OK &&
                gpu.SubSystemVendorId(out string subSystemVendorId) == ADLXResults.OK &&
                gpu.SubSystemId(out string subSystemId) == ADLXResults.OK)
            {
                DeviceId = $"{vendorId} {deviceId} - {subSystemVendorId} {subSystemId}";
            }

            if (gpu.PhysicalLocation(out int busNumber, out int deviceNumber, out int funcNumber) == ADLXResults.OK)
            {
                // BusNumber is the key LibManager uses to avoid registering one physical GPU
                // twice.
                BusNumber = busNumber;
            }

            PowerUnit = "W";

            if (_metricsSupport?.GetGPUFanSpeedRange(out int minFanSpeed, out int maxFanSpeed) == ADLXResults.OK)
            {
                _fanSpeed.Item1.Item1 = minFanSpeed;
                _fanSpeed.Item1.Item2 = maxFanSpeed;

                if (_fanSpeed.Item1.Item2 > 0)
                {
                    // Integer percent of min relative to max, e.g. min 500 and max 3000 give
                    // 500*100/3000 = 16.
                    _fanSpeed.Item2.Item1 = _fanSpeed.Item1.Item1 * 100 / _fanSpeed.Item1.Item2;
                    _fanSpeed.Item2.Item2 = 100;
                }
            }
        }

        /// <summary>
        /// Always returns true; it only exists to force a refresh as the first step of each
        /// property's &amp;&amp; chain.
        /// </summary>
        private bool RefreshMetrics()
        {
            int tickCount = Environment.TickCount;

            // A null snapshot refreshes immediately, so a failed fetch is retried on the next call
            // regardless of elapsed time.
            if (_metrics == null || (tickCount - _metricsTickCount) > 10)
            {
                _metrics?.Dispose();
                _metrics = null;

                ADLXGPUMetrics metrics;
                if (_monitoring?.GetCurrentGPUMetrics(_gpu, out metrics) == ADLXResults.OK)
                {
                    _metrics = metrics;
                }

                _metricsTickCount = tickCount;
            }

            return true;
        }

        /// <summary>
        /// Ranges are queried from the support object on each access, not read from the cached
        /// snapshot.
        /// </summary>
        public override decimal? MaxFrequency => _metricsSupport?.GetGPUClockSpeedRange(out _, out int maxClock) == ADLXResults.OK ? maxClock : null;
        public override decimal? MinFrequency => _metricsSupport?.GetGPUClockSpeedRange(out int minClock, out _) == ADLXResults.OK ? minClock : null;

        public override decimal? Frequency => RefreshMetrics() && _metricsSupport?.IsSupportedGPUClockSpeed(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUClockSpeed(out int frequency) == ADLXResults.OK ? frequency : null;

        /// <summary>
        /// The raw integer is divided by 1000, e.g. 1150 becomes 1.15.
        /// </summary>
        public override decimal? Voltage => RefreshMetrics() && _metricsSupport?.IsSupportedGPUVoltage(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUVoltage(out int voltage) == ADLXResults.OK ? voltage / 1000.0M : null;

        /// <summary>
        /// The cast truncates toward zero, e.g. 71.9 becomes 71.
        /// </summary>
        public override int? Temperature => RefreshMetrics() && _metricsSupport?.IsSupportedGPUTemperature(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUTemperature(out double temperature) == ADLXResults.OK ? (int)temperature : null;

        public override int? Utilization => RefreshMetrics() && _metricsSupport?.IsSupportedGPUUsage(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUUsage(out double usage) == ADLXResults.OK ? (int)usage : null;

        public override int? Power => RefreshMetrics() && _metricsSupport?.IsSupportedGPUPower(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUPower(out double power) == ADLXResults.OK ? (int)power : null;

        public override decimal? MemoryFrequency => RefreshMetrics() && _metricsSupport?.IsSupportedGPUVRAMClockSpeed(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUVRAMClockSpeed(out int clock) == ADLXResults.OK ? clock : null;

        public override decimal? MinMemoryFrequency => _metricsSupport?.GetGPUVRAMClockSpeedRange(out int minClock, out _) == ADLXResults.OK ? minClock : null;

        /// <summary>
        /// The max &gt; 0 check comes first so the division never runs with a zero divisor; e.g.
        /// 1500 with max 3000 gives 50.
        /// </summary>
        public override int? FanSpeedPercent => _fanSpeed.Item1.Item2 > 0 && RefreshMetrics() && _metricsSupport?.IsSupportedGPUFanSpeed(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUFanSpeed(out int fanSpeed) == ADLXResults.OK ? fanSpeed * 100 / _fanSpeed.Item1.Item2 : null;

        public override int? FanSpeedRpm => RefreshMetrics() && _metricsSupport?.IsSupportedGPUFanSpeed(out bool val) == ADLXResults.OK && val &&
            _metrics?.GPUFanSpeed(out int fanSpeed) == ADLXResults.OK ? fanSpeed : null;

        /// <summary>
        /// All four outputs are 0 when the constructor could not read a positive fan range.
        /// </summary>
        public override void GetFanSpeedInfo(out int rpmMin, out int rpmMax, out int percentMin, out int percentMax)
        {
            (int rMinSpeed, int rMaxSpeed) = _fanSpeed.Item1;
            (int pMinSpeed, int pMaxSpeed) = _fanSpeed.Item2;

            rpmMin = rMinSpeed;
            rpmMax = rMaxSpeed;
            percentMin = pMinSpeed;
            percentMax = pMaxSpeed;
        }
    }
}
