/*
 * Builds a static list of per-GPU wrappers, each exposing a GpuInfo, by first enumerating GPUs
 * through ADLX and then, unless told to stop there, adding discrete adapters found through the
 * older ADL library. Bus numbers deduplicate across both passes, so a GPU already registered
 * through ADLX is not added again from ADL. Initialize must run before GpuInfo returns anything;
 * any exception during discovery empties the list and is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AMDDeviceLibraryExtra;
using AMDDisplayLibrary;
using ArrayRef = System.Array;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace AmdCommonLibrary
{
    internal static class LibManager
    {
        private static readonly List<IGpuTuner> _gpuTuners = new();
        private static IDtpLog _log;
        private static bool _onlyInitGpuWithADLX = false;

        /// <summary>
        /// Builds a new array from the current list on each access.
        /// </summary>
        public static GpuInfo[] GpuInfo => _gpuTuners.Select(g=>g.Info).ToArray();

        public static void Initialize(IDtpLog log, bool onlyInitGpuWithADLX=false)
        {
            _log = log;
            _gpuTuners.Clear();
            _onlyInitGpuWithADLX = onlyInitGpuWithADLX;
            InitGpuTuners();
        }

        private static void InitGpuTuners()
        {
            void InitAmd()
            {
                AMDDeviceLibraryExtra.Library libX = new AMDDeviceLibraryExtra.Library();

                if (libX.Initialize() && libX.GetGPUs(out ADLXGPUList gpuList) == ADLXResults.OK)
                {
                    // Iterates the half-open range Begin() to End(), fetching each GPU by index.
                    for (uint gpuIndex = gpuList.Begin(); gpuIndex < gpuList.End(); ++gpuIndex)
                    {
                        if (gpuList.At(gpuIndex, out ADLXGPU gpu) == ADLXResults.OK)
                        {
                            // A GPU is kept only if its location and type queries succeed and no
                            // wrapper with the same bus number exists yet.
                            if (gpu.PhysicalLocation(out int busNumber, out _, out _) == ADLXResults.OK &&
                                !_gpuTuners.Exists(ch => ch.Info.BusNumber == busNumber) &&
                                gpu.Type(out ADLXGpuType type) == ADLXResults.OK)
                            {
                                // The current list count becomes the wrapper's index, so indices
                                // follow insertion order.
                                _gpuTuners.Add(new AmdGpuTunerX(libX, gpu, _gpuTuners.Count, _log));
                            }
                            else
                            {
                                // Rejected GPU objects are disposed here; accepted ones are handed
                                // to their wrapper.
                                gpu.Dispose();
                                gpu = null;
                            }
                        }
                    }

                    gpuList.Dispose();
                    gpuList = null;
                }

                // When only ADLX is wanted, ADL adapters are never examined.
                if (_onlyInitGpuWithADLX)
                {
                    return;
                }

                AMDDisplayLibrary.Library lib6 = new AMDDisplayLibrary.Library();

                if (lib6.Initialize() && lib6.Adapter_AdapterInfo_Get(out AdapterInfo[] adapterInfos6) == ADLResults.ADL_SUCCESS)
                {
                    foreach (var adapter in adapterInfos6)
                    {
                        // An ADL adapter must exist, have vendorId 1002, not share a bus with an
                        // earlier wrapper, report the discrete ASIC flag and return an Overdrive
                        // version.
                        if (adapter.exist && adapter.vendorId == 1002 &&
                            !_gpuTuners.Exists(ch => ch.Info.BusNumber == adapter.busNumber) &&
                            lib6.Adapter_ASICFamilyType_Get(adapter.adapterIndex, out var flags, out _) == ADLResults.ADL_SUCCESS &&
                            flags.HasFlag(ASICType.ASIC_DISCRETE) &&
                            lib6.Overdrive_Caps(adapter.adapterIndex, out _, out _, out int iVersion) == ADLResults.ADL_SUCCESS)
                        {
                            // Overdrive version picks the wrapper: 7 and 8 get their own info
                            // classes, any other version adds nothing.
                            switch (iVersion)
                            {
                                case 7:
                                    _gpuTuners.Add(new AmdGpuTuner7(lib6, adapter, _gpuTuners.Count, _log));
                                    break;
                                case 8:
                                    _gpuTuners.Add(new AmdGpuTuner8(lib6, adapter, _gpuTuners.Count, _log));
                                    break;
                                default:
                                    continue;
                            }
                        }
                    }
                }
            }

            _gpuTuners.Clear();

            try
            {
                InitAmd();
            }
            catch (Exception ex)
            {
                // Clearing drops wrappers added before the failure so callers never see a partial
                // list.
                _gpuTuners.Clear();
                _log.Error($"InitGpuTuners: An exception occurred: {ex.Message}");
            }
        }

        private interface IGpuTuner
        {
            GpuInfo Info { get; }
        }

        /// <summary>
        /// Each wrapper builds its info object from the same library handle and device at
        /// construction and exposes only that object.
        /// </summary>
        private sealed class AmdGpuTuner7(
            AMDDisplayLibrary.Library lib,
            AdapterInfo adapter,
            int gpuIndex,
            IDtpLog log) : IGpuTuner
        {
            private readonly AMDDisplayLibrary.Library _lib = lib;
            private readonly AdapterInfo _adapter = adapter;
            private readonly int _gpuIndex = gpuIndex;
            private readonly AmdGpuInfo7 _info = new AmdGpuInfo7(lib, adapter, log);

            public GpuInfo Info => _info;
        }

        private sealed class AmdGpuTuner8(AMDDisplayLibrary.Library lib, AdapterInfo adapter, int gpuIndex, IDtpLog log) : IGpuTuner
        {
            private readonly AMDDisplayLibrary.Library _lib = lib;
            private readonly AdapterInfo _adapter = adapter;
            private readonly int _gpuIndex = gpuIndex;
            private readonly AmdGpuInfo8 _info = new AmdGpuInfo8(lib, adapter, log);

            public GpuInfo Info => _info;
        }

        private sealed class AmdGpuTunerX(AMDDeviceLibraryExtra.Library lib, ADLXGPU gpu, int gpuIndex, IDtpLog log) : IGpuTuner
        {
            private readonly AMDDeviceLibraryExtra.Library _lib = lib;
            private readonly ADLXGPU _gpu = gpu;
            private readonly int _gpuIndex = gpuIndex;
            private readonly AmdGpuInfoX _info = new AmdGpuInfoX(lib, gpu, log);

            public GpuInfo Info => _info;
        }
    }
}
