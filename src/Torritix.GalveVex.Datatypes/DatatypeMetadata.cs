using Torritix.GalveVex.Datatypes.Metadata.Client.System.System.V2;
using Torritix.GalveVex.Metadata;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.Datatypes
{
    // Each datatype names its id through its metadata.

    public sealed partial class SystemInformation : IMetadataProvider<ICollectionDatatypeMetadata>
    {
        public ICollectionDatatypeMetadata Metadata => SystemBios_V2.Metadata;
    }

    public sealed partial class OperatingSystemInfo : IMetadataProvider<ICollectionDatatypeMetadata>
    {
        private static readonly ICollectionDatatypeMetadata _metadata = new DatatypeMetadata("{2d3e6f0a-7c41-4b8e-9a52-6f1d0c3b9e47}", "OperatingSystemInfo");

        public ICollectionDatatypeMetadata Metadata => _metadata;
    }

    public sealed partial class BatteryStaticData : IMetadataProvider<ICollectionDatatypeMetadata>
    {
        private static readonly ICollectionDatatypeMetadata _metadata = new DatatypeMetadata("{8a6c2e19-3f57-4d0b-b1e4-5c7a9d2f0b63}", "BatteryStaticData");

        public ICollectionDatatypeMetadata Metadata => _metadata;
    }

    public sealed partial class CameraInfo : IMetadataProvider<ICollectionDatatypeMetadata>
    {
        private static readonly ICollectionDatatypeMetadata _metadata = new DatatypeMetadata("{5e1b7d3c-9a24-4f6e-8c0d-2b4f6a8e1c95}", "CameraInfo");

        public ICollectionDatatypeMetadata Metadata => _metadata;
    }
}

namespace Torritix.GalveVex.Datatypes.Metadata.Client.System.System.V2
{
    /// <summary>Version 2 of the system (BIOS) datatype, carried by <see cref="SystemInformation"/>.</summary>
    public static class SystemBios_V2
    {
        public static readonly ICollectionDatatypeMetadata Metadata = new DatatypeMetadata("{c41f8b27-6d05-4e93-a7b2-0e9d3c5f1a86}", "SystemBios_V2");
    }
}
