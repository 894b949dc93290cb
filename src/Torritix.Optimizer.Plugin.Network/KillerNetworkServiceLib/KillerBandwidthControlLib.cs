/*
 * Declares COM dispatch interfaces and one enum for a bandwidth control service, matched to the
 * COM types by GUID through type equivalence. Control starts at IBandwidthControlManager:
 * Initialize takes version numbers, an identifier and two token strings, and GetFactoryManager
 * hands back a plain IDispatch object. IFactoryManager's getters also return untyped objects,
 * which must be cast to a declared interface to be called early-bound. List results come back as
 * separate out arrays marshalled from SAFEARRAYs.
 */
namespace KillerNetworkServiceLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System;

    /// <summary>
    /// DispId values are the dispatch identifiers the COM object answers to; renumbering one makes
    /// a late-bound call reach a different member or fail.
    /// </summary>
    [ComImport, Guid("41E380A2-33F1-4E3A-A16D-D5FD8802DAB0"), TypeIdentifier]
    public interface IBandwidthControlManager
    {
        /// <summary>
        /// Each int crosses as a 32-bit integer and each string as a BSTR.
        /// </summary>
        [DispId(1)]
        void Initialize([In] int lVersionMajor, [In] int lVersionMinor, [In] int lIdentifier, [In, MarshalAs(UnmanagedType.BStr)] string bstrToken1, [In, MarshalAs(UnmanagedType.BStr)] string bstrToken2);
        /// <summary>
        /// The result arrives as an IDispatch pointer exposed only as object, so it has to be cast
        /// to a declared interface before early-bound calls.
        /// </summary>
        [DispId(4)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFactoryManager();
    }

    [ComImport, Guid("E9940EF8-B024-42D6-BF77-0A0D98C9B843"), TypeIdentifier]
    public interface ICategoriesManager
    {
        [DispId(2)]
        void GetCategoryList([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayName);
        /// <summary>
        /// bool out parameters marshal as VARIANT_BOOL by default on COM interfaces; the three ints
        /// return priority and up and down bandwidth for the named category.
        /// </summary>
        [DispId(3)]
        void GetCategoryRule([In, MarshalAs(UnmanagedType.BStr)] string bstrCategoryName, out bool pbHidden, out bool pbPinned, out int plPriority, out int plBandwidthUp, out int plBandwidthDown);
        /// <summary>
        /// Takes the same five rule fields GetCategoryRule returns, in the same order, so a set of
        /// values read there can be written back unchanged.
        /// </summary>
        [DispId(4)]
        void SetCategoryRule([In, MarshalAs(UnmanagedType.BStr)] string bstrCategoryName, [In] bool bHidden, [In] bool bPinned, [In] int lPriority, [In] int lBandwidthUp, [In] int lBandwidthDown);
    }

    [ComImport, Guid("884D2AFC-2311-4C57-83A2-D8D5EFBF6D24"), TypeIdentifier]
    public interface IFactoryManager
    {
        /// <summary>
        /// Each getter returns an IDispatch object exposed as object.
        /// </summary>
        [DispId(3)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetConfigurationManager();
        [DispId(4)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetNetworkManager();
        [DispId(5)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetRulesManager();
        [DispId(6)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetCategoriesManager();
        [DispId(8)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetMultiInterfaceManager();
    }

    [ComImport, Guid("8EFFA521-E949-4EC9-AEDC-7515F95107CA"), TypeIdentifier]
    public interface IMultiInterfaceManager
    {
        /// <summary>
        /// The getter and setter share DispId 1, acting as the property-get and property-put of one
        /// dispatch property.
        /// </summary>
        [DispId(1)]
        int MultiInterfaceMode { [DispId(1)] get; [DispId(1)] [param: In] set; }
    }

    [ComImport, Guid("9ADB75AC-7A5B-4551-AA8F-F884D0313560"), TypeIdentifier]
    public interface INetworkManager
    {
        /// <summary>
        /// Nine out arrays; Isp's constructor takes one value of each in this same order, from MAC
        /// address through last-connected time, and the three VT_I8 arrays come back as long[].
        /// </summary>
        [DispId(6)]
        void GetNetworkInfoList([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayMACAddress, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] ppArrayNetworkInfoID, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BOOL)] out bool[] ppArrayCurrentlyConnected, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayIPV4Address, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayIPV6Address, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayBandwidthUp, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayBandwidthDown, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayTimeLastConnected);
    }

    [ComImport, Guid("57B0B356-118E-4F91-A30B-9B3259231E19"), TypeIdentifier]
    public interface IRulesManager
    {
        [DispId(1)]
        void ClearProcessDomainRules();
        /// <summary>
        /// bActive is the only input; the thirteen out arrays return per-process fields such as
        /// usage, dropped traffic and latency, split into up and down.
        /// </summary>
        [DispId(2)]
        void GetProcessList([In] bool bActive, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayDescription, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] ppArrayImageName, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BOOL)] out bool[] ppArrayActive, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] ppArrayNetworkInterfaceID, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] ppArrayRuleState, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayCurrentBandwidthUsageUp, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayCurrentBandwidthUsageDown, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayCurrentBandwidthDroppedUp, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayCurrentBandwidthDroppedDown, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] ppArrayCurrentAverageLatencyUp, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I4)] out int[] ppArrayCurrentAverageLatencyDown, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_I8)] out long[] ppArrayTimeFirstConnected);
        [DispId(3)]
        void GetProcessRule([In, MarshalAs(UnmanagedType.BStr)] string bstrProcessName, [MarshalAs(UnmanagedType.BStr)] out string pbstrCategory, out bool pbHidden, out bool pbPinned, out int plPriority, out int plBandwidthUp, out int plBandwidthDown);
        /// <summary>
        /// Unlike GetProcessRule, this takes an extra bstrProcessRule string between the process
        /// name and the category.
        /// </summary>
        [DispId(4)]
        void SetProcessRule([In, MarshalAs(UnmanagedType.BStr)] string bstrProcessName, [In, MarshalAs(UnmanagedType.BStr)] string bstrProcessRule, [In, MarshalAs(UnmanagedType.BStr)] string bstrCategory, [In] bool bHidden, [In] bool bPinned, [In] int lPriority, [In] int lBandwidthUp, [In] int lBandwidthDown);
    }

    /// <summary>
    /// TypeIdentifier here names a scope and identifier instead of a Guid attribute, and type
    /// equivalence matches the enum by those two strings.
    /// </summary>
    [TypeIdentifier("4D37D161-48B0-4596-8176-F101B9EB7992", "KillerNetworkServiceLib.NetworkInterfaceType_Type")]
    public enum NetworkInterfaceType_Type
    {
        NETWORKINTERFACETYPE_TYPE_UNKNOWN = 0x0,
        NETWORKINTERFACETYPE_TYPE_WIRED = 0x1,
        NETWORKINTERFACETYPE_TYPE_WIRELESS = 0x2,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_11AC = 0x4,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_11AD = 0x8,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_LTE = 0x10,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_PPP = 0x20,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_2_4GHZ = 0x40,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_5GHZ = 0x80,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_6GHZ = 0x100,
        NETWORKINTERFACETYPE_TYPE_UNUSED1 = 0x200,
        NETWORKINTERFACETYPE_TYPE_UNUSED2 = 0x400,
        NETWORKINTERFACETYPE_TYPE_UNUSED3 = 0x800,
        /// <summary>
        /// Values up to 0x800 are single bits; SECONDARY is bit 0x1000, and the _2 members OR it
        /// with a base bit, e.g. WIRELESS_2 = 0x1000 | 0x2 = 0x1002 and WIRED_2 = 0x1000 | 0x1 =
        /// 0x1001.
        /// </summary>
        NETWORKINTERFACETYPE_TYPE_SECONDARY = 0x1000,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_2 = 0x1002,
        NETWORKINTERFACETYPE_TYPE_WIRED_2 = 0x1001,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_11AC_2 = 0x1004,
        NETWORKINTERFACETYPE_TYPE_WIRELESS_11AD_2 = 0x1008
    }
}
