using System.Collections.Generic;
using Google.Protobuf.WellKnownTypes;

namespace Torritix.GalveVex.Datatypes
{
    public enum PhysicalMedium
    {
        Unknown,
        Ethernet,
        Wi_Fi,
        Mobile_Network,
        Virtual
    }

    /// <summary>A network adapter's fixed figures.</summary>
    public sealed class NetworkStaticInfo
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string Description { get; set; }
        public string DeviceInstanceId { get; set; }
        public string MACAddress { get; set; }
        public ulong MaxSpeedInBitsPerSecond { get; set; }
        public long MaxReceiveSpeedInBitsPerSecond { get; set; }
        public long MaxTransmitSpeedInBitsPerSecond { get; set; }
        public string AdapterName { get; set; }
        public int AdapterIndex { get; set; }
        public string DeviceSystemName { get; set; }
        public string DriverINF { get; set; }
        public string DriverProvider { get; set; }
        public string DriverVersion { get; set; }
        public Timestamp DriverDate { get; set; }
        public string DriverName { get; set; }
        public bool IsVirtual { get; set; }
        public int MaximumTransmissionUnitInBytes { get; set; }
        public PhysicalMedium PhysicalMedium { get; set; }
        public List<string> Capability { get; } = new List<string>();
    }
}
