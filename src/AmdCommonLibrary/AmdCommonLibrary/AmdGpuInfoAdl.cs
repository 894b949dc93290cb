using AMDDisplayLibrary;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace AmdCommonLibrary
{
    /// <summary>
    /// A card found through the older driver interface: known by its bus; its readings are those
    /// the base reports.
    /// </summary>
    internal abstract class AmdGpuInfoAdl : GpuInfo
    {
        protected AmdGpuInfoAdl(Library lib, AdapterInfo adapter, IDtpLog log)
        {
            Manufacturer = "AMD";
            BusNumber = adapter.busNumber;
            log?.Trace($"AMD adapter {adapter.adapterIndex} on bus {adapter.busNumber}");
        }
    }

    /// <summary>A card with overdrive version 7.</summary>
    internal sealed class AmdGpuInfo7 : AmdGpuInfoAdl
    {
        public AmdGpuInfo7(Library lib, AdapterInfo adapter, IDtpLog log) : base(lib, adapter, log)
        {
        }
    }

    /// <summary>A card with overdrive version 8.</summary>
    internal sealed class AmdGpuInfo8 : AmdGpuInfoAdl
    {
        public AmdGpuInfo8(Library lib, AdapterInfo adapter, IDtpLog log) : base(lib, adapter, log)
        {
        }
    }
}
