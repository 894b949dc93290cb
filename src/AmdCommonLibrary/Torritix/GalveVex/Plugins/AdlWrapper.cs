/*
 * Wraps AMD's ADL native library to read graphics adapter data: driver and BIOS versions, adapter
 * count and activity, temperature, fan speed, framebuffer size, overdrive activity and parameters,
 * and whether the GPU is an APU. The constructor runs InitializeAdl, which validates atiadlxx.dll
 * in the system directory, resolves the AdlDelegator delegates and creates the ADL and ADL2
 * contexts. IsInitialized reports whether both contexts were created. Each query calls an
 * AdlDelegator delegate, checks its status with IsSucceeded, traces the raw values and converts
 * them. On a failed call or an exception it returns null, zero or false instead of throwing. IsApu
 * uses the ADL2 context obtained during initialization, and Dispose hands teardown to ReleaseAdl.
 */
using System;
using System.Runtime.InteropServices;
using AmdDisplayLibrary;
using Torritix.GalveVex.Sdk.Common.Utilities.Helpers;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;
using Torritix.GalveVex.Sdk.Exceptions;

namespace Torritix.GalveVex.Plugins;

public partial class AdlWrapper : DebugExProperty, IDisposable
{
    /// <summary>
    /// Logger also passed to the base class; every query traces its native status and raw values
    /// through it.
    /// </summary>
    private readonly IDtpLog _log;

    /// <summary>
    /// Result of IsOverdriveNSupported, captured once during InitializeAdl after the ADL context is
    /// created.
    /// </summary>
    private bool _overdriveNSupported;
    /// <summary>
    /// Set from the status of ADL_Main_Control_Create; when false, InitializeAdl stops before
    /// touching ADL2, so IsInitialized stays false.
    /// </summary>
    private bool _isAdCreated;
    /// <summary>
    /// Set only at the end of InitializeAdl, once the ADL2 create call and the overdrive query have
    /// completed without an exception.
    /// </summary>
    private bool _isAd2Created;

    /// <summary>
    /// ADL2 context handle filled by ADL2_Main_Control_Create and passed to
    /// ADL2_Display_DisplayInfo_Get in IsApu; it stays IntPtr.Zero if initialization stops earlier.
    /// </summary>
    private IntPtr _adl2Context = IntPtr.Zero;

    /// <summary>
    /// Index passed as the thermal controller argument to the Overdrive5 temperature and fan calls.
    /// </summary>
    private const int ThermalZoneGpu = 0;
    /// <summary>
    /// Bit tested in ADLFanSpeedInfo.Flags to decide whether the fan can be read as a percentage
    /// instead of RPM.
    /// </summary>
    private const int FanSupportsPercentRead = 1;
    /// <summary>
    /// SpeedType values requested from ADL_Overdrive5_FanSpeed_Get: 1 asks for a percentage, 2 asks
    /// for RPM.
    /// </summary>
    private const int FanSpeedTypePercent = 1;
    private const int FanSpeedTypeRpm = 2;
    /// <summary>
    /// Single-bit flag (bit 16) that IsApu looks for in both DisplayInfoMask and DisplayInfoValue
    /// of each display record.
    /// </summary>
    private const int MannerSupportedNStretch1Gpu = 0x10000;

    // The ADL2 API family requires a callback routine be provided to facilitate allocating system memory that will use ADL for its operations. The ADL will use this
    // callback routine to allocate memory on an "as needed" basis. Since each operating system platform utilizes its own platform specific memory allocation routine,
    // the ADL does not provide native types for this memory allocation. However, ADL does provide simple lightweight typedef support of this user callback routine
    // through the USER_Main_Memory_Alloc_Func function call..
    private USER_Main_Memory_Alloc_Func _memoryAllocate = size => Marshal.AllocCoTaskMem(size);

    /// <summary>
    /// Static, so every instance shares it; InitializeAdl runs it before resolving any delegate, so
    /// an exception from it leaves both created flags false.
    /// </summary>
    private static ISignatureValidator _signatureValidator = new SignatureValidatorPrivate();
    private class SignatureValidatorPrivate : ISignatureValidator { public void Validate(string path) { SignatureValidator.ValidateAnySignature(path); } }

