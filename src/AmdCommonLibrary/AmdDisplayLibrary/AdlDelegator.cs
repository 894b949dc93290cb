using System;
using System.IO;
using System.Runtime.InteropServices;

namespace AmdDisplayLibrary
{
    /// <summary>ADL's return codes: zero and above is success (the positive ones with a remark), below zero an error.</summary>
    public enum AdlStatus
    {
        ADL_OK_WAIT = 4,
        ADL_OK_RESTART = 3,
        ADL_OK_MODE_CHANGE = 2,
        ADL_OK_WARNING = 1,
        ADL_OK = 0,
        ADL_ERR = -1,
        ADL_ERR_NOT_INIT = -2,
        ADL_ERR_INVALID_PARAM = -3,
        ADL_ERR_INVALID_PARAM_SIZE = -4,
        ADL_ERR_INVALID_ADL_IDX = -5,
        ADL_ERR_INVALID_CONTROLLER_IDX = -6,
        ADL_ERR_INVALID_DIPLAY_IDX = -7,
        ADL_ERR_NOT_SUPPORTED = -8,
        ADL_ERR_NULL_POINTER = -9,
        ADL_ERR_DISABLED_ADAPTER = -10,
        ADL_ERR_INVALID_CALLBACK = -11,
        ADL_ERR_RESOURCE_CONFLICT = -12
    }

    public enum ADLODNCurrentPowerType
    {
        ODN_GPU_TOTAL_POWER = 0,
        ODN_GPU_PPT_POWER,
        ODN_GPU_SOCKET_POWER,
        ODN_GPU_CHIP_POWER
    }

    public enum ADLODNTemperatureType
    {
        CORE = 1,
        MEMORY = 2,
        VRM_CORE = 3,
        VRM_MEMORY = 4,
        LIQUID = 5,
        PLX = 6,
        HOTSPOT = 7
    }

    internal static class ADL
    {
        public const int ADL_MAX_PATH = 256;
    }

