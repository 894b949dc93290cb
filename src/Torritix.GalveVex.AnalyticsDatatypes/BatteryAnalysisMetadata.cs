using Torritix.GalveVex.Metadata;
using Torritix.GalveVex.Sdk.Metadata;

namespace Torritix.GalveVex.AnalyticsDatatypes
{
    public sealed partial class BatteryAnalysis : IMetadataProvider<IDatatypeMetadata>
    {
        private static readonly IDatatypeMetadata _metadata = new DatatypeMetadata("{7f3a9c15-2e68-4b0d-93c1-d5e8a4b6f072}", "BatteryAnalysis");

        public IDatatypeMetadata Metadata => _metadata;
    }
}
