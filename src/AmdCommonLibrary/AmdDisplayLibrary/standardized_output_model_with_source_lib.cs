using System;
using System.Runtime.InteropServices;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace AmdDisplayLibrary
{
    #region Interop method types and enums
    /// <summary>
    /// ADL2_Adapter_Active_Get_Func Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">Adapter index.</param>
    /// <param name="active">true if the input adapter is active, false otherwise.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_Active_Get_Func(IntPtr context, int adapterIndex, ref int active);

    /// <summary>
    ///  ADL2_Adapter_AdapterInfoX4_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">See description above</param>
    /// <param name="numAdapters">[OUT] The total number of adapters on this machine.Return -1 if there are Crossfired adapters.</param>
    /// <param name="adapterInfoBuffer">[OUT] A pointer to the AdapterInfo array containing detailed adapter information.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_AdapterInfoX4_Get_Func(IntPtr context, int adapterIndex, ref int numAdapters, out IntPtr adapterInfoBuffer);

    /// <summary>
    /// ADL2_Adapter_AdapterInfo_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="lpInfo">[OUT] Adapter information array to be returned.</param>
    /// <param name="inputSize"><paramref name="lpInfo"/> buffer size.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_AdapterInfo_Get_Func(IntPtr context, ref ADLAdapterInfo lpInfo, int inputSize);

    /// <summary>
    ///  ADL2_Adapter_NumberOfAdapters_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="numAdapters">[OUT] The total number of adapters on this computer.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_NumberOfAdapters_Get_Func(IntPtr context, ref int numAdapters);

    /// <summary>
    ///  ADL2_Adapter_Primary_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="primaryAdapterIndex">[OUT]The ADL index handle of the desktop's primary adapter.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_Primary_Get_Func(IntPtr context, ref int primaryAdapterIndex);

    /// <summary>
    /// ADL2_Adapter_RegValueInt_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="driverPathOption">See constants list.</param>
    /// <param name="subKey">string: sub-directory, string to be appended to HKLM/System/CurrentControlSet/Control/Class/{4d36e968-e325-11ce-bfc1-08002be10318}/ when retrieving value</param>
    /// <param name="keyName"> string: of required key, key path</param>
    /// <param name="keyValue"> [OUT] the required value if successful</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_RegValueInt_Get_Func(IntPtr context, int adapterIndex, int driverPathOption, IntPtr subKey, IntPtr keyName, ref int keyValue);

    /// <summary>
    /// ADL2_Adapter_RegValueString_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="driverPathOption">See description above</param>
    /// <param name="subKey">string: sub-directory, string to be appended to HKLM/System/CurrentControlSet/Control/Class/{4d36e968-e325-11ce-bfc1-08002be10318}/ when retrieving value</param>
    /// <param name="keyName">string: of required key, key path</param>
    /// <param name="iSize">int: size of string in bytes, size of the pcharStringValue buffer</param>
    /// <param name="kyValue">[OUT] string: Buffer to receive the data pointed to by keyValue.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Adapter_RegValueString_Get_Func(IntPtr context, int adapterIndex, int driverPathOption, IntPtr subKey, IntPtr keyName, int iSize, IntPtr kyValue);

    /// <summary>
    /// ADL2_Chill_Settings_Get Delegate
    /// </summary>
    /// <param name="context">ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="enabled">[OUT] Current value for enable/disable state</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Chill_Settings_Get_Func(IntPtr context, int adapterIndex, ref int enabled);

    /// <summary>
    /// ADL2_DFP_GPUScalingEnable_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="support">[OUT] The support state for the GpuScaling support.</param>
    /// <param name="current">[OUT] Contains the current state of the GPU scaling</param>
    /// <param name="defaultValue">[OUT] Reserved for future use.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_DFP_GPUScalingEnable_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int support, ref int current, ref int defaultValue);

    /// <summary>
    /// ADL2_DisplayPixelFormatDefault_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="pixelFormat">[OUT] See ADL_DISPLAY_COLOR_FORMAT_xxx constants</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_DisplayPixelFormatDefault_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int pixelFormat);

    /// <summary>
    /// ADL2_Display_ColorDepth_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="colorDepth">[OUT] See ADL_DISPLAY_COLOR_DEPTH_xxx constants</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_ColorDepth_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int colorDepth);

    /// <summary>
    /// ADL2_Display_ColorTemperatureSource_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="source">[OUT] See ADLDisplayTarget::iDispMapIndex.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_ColorTemperatureSource_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int source);

    /// <summary>
    /// ADL2_Display_Color_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="colorType">See ADL_DISPLAY_COLOR_XXX constants</param>
    /// <param name="currentColor">[OUT] Current color value</param>
    /// <param name="defaultColor">[OUT] Default color value</param>
    /// <param name="min">[OUT] Minimum supported display feature color</param>
    /// <param name="max">[OUT] Maximum supported display feature color</param>
    /// <param name="step">[OUT] Values are 1(min/max) and 0(disable)</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_Color_Get_Func(IntPtr context, int adapterIndex, int displayIndex, int colorType, ref int currentColor, ref int defaultColor, ref int min, ref int max, ref int step);

    /// <summary>
    /// ADL2_Display_DisplayInfo_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="numDisplays">[OUT] The number of available displays</param>
    /// <param name="diaplayInfoBuffer">[OUT] Adapter display detail information, including display index, see ADLDisplayInfo</param>
    /// <param name="forceDetect">[OUT] Force detect</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_DisplayInfo_Get_Func(IntPtr context, int adapterIndex, ref int numDisplays, out IntPtr diaplayInfoBuffer, int forceDetect);

    /// <summary>
    /// ADL2_Display_FreeSyncState_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">A value that specifies the display index</param>
    /// <param name="currentState">A value that specifies the currently set FreeSync vsync state</param>
    /// <param name="defaultState">A value that specifies the default FreeSync vsync state</param>
    /// <param name="minRefreshRateInMicroHz">Minimum refresh rate [millihertz]</param>
    /// <param name="maxRefreshRateInMicroHz">Maximum refresh rate [millihertz]</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_FreeSyncState_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int currentState, ref int defaultState, ref int minRefreshRateInMicroHz, ref int maxRefreshRateInMicroHz);

    /// <summary>
    /// ADL2_Display_ImageExpansion_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="support">[OUT] The support state for the image expansion.</param>
    /// <param name="current">[OUT] Contains the current mode, see ADL_DISPLAY_IMAGEEXPANSION_xxx constants.</param>
    /// <param name="defaultValue">[OUT] Reserved for future use.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_ImageExpansion_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int support, ref int current, ref int defaultValue);

    /// <summary>
    /// ADL2_Display_PixelFormat_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="pixelFormat">[OUT] See ADL_DISPLAY_COLOR_FORMAT_XXX constants</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_PixelFormat_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int pixelFormat);

    /// <summary>
    /// ADL2_Display_PreservedAspectRatio_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="support">[OUT] The support state for the preseved aspect ratio.</param>
    /// <param name="current">[OUT] Contains the current state of the preserved aspect ratio scaling</param>
    /// <param name="defaultValue">[OUT] Reserved for future use.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_PreservedAspectRatio_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int support, ref int current, ref int defaultValue);

    /// <summary>
    /// ADL2_Display_Property_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">Adapter Index</param>
    /// <param name="displayIndex">Display Index</param>
    /// <param name="displayProperty">[IN/OUT] Pointer to the ADL_DISPLAY_PROPERTY data struct</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_Property_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref ADLDisplayProperty displayProperty);

    /// <summary>
    /// ADL2_Display_SupportedColorDepth_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="colorDepth">[OUT] See the ADL_DISPLAY_COLOR_DEPTH_xxx_BPC constants</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_SupportedColorDepth_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int colorDepth);

    /// <summary>
    /// ADL2_Display_SupportedPixelFormat_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="displayIndex">The display index</param>
    /// <param name="pixelFormat">[OUT] See ADL_DISPLAY_COLOR_FORMAT_xxx constants</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Display_SupportedPixelFormat_Get_Func(IntPtr context, int adapterIndex, int displayIndex, ref int pixelFormat);

    /// <summary>
    /// ADL2_Main_Control_Create Delegate
    /// </summary>
    /// <param name="callback">ADL memory allocation function pointer. This is a pointer to the memory allocation function in the calling application for ADL to allocate blocks of memory. Allowed to be NULL.</param>
    /// <param name="enumConnectedAdapters">An input switch that needs to set so that the function enumerates adapters supported by the graphics driver and active on the system.</param>
    /// <param name="context">[IN/OUT] Address of an ADL context handle which can be used in subsequent ADL calls.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Main_Control_Create_Func(USER_Main_Memory_Alloc_Func callback, int enumConnectedAdapters, out IntPtr context);

    /// <summary>
    /// ADL2_Main_Control_Destroy Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Main_Control_Destroy_Func(IntPtr context);

    /// <summary>
    /// ADL2_Overdrive6_CurrentPower_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="powerType">See ADLODNCurrentPowerType Enum.</param>
    /// <param name="currentValue">[OUT] Current value</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_Overdrive6_CurrentPower_Get_Func(IntPtr context, int adapterIndex, ADLODNCurrentPowerType powerType, out int currentValue);

    /// <summary>
    /// ADL2_OverdriveN_Temperature_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">The ADL index handle of the desktop's adapter.</param>
    /// <param name="temperatureType">The temperature type requested, see ADLODNTemperatureType enum.</param>
    /// <param name="temperature">[OUT] The temperature in millidegree (e.g. 330500 = 330.5c); Used if iAdapterIndex is a single GPU OR if iAdapterIndex is the index for the GPU 0 on a multi GPU system;</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_OverdriveN_Temperature_Get_Func(IntPtr context, int adapterIndex, ADLODNTemperatureType temperatureType, out int temperature);

    /// <summary>
    /// ADL2_TurboSyncSupport_Get Delegate
    /// </summary>
    /// <param name="context">The ADL context handle.</param>
    /// <param name="adapterIndex">Adapter index.</param>
    /// <param name="turboSyncSupported">Current value for enable/disable state. 1: turbosync application profile present and enabled. 0: turbosync application profile not present or disabled</param>
    /// <returns></returns>
    internal delegate AdlStatus ADL2_TurboSyncSupport_Get_Func(IntPtr context, int adapterIndex, ref int turboSyncSupported);

    #endregion
    #region Library Structures

    /// <summary>
    /// ADLAdapterInfo Structure
    /// </summary>
    #region ADLAdapterInfo Structure
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLAdapterInfo
    {
        /// <summary>
        /// Fields must stay in this order and with these sizes, since the native side reads the
        /// struct byte for byte.
        /// </summary>
        public Int32 Size;
        public Int32 AdapterIndex;
        /// <summary>
        /// Each string is a fixed inline buffer of ADL.ADL_MAX_PATH characters, not a pointer;
        /// changing the size shifts every later field.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String Udid;
        public Int32 BusNumber;
        public Int32 DriverNumber;
        public Int32 FunctionNumber;
        public Int32 VendorID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DisplayName;
        /// <summary>
        /// Nonzero means true for both flags.
        /// </summary>
        public Int32 Present;
        public Int32 Exist;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DriverPath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DriverPathExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String PnpString;
        public Int32 SystemDisplayIndex;
    }
    #endregion

    /// <summary>
    /// ADLAdapterInfoArray Structure
    /// </summary>
    #region ADLAdapterInfoArray Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLAdapterInfoArray
    {
        /// <summary>
        /// Fixed to 40 entries inline, so a machine with more adapters than that cannot be
        /// described by this struct.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public ADLAdapterInfo[] ADLAdapterInfo;
    }
    #endregion

    /// <summary>
    /// ADLAdapterInfoX2 Structure
    /// </summary>
    #region ADLAdapterInfoX2 Structure
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLAdapterInfoX2
    {
        /// <summary>
        /// Same layout as ADLAdapterInfo up to PnpString, followed by a display index and a mask
        /// and value pair.
        /// </summary>
        public Int32 Size;
        public Int32 AdapterIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String Udid;
        public Int32 BusNumber;
        public Int32 DriverNumber;
        public Int32 FunctionNumber;
        public Int32 VendorID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DisplayName;
        public Int32 Present;
        public Int32 Exist;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DriverPath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DriverPathExt;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String PnpString;
        public Int32 OSDisplayIndex;
        /// <summary>
        /// InfoMask marks which bits of InfoValue are valid.
        /// </summary>
        public Int32 InfoMask;
        public Int32 InfoValue;
    }
    #endregion

    /// <summary>
    /// ADLBiosInfo Structure
    /// </summary>
    #region ADLBiosInfo Structure
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLBiosInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String PartNumber;         // BIOS Part number.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String Version;            // BIOS Version. Example: 113-C8640B1-101
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String Date;               // BIOS Date.Format YYYY/MM/DD hh:mm Example: 2009 / 04 / 28 13:15
    }
    #endregion

    /// <summary>
    /// ADLDisplayID Structure
    /// </summary>
    #region ADLDisplayID Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLDisplayID
    {
        /// <summary>
        /// Field order must match the native struct, as it is marshalled by position.
        /// </summary>
        internal int DisplayLogicalIndex;
        internal int DisplayPhysicalIndex;
        internal int DisplayLogicalAdapterIndex;
        internal int DisplayPhysicalAdapterIndex;
    }
    #endregion

    /// <summary>
    /// ADLDisplayInfo Structure
    /// </summary>
    #region ADLDisplayInfo Structure
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLDisplayInfo
    {
        /// <summary>
        /// The DisplayID structure.
        /// </summary>
        public ADLDisplayID DisplayID;

        /// <summary>
        /// Return the display controller that the display is connected to.
        /// </summary>
        public int DisplayControllerIndex;

        /// <summary>
        /// Get the bus-dependent display name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DisplayName;

        /// <summary>
        /// Name of the display manufacturer. For example, DEL for Torritix or SAM for Samsung.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ADL.ADL_MAX_PATH)]
        public String DisplayManufacturerName;

        /// <summary>
        /// Display Type: see "Display type constants" above.
        /// </summary>
        public int DisplayType;

        /// <summary>
        /// Display Output Type: see "Supported Output Combinations" above.
        /// </summary>
        public int DisplayOutputType;

        /// <summary>
        /// Display connector type.
        /// </summary>
        public int DisplayConnector;

        /// <summary>
        /// Display info mask
        /// </summary>
        public int DisplayInfoMask;

        /// <summary>
        /// Display info value
        /// </summary>
        public int DisplayInfoValue;
    }
    #endregion

    /// <summary>
    /// ADLDisplayInfoMasks
    /// </summary>
    #region ADLDisplayInfoMasks Enum
    public enum ADLDisplayInfoMasks
    {
        /// <summary>
        /// Bit flags: combine with |, and test a flag against DisplayInfoMask before trusting the
        /// matching bit in DisplayInfoValue.
        /// </summary>
        DisplayConnected = (1 << 0), // Display is connected.
        DisplayMapped = (1 << 1), // Display is mapped.
        NonLocal = (1 << 2), // Display data across adaptors.
        ForcibleSupported = (1 << 3), // The display can be forcibly driven.
        GenLockSupported = (1 << 4), // Display genlock is supported. Board specific.
        MultiVpuSupported = (1 << 5), // Display with/without MultiVpu feature enabled is supported. Reserved for future usage
        LdaDisplay = (1 << 6), // Display supports the Logical Display Adapter feature
        ModeTimingOverRidesSupported = (1 << 7), // Display modes/pixel clock are supported. No support for other timing override. Overrides of modes supported by AMD drivers will be removed in upcoming releases.
        MannerSupportedSingle = (1 << 8), // Display single supported. Primary=Yes, Secondary=No
        MannerSupportedClone = (1 << 9), // Display clone supported. Primary=Yes, Secondary=Yes
        MannerSupported2vStretch = (1 << 10), // 2V stretch supported. Primary=No, Secondary=No
        MannerSupported2hStretch = (1 << 11), // 2H stretch supported. Primary=No, Secondary=No
        MannerSupportedExtended = (1 << 12), // Extended desktop supported. Primary=Yes, Secondary=Yes
        MannerSupportedNStretch1Gpu = (1 << 16), // N-in-1 stretched on a single GPU supported. Primary=No, Secondary=No
        MannerSupportedNStretchNGpu = (1 << 17), // N-in-1 stretched across GPUs is supported. Primary=No, Secondary=No
        MannerSupportedReserved2 = (1 << 18), // Reserved for future usage
        MannerSupportedReserved3 = (1 << 19), // Reserved for future usage
        ShowTypeProjector = (1 << 20), // Show Type Projector capability, for 3D Stereo
    }
    #endregion

    /// <summary>
    /// ADLDisplayMap structure.
    /// </summary>
    #region ADLDisplayMap Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLDisplayMap
    {
        /// <summary>
        /// The index points to the adlDisplayModeArray which ADLMode should be set for this adapter
        /// </summary>
        private readonly int DisplayMapIndex;

        /// <summary>
        /// ADLMode should be set for this adapter
        /// </summary>
        private ADLMode DisplayMode;

        /// <summary>
        /// The number of target in the below array
        /// </summary>
        private readonly int NumOfDisplayTarget;

        /// <summary>
        /// The first display target array index in the ADLDisplayTarget array within display properties ADLDisplayProperties
        /// </summary>
        private readonly int FirstDisplayTargetArrayIndex;

        /// <summary>
        /// Reserved
        /// </summary>
        private readonly int DisplayMapMask;

        /// <summary>
        /// Reserved
        /// </summary>
        private readonly int DisplayMapValue;
    }
    #endregion

    /// <summary>
    /// ADLDisplayProperty Structure
    /// </summary>
    #region ADLDisplayProperty Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLDisplayProperty
    {
        /// <summary>
        /// Marshalled by position, so the fields keep this order; Size is the struct size the
        /// native side expects the caller to fill in.
        /// </summary>
        internal int Size;
        internal int PropertyType;
        internal int ExpansionMode;
        internal int Support;
        internal int Current;
        internal int Default;
    }
    #endregion

    /// <summary>
    /// ADLDisplayTarget Structure
    /// </summary>
    #region ADLDisplayTarget Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLDisplayTarget
    {
        /// <summary>
        /// The target adapter index and its corresponding display index
        /// </summary>
        private ADLDisplayID DisplayID;

        /// <summary>
        /// The target map this display currently belongs to
        /// </summary>
        private readonly int DisplayMapIndex;

        /// <summary>
        /// Reserved
        /// </summary>
        private readonly int DisplayTargetMask;

        /// <summary>
        /// Reserved
        /// </summary>
        private readonly int DisplayTargetValue;
    }
    #endregion

    /// <summary>
    /// ADLFanSpeedInfo structure
    /// </summary>
    #region ADLFanSpeedInfo Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLFanSpeedInfo
    {
        /// <summary>
        /// Size is filled in by the caller before the call so the native side can check the layout;
        /// RPM and percent ranges are both reported, and Flags show which ones hold.
        /// </summary>
        public int Size;
        public int Flags;
        public int MinPercent;
        public int MaxPercent;
        public int MinRPM;
        public int MaxRPM;
    }
    #endregion

    /// <summary>
    /// ADLFanSpeedValue Structure
    /// </summary>
    #region ADLFanSpeedValue Structure
    [StructLayout(LayoutKind.Sequential)]
    public struct ADLFanSpeedValue
    {
        /// <summary>
        /// SpeedType says whether FanSpeed is read as RPM or percent; Size is set by the caller as
        /// above.
        /// </summary>
        public int Size;
        public int SpeedType;
        public int FanSpeed;
        public int Flags;
    }
    #endregion
    
    /// <summary>
    /// ADLMemoryInfo Structure
    /// </summary>
    #region ADLMemoryInfo Structure
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ADLMemoryInfo
    {
        /// <summary>
        /// Declared as long, so this field is 8 bytes in the marshalled layout.
        /// </summary>
        public long MemorySize;

        /// <summary>
        /// Inline fixed buffer of 256 characters, which sets the offset of MemoryBandwidth after
        /// it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public String MemoryType;

        public long MemoryBandwidth;
    }
    #endregion
    

    #endregion
}