    /// <summary>Memory allocation callback that ADL calls for the buffers it returns.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate IntPtr USER_Main_Memory_Alloc_Func(int size);

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLMode
    {
        public int AdapterIndex;
        public ADLDisplayID DisplayID;
        public int XPos;
        public int YPos;
        public int XRes;
        public int YRes;
        public int ColourDepth;
        public float RefreshRate;
        public int Orientation;
        public int ModeFlag;
        public int ModeMask;
        public int ModeValue;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLVersionsInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public string DriverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public string CatalystVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public string CatalystWebLink;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLTemperature
    {
        public int Size;
        /// <summary>In thousandths of a degree Celsius.</summary>
        public int Temperature;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLPMActivity
    {
        public int Size;
        public int EngineClock;
        public int MemoryClock;
        public int Vddc;
        public int ActivityPercent;
        public int CurrentPerformanceLevel;
        public int CurrentBusSpeed;
        public int CurrentBusLanes;
        public int MaximumBusLanes;
        public int Reserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLODParameterRange
    {
        public int Min;
        public int Max;
        public int Step;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ADLODParameters
    {
        public int Size;
        public int NumberOfPerformanceLevels;
        public int ActivityReportingSupported;
        public int DiscretePerformanceLevels;
        public int Reserved;
        public ADLODParameterRange EngineClock;
        public ADLODParameterRange MemoryClock;
        public ADLODParameterRange Vddc;
    }

    internal delegate AdlStatus ADL_Main_Control_Create_Func(USER_Main_Memory_Alloc_Func callback, int enumConnectedAdapters);
    internal delegate AdlStatus ADL_Main_Control_Destroy_Func();
    internal delegate AdlStatus ADL_Graphics_Versions_Get_Func(out ADLVersionsInfo versionsInfo);
    internal delegate AdlStatus ADL_Adapter_NumberOfAdapters_Get_Func(ref int numAdapters);
    internal delegate AdlStatus ADL_Adapter_Active_Get_Func(int adapterIndex, ref int active);
    internal delegate AdlStatus ADL_Overdrive_Caps_Func(int adapterIndex, out int supported, out int enabled, out int version);
    internal delegate AdlStatus ADL_Adapter_VideoBiosInfo_Get_Func(int adapterIndex, ref ADLBiosInfo biosInfo);
    internal delegate AdlStatus ADL_Overdrive5_Temperature_Get_Func(int adapterIndex, int thermalControllerIndex, ref ADLTemperature temperature);
    internal delegate AdlStatus ADL_Overdrive5_FanSpeedInfo_Get_Func(int adapterIndex, int thermalControllerIndex, ref ADLFanSpeedInfo fanSpeedInfo);
    internal delegate AdlStatus ADL_Overdrive5_FanSpeed_Get_Func(int adapterIndex, int thermalControllerIndex, ref ADLFanSpeedValue fanSpeedValue);
    internal delegate AdlStatus ADL_Adapter_MemoryInfo_Get_Func(int adapterIndex, ref ADLMemoryInfo memoryInfo);
    internal delegate AdlStatus ADL_Overdrive5_CurrentActivity_Get_Func(int adapterIndex, ref ADLPMActivity activity);
    internal delegate AdlStatus ADL_Overdrive5_ODParameters_Get_Func(int adapterIndex, out ADLODParameters parameters);

    /// <summary>
    /// The entry points of the driver's atiadlxx.dll, bound by <see cref="ResolveDelegates"/>.
    /// </summary>
    internal static class AdlDelegator
    {
        private const string AdlDll = "atiadlxx.dll";

        public static ADL_Main_Control_Create_Func ADL_Main_Control_Create;
        public static ADL_Main_Control_Destroy_Func ADL_Main_Control_Destroy;
        public static ADL2_Main_Control_Create_Func ADL2_Main_Control_Create;
        public static ADL2_Main_Control_Destroy_Func ADL2_Main_Control_Destroy;
        public static ADL_Graphics_Versions_Get_Func ADL_Graphics_Versions_Get;
        public static ADL_Adapter_NumberOfAdapters_Get_Func ADL_Adapter_NumberOfAdapters_Get;
        public static ADL2_Display_DisplayInfo_Get_Func ADL2_Display_DisplayInfo_Get;
        public static ADL_Adapter_Active_Get_Func ADL_Adapter_Active_Get;
        public static ADL_Overdrive_Caps_Func ADL_Overdrive_Caps;
        public static ADL_Adapter_VideoBiosInfo_Get_Func ADL_Adapter_VideoBiosInfo_Get;
        public static ADL_Overdrive5_Temperature_Get_Func ADL_Overdrive5_Temperature_Get;
        public static ADL_Overdrive5_FanSpeedInfo_Get_Func ADL_Overdrive5_FanSpeedInfo_Get;
        public static ADL_Overdrive5_FanSpeed_Get_Func ADL_Overdrive5_FanSpeed_Get;
        public static ADL_Adapter_MemoryInfo_Get_Func ADL_Adapter_MemoryInfo_Get;
        public static ADL_Overdrive5_CurrentActivity_Get_Func ADL_Overdrive5_CurrentActivity_Get;
        public static ADL_Overdrive5_ODParameters_Get_Func ADL_Overdrive5_ODParameters_Get;

        private static IntPtr _module;

        public static bool IsSucceeded(AdlStatus status) => status >= AdlStatus.ADL_OK;

        /// <summary>Loads the driver's library from the system folder and binds every entry point; throws when one is missing.</summary>
        public static void ResolveDelegates()
        {
            if (_module == IntPtr.Zero)
            {
                _module = LoadLibrary(Path.Combine(Environment.SystemDirectory, AdlDll));
                if (_module == IntPtr.Zero)
                {
                    throw new DllNotFoundException($"{AdlDll} could not be loaded ({Marshal.GetLastWin32Error()})");
                }
            }

            Bind(ref ADL_Main_Control_Create, nameof(ADL_Main_Control_Create));
            Bind(ref ADL_Main_Control_Destroy, nameof(ADL_Main_Control_Destroy));
            Bind(ref ADL2_Main_Control_Create, nameof(ADL2_Main_Control_Create));
            Bind(ref ADL2_Main_Control_Destroy, nameof(ADL2_Main_Control_Destroy));
            Bind(ref ADL_Graphics_Versions_Get, nameof(ADL_Graphics_Versions_Get));
            Bind(ref ADL_Adapter_NumberOfAdapters_Get, nameof(ADL_Adapter_NumberOfAdapters_Get));
            Bind(ref ADL2_Display_DisplayInfo_Get, nameof(ADL2_Display_DisplayInfo_Get));
            Bind(ref ADL_Adapter_Active_Get, nameof(ADL_Adapter_Active_Get));
            Bind(ref ADL_Overdrive_Caps, nameof(ADL_Overdrive_Caps));
            Bind(ref ADL_Adapter_VideoBiosInfo_Get, nameof(ADL_Adapter_VideoBiosInfo_Get));
            Bind(ref ADL_Overdrive5_Temperature_Get, nameof(ADL_Overdrive5_Temperature_Get));
            Bind(ref ADL_Overdrive5_FanSpeedInfo_Get, nameof(ADL_Overdrive5_FanSpeedInfo_Get));
            Bind(ref ADL_Overdrive5_FanSpeed_Get, nameof(ADL_Overdrive5_FanSpeed_Get));
            Bind(ref ADL_Adapter_MemoryInfo_Get, nameof(ADL_Adapter_MemoryInfo_Get));
            Bind(ref ADL_Overdrive5_CurrentActivity_Get, nameof(ADL_Overdrive5_CurrentActivity_Get));
            Bind(ref ADL_Overdrive5_ODParameters_Get, nameof(ADL_Overdrive5_ODParameters_Get));
        }

        private static void Bind<T>(ref T target, string name) where T : Delegate
        {
            IntPtr address = GetProcAddress(_module, name);
            if (address == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException($"{AdlDll} has no {name}");
            }

            target = Marshal.GetDelegateForFunctionPointer<T>(address);
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);
    }
}
