// Stands in for AMD's ADL .NET binding (AMDDisplayLibrary), a vendor driver library: a plain
// stand-in for a machine without an AMD driver. Only what 025 calls.
using System;

namespace AMDDisplayLibrary
{
    public enum ADLResults
    {
        ADL_SUCCESS = 0,
        ADL_ERR = -1,
        ADL_ERR_NOT_INIT = -2,
        ADL_ERR_NOT_SUPPORTED = -8
    }

    [Flags]
    public enum ASICType
    {
        ASIC_UNDEFINED = 0,
        ASIC_DISCRETE = 1,
        ASIC_INTEGRATED = 2
    }

    public struct AdapterInfo
    {
        public int adapterIndex;
        public int busNumber;
        public bool exist;
        public int vendorId;
    }

    public class Library
    {
        /// <summary>Loads the driver's ADL library: false, there is no AMD driver here.</summary>
        public bool Initialize() => false;

        public ADLResults Adapter_AdapterInfo_Get(out AdapterInfo[] adapterInfos)
        {
            adapterInfos = new AdapterInfo[0];
            return ADLResults.ADL_ERR_NOT_INIT;
        }

        public ADLResults Adapter_ASICFamilyType_Get(int adapterIndex, out ASICType asicTypes, out int valids)
        {
            asicTypes = ASICType.ASIC_UNDEFINED;
            valids = 0;
            return ADLResults.ADL_ERR_NOT_INIT;
        }

        public ADLResults Overdrive_Caps(int adapterIndex, out int supported, out int enabled, out int version)
        {
            supported = enabled = version = 0;
            return ADLResults.ADL_ERR_NOT_INIT;
        }
    }
}