    /// <summary>
    /// Construction does not throw on ADL failure: InitializeAdl catches its own exceptions, and
    /// the constructor only logs an error, so callers must check IsInitialized.
    /// </summary>
    public AdlWrapper(IDtpLog log)
        : base(log)
    {
        _log = log;

        InitializeAdl();

        if (!IsInitialized)
        {
            _log.Error("failed to initialize AMD's ADL library");
        }
    }

    /// <summary>
    /// Tests if the two versions of Adl APIs have been successfully loaded.
    /// </summary>     
    public bool IsInitialized => _isAdCreated && _isAd2Created;

    /// <summary>
    /// Initialize Adl.
    /// </summary>
    private void InitializeAdl()
    {
        // Order matters: the DLL is validated before delegates are resolved, and
        // ADL_Main_Control_Create must succeed before the ADL2 context is created and overdrive
        // support is queried. Any exception ends initialization with only the flags set so far.
        try
        {
            _signatureValidator.Validate($"{Environment.SystemDirectory}\\atiadlxx.dll");

            AdlDelegator.ResolveDelegates();

            var status = AdlDelegator.ADL_Main_Control_Create.Invoke(_memoryAllocate, 1);
            _log.Trace($"{nameof(AdlDelegator.ADL_Main_Control_Create)} returns {status}");
            _isAdCreated = AdlDelegator.IsSucceeded(status);
            // Without the ADL context, ADL2 is never created and IsInitialized stays false.
            if (!_isAdCreated) { return; }

            // Fills _adl2Context for later ADL2 calls, such as the display query in IsApu.
            status = AdlDelegator.ADL2_Main_Control_Create.Invoke(_memoryAllocate, 1, out _adl2Context);
            _log.Trace($"{nameof(AdlDelegator.ADL2_Main_Control_Create)} returns {status}");

            // Overdrive support is queried once here, after ADL is created, and cached for the
            // lifetime of the wrapper.
            _overdriveNSupported = IsOverdriveNSupported();
            _isAd2Created = true;
        }
        catch (Exception ex)
        {
            // Only the exception message is logged, at debug level; the exception is swallowed so
            // the constructor can finish.
            _log.Error("Failure during the collection of Amd graphic performance data.")
                .Debug("exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Retrieves the installed driver's version.
    /// </summary>
    public string GetDriverVersion()
    {
        // Stays null unless ADL reports success, so callers get null both for a failed status and
        // for an exception.
        string driverVersion = null;
        try
        {
            // versionInfo is an out struct; its DriverVersion is traced even before the status is
            // checked.
            var status = AdlDelegator.ADL_Graphics_Versions_Get.Invoke(out var versionInfo);
            _log.Trace($"{nameof(AdlDelegator.ADL_Graphics_Versions_Get)} returns {status}, {nameof(versionInfo.DriverVersion)}: {versionInfo.DriverVersion}");

            if (AdlDelegator.IsSucceeded(status))
                driverVersion = versionInfo.DriverVersion;
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return driverVersion;
    }

    /// <summary>
    /// Retrieves the number of adapters in this system.
    /// </summary>
    public int GetNumberOfAdapters()
    {
        try
        {
            var numberOfAdapters = 0;
            // numberOfAdapters is overwritten by ADL through ref; a failed status or an exception
            // yields 0, which looks the same as a system with no adapters.
            var status = AdlDelegator.ADL_Adapter_NumberOfAdapters_Get.Invoke(ref numberOfAdapters);

            _log.Trace($"{nameof(AdlDelegator.ADL_Adapter_NumberOfAdapters_Get)} returns {status}, {nameof(numberOfAdapters)}: {numberOfAdapters}");

            return AdlDelegator.IsSucceeded(status) ? numberOfAdapters : 0;
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// Workaround to check if it's a APU.<br />
    /// Calls ADL2_Display_DisplayInfo_Get to see if there is ADL_DISPLAY_DISPLAYINFO_MANNER_SUPPORTED_NSTRETCH1GPU specified:<br />
    /// There is MANNER_SUPPORTED_NSTRETCH1GPU, if driver indicates at least one display supported by the desktop GPU. That is, it's a APU.<br />
    /// Otherwise it's a discrete GPU.<br />
    /// <br />
    /// If after one call, both displayAmount and iDisplayInfoBuffer are got uninitialized in an unmanaged resource,
    /// displayAmount is set to 1 to retrieve at least once.<br />
    /// </summary>
    public bool IsApu()
    {
        // Declared outside the try so the loop below can still run after the native call throws.
        var displayAmount = 0;
        IntPtr iDisplayInfoBuffer = IntPtr.Zero;

        try
        {
            const int forceDetect = 1;
            const int noForceDetect = 0;

            // On success, displayAmount holds the number of ADLDisplayInfo records and
            // iDisplayInfoBuffer points at them, which the loop reads back to back.
            var status = AdlDelegator.ADL2_Display_DisplayInfo_Get.Invoke(_adl2Context, noForceDetect, ref displayAmount, out iDisplayInfoBuffer, forceDetect);

            _log.Trace($"{nameof(AdlDelegator.ADL2_Display_DisplayInfo_Get)} returns {status}, displayAmount: {displayAmount}, forceDetect: {forceDetect}");

            // A failed status is treated as a discrete GPU at once, without reading any record.
            if (!AdlDelegator.IsSucceeded(status))
            {
                _log.Trace($"Cannot retrieve display info. Assume it is a discrete gpu.");
                return false;
            }
        }
        catch (Exception ex)
        {
            _log.Trace("exception at ADL2_Display_DisplayInfo_Get; " + ex.Message);
        }

        // When no positive count came back, one record is still read so the loop runs once; a
        // count of 3 reads records 0, 1 and 2.
        if (displayAmount <= 0)
        {
            displayAmount = 1;
            _log.Trace("Set displayAmount to 1 to retrieve display info at least once");
        }

        for (int index = 0; index < displayAmount; ++index)
        {
            try
            {
                // Record i starts i * SizeOf(ADLDisplayInfo) bytes past the buffer start; if a
                // record were 100 bytes, index 2 would be read at offset 200.
                var marshalledInfo = (ADLDisplayInfo?)Marshal.PtrToStructure(new IntPtr(iDisplayInfoBuffer.ToInt64() + (index * Marshal.SizeOf(typeof(ADLDisplayInfo)))), typeof(ADLDisplayInfo));

                if (marshalledInfo == null)
                    throw new DtpException("buffer is marshalled into a null ADLDisplayInfo instance");

                var displayInfo = marshalledInfo.Value;

                _log.Trace($"DisplayLogicalIndex = {displayInfo.DisplayID.DisplayLogicalIndex}," +
                    $" DisplayPhysicalIndex = {displayInfo.DisplayID.DisplayPhysicalIndex}," +
                    $" DisplayLogicalAdapterIndex = {displayInfo.DisplayID.DisplayLogicalAdapterIndex}," +
                    $" DisplayPhysicalAdapterIndex = {displayInfo.DisplayID.DisplayPhysicalAdapterIndex}," +
                    $" DisplayControllerIndex = {displayInfo.DisplayControllerIndex}," +
                    $" DisplayName = {displayInfo.DisplayName}," +
                    $" DisplayManufacturerName = {displayInfo.DisplayManufacturerName}," +
                    $" DisplayType = {displayInfo.DisplayType}," +
                    $" DisplayOutputType = {displayInfo.DisplayOutputType}," +
                    $" DisplayConnector = {displayInfo.DisplayConnector}," +
                    $" DisplayInfoMask = 0x{displayInfo.DisplayInfoMask:X}," +
                    $" DisplayInfoValue = 0x{displayInfo.DisplayInfoValue:X}");

                // The flag counts only when it is set in both the mask and the value; the first
                // record without it returns false, so true is reached only when every record read
                // has it.
                if ((displayInfo.DisplayInfoMask & displayInfo.DisplayInfoValue & MannerSupportedNStretch1Gpu) == 0)
                {
                    _log.Trace("MannerSupportedNStretch1Gpu is specified. It's a discrete gpu.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure while marshalling or reading a record also ends the check with
                // false.
                _log.Trace("Cannot retrieve display info. Assume it is a discrete gpu. Exception: " + ex.Message);
                return false;
            }
        }
        _log.Trace($"MannerSupportedNStretch1Gpu is not specified on any DisplayInfo. It's a apu.");
        return true;
    }

    /// <summary>
    /// Returns the Activity status of the adapter.
    /// </summary>
    public bool IsAdapterActive(int adapterIndex)
    {
        try
        {
            var isActive = 0;
            // Active only when the call succeeds and ADL writes exactly 1; any other value reads
            // as inactive.
            return AdlDelegator.IsSucceeded(AdlDelegator.ADL_Adapter_Active_Get.Invoke(adapterIndex, ref isActive)) && isActive == 1;
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Tests if overdrive N is supported on the GPU, and overdrive version is bigger or equal than 8.
    /// </summary>
    public bool IsOverdriveNSupported()
    {
        try
        {
            // Always queries adapter 0. Only overdriveVersion decides the result, while status,
            // supported and enabled are just logged: a version of 7 gives false, and 8 or more
            // gives true.
            var status = AdlDelegator.ADL_Overdrive_Caps.Invoke(0, out var supported, out var enabled, out var overdriveVersion);
            _log.Trace($"{nameof(AdlDelegator.ADL_Overdrive_Caps)} returns {status}, {nameof(supported)}: {supported}, {nameof(enabled)}: {enabled}, {nameof(overdriveVersion)}: {overdriveVersion}");

            return overdriveVersion >= 8;
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Retrieves the bios version.
    /// </summary>
    public string GetBiosVersion(int adapterIndex)
    {
        string result = null;
        try
        {
            var data = new ADLBiosInfo();

            // A failed status leaves result null, and so does an exception.
            if (AdlDelegator.IsSucceeded(AdlDelegator.ADL_Adapter_VideoBiosInfo_Get.Invoke(adapterIndex, ref data)))
            {
                result = data.Version;
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Retrieve current GPU temperature, in Celsius.
    /// If not available, it returns null.
    /// </summary>
    public float? GetTemperature(int adapterIndex)
    {
        float? result = null;
        try
        {
            var temperature = new ADLTemperature { Size = Marshal.SizeOf(typeof(ADLTemperature)) };
            _log.Trace($"sizeof({nameof(ADLTemperature)}): {Marshal.SizeOf(typeof(ADLTemperature))}");

            var status = AdlDelegator.ADL_Overdrive5_Temperature_Get.Invoke(adapterIndex, ThermalZoneGpu, ref temperature);

            _log.Trace($"{nameof(AdlDelegator.ADL_Overdrive5_Temperature_Get)} returns {status}, temperature: {temperature.Temperature}");

            if (AdlDelegator.IsSucceeded(status))
            {
                // ADL reports thousandths of a degree, so 65000 becomes 65.0.
                result = temperature.Temperature * 0.001f;
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Retrieve the fan percentage if possible. If not available, it returns null.
    /// </summary>
    public float? GetFanPercentage(int adapterIndex)
    {
        float? result = null;
        try
        {
            var fanInfo = new ADLFanSpeedInfo { Size = Marshal.SizeOf(typeof(ADLFanSpeedInfo)) };
            _log.Trace($"sizeof({nameof(ADLFanSpeedInfo)}): {Marshal.SizeOf(typeof(ADLFanSpeedInfo))}");

            var status = AdlDelegator.ADL_Overdrive5_FanSpeedInfo_Get.Invoke(adapterIndex, ThermalZoneGpu, ref fanInfo);
            _log.Trace($"{nameof(AdlDelegator.ADL_Overdrive5_FanSpeedInfo_Get)} returns {status}");
            _log.Trace($"{nameof(fanInfo.Flags)}: {fanInfo.Flags}");
            _log.Trace($"{nameof(fanInfo.MaxRPM)}: {fanInfo.MaxRPM}, {nameof(fanInfo.MinRPM)}: {fanInfo.MinRPM}");
            _log.Trace($"{nameof(fanInfo.MaxPercent)}: {fanInfo.MaxPercent}, {nameof(fanInfo.MinPercent)}: {fanInfo.MinPercent}");

            if (!AdlDelegator.IsSucceeded(status)) { return null; }
            // Without a usable range, that is both RPM limits zero or both percent limits zero,
            // the reading stops and null is returned.
            if ((fanInfo.MaxRPM == 0 && fanInfo.MinRPM == 0) || (fanInfo.MaxPercent == 0 && fanInfo.MinPercent == 0)) { return null; }

            // Reads in percent when bit 1 of Flags is set, otherwise in RPM: Flags 3 gives
            // percent, Flags 2 gives RPM.
            var speedValue = new ADLFanSpeedValue { SpeedType = (fanInfo.Flags & FanSupportsPercentRead) == FanSupportsPercentRead ? FanSpeedTypePercent : FanSpeedTypeRpm };

            status = AdlDelegator.ADL_Overdrive5_FanSpeed_Get.Invoke(adapterIndex, ThermalZoneGpu, ref speedValue);
            _log.Trace($"{nameof(AdlDelegator.ADL_Overdrive5_FanSpeed_Get)} returns {status}, {nameof(speedValue.SpeedType)}: {speedValue.SpeedType}, {speedValue.FanSpeed}");

            if (AdlDelegator.IsSucceeded(status))
            {
                // Percent readings pass through unchanged. RPM readings are clamped to 0..MaxRPM
                // and scaled to a percentage: with MaxRPM 3000, 1500 RPM gives 50, 3600 RPM is
                // clamped to 3000 and gives 100, and -5 becomes 0.
                result = speedValue.SpeedType == FanSpeedTypePercent ? speedValue.FanSpeed * 1.0f : (speedValue.FanSpeed > fanInfo.MaxRPM ? fanInfo.MaxRPM : (speedValue.FanSpeed < 0 ? 0 : speedValue.FanSpeed)) * 100.0f / fanInfo.MaxRPM;
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Retrieve the framebuffer in MB for the video card. If not available, it returns null.
    /// </summary>
    public ulong? GetFramebufferMB(int adapterIndex)
    {
        ulong? result = null;
        try
        {
            var memoryInfo = new ADLMemoryInfo();
            var status = AdlDelegator.ADL_Adapter_MemoryInfo_Get.Invoke(adapterIndex, ref memoryInfo);
            _log.Trace($"{nameof(AdlDelegator.ADL_Adapter_MemoryInfo_Get)} returns {status}");
            _log.Trace($"{nameof(memoryInfo.MemorySize)}: {memoryInfo.MemorySize}");
            _log.Trace($"{nameof(memoryInfo.MemoryBandwidth)}: {memoryInfo.MemoryBandwidth}");
            _log.Trace($"{nameof(memoryInfo.MemoryType)}: {memoryInfo.MemoryType}");

            // Integer division truncates: 8589934592 bytes gives 8192 MB, while 1610612735 bytes
            // gives 1535 MB, not 1536.
            if (AdlDelegator.IsSucceeded(status))
            {
                // result is in MB, ADL returns Bytes
                result = (ulong)memoryInfo.MemorySize / 1024 / 1024;
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Retrieve overdrive activity, if it is reported by the API.
    /// If not available, it returns null.
    /// </summary>
    public ADLPMActivity? GetActivity(int adapterIndex)
    {
        ADLPMActivity? result = null;
        try
        {
            var activity = new ADLPMActivity();

            var status = AdlDelegator.ADL_Overdrive5_CurrentActivity_Get.Invoke(adapterIndex, ref activity);
            _log.Trace($"{nameof(AdlDelegator.ADL_Overdrive5_CurrentActivity_Get)} returns {status}");
            _log.Trace($"{nameof(activity.Size)}: {activity.Size}");
            _log.Trace($"{nameof(activity.EngineClock)}: {activity.EngineClock}");
            _log.Trace($"{nameof(activity.MemoryClock)}: {activity.MemoryClock}");
            _log.Trace($"{nameof(activity.Vddc)}: {activity.Vddc}");
            _log.Trace($"{nameof(activity.ActivityPercent)}: {activity.ActivityPercent}");
            _log.Trace($"{nameof(activity.CurrentPerformanceLevel)}: {activity.CurrentPerformanceLevel}");
            _log.Trace($"{nameof(activity.CurrentBusSpeed)}: {activity.CurrentBusSpeed}");
            _log.Trace($"{nameof(activity.CurrentBusLanes)}: {activity.CurrentBusLanes}");
            _log.Trace($"{nameof(activity.MaximumBusLanes)}: {activity.MaximumBusLanes}");
            _log.Trace($"{nameof(activity.Reserved)}: {activity.Reserved}");

            // An ActivityPercent outside 0..100 discards the whole record even when the call
            // succeeded; 101 yields null.
            if (AdlDelegator.IsSucceeded(status) && activity.ActivityPercent >= 0 && activity.ActivityPercent <= 100)
            {
                result = activity;
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return result;
    }


    /// <summary>
    /// Retrieve GPU parameters, if they are indicated by the API.
    /// If not available, it returns null.
    /// </summary>
    public ADLODParameters? GetParameters(int adapterIndex)
    {
        ADLODParameters? result = null;
        try
        {
            // The struct is traced before the status check, so its fields are logged even when the
            // call failed.
            var status = AdlDelegator.ADL_Overdrive5_ODParameters_Get.Invoke(adapterIndex, out var adlODParameters);
			
            _log.Trace($"{nameof(adlODParameters.Size)}: {adlODParameters.Size}");
            _log.Trace($"{nameof(adlODParameters.NumberOfPerformanceLevels)}: {adlODParameters.NumberOfPerformanceLevels}");
            _log.Trace($"{nameof(adlODParameters.ActivityReportingSupported)}: {adlODParameters.ActivityReportingSupported}");
            _log.Trace($"{nameof(adlODParameters.DiscretePerformanceLevels)}: {adlODParameters.DiscretePerformanceLevels}");
            _log.Trace($"{nameof(adlODParameters.EngineClock.Max)}: {adlODParameters.EngineClock.Max} 10KHz");
            _log.Trace($"{nameof(adlODParameters.EngineClock.Min)}: {adlODParameters.EngineClock.Min} 10KHz");
            _log.Trace($"{nameof(adlODParameters.EngineClock.Step)}: {adlODParameters.EngineClock.Step} 10KHz");
            _log.Trace($"{nameof(adlODParameters.MemoryClock.Max)}: {adlODParameters.MemoryClock.Max} 10KHz");
            _log.Trace($"{nameof(adlODParameters.MemoryClock.Min)}: {adlODParameters.MemoryClock.Min} 10KHz");
            _log.Trace($"{nameof(adlODParameters.MemoryClock.Step)}: {adlODParameters.MemoryClock.Step} 10KHz");
            _log.Trace($"{nameof(adlODParameters.Vddc.Max)}: {adlODParameters.Vddc.Max} mV");
            _log.Trace($"{nameof(adlODParameters.Vddc.Min)}: {adlODParameters.Vddc.Min} mV");
            _log.Trace($"{nameof(adlODParameters.Vddc.Step)}: {adlODParameters.Vddc.Step} mV");

            // A failed status returns null before the unit conversion below is applied.
            if (!AdlDelegator.IsSucceeded(status))
                return null;

            if (AdlDelegator.IsSucceeded(status))
            {
                // The clock ranges are multiplied by 10, turning 10 kHz units into kHz, so an
                // EngineClock.Max of 150000 becomes 1500000. Vddc is a voltage (mV) and stays.
                adlODParameters.EngineClock.Max *= 10;
                adlODParameters.EngineClock.Min *= 10;
                adlODParameters.EngineClock.Step *= 10;

                adlODParameters.MemoryClock.Max *= 10;
                adlODParameters.MemoryClock.Min *= 10;
                adlODParameters.MemoryClock.Step *= 10;

                result = adlODParameters;
            }
        }
        catch (Exception ex)
        {
            _log.Error("Failure during the collection of Amd graphic performance data.").Trace("exception: " + ex.Message);
        }
        return result;
    }

    /// <summary>
    /// Teardown is delegated to ReleaseAdl.
    /// </summary>
    public void Dispose()
    {
        ReleaseAdl();
    }
}
