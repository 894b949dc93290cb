using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Metadata
{
    /// <summary>What a datatype tells about itself.</summary>
    public interface IDatatypeMetadata
    {
        DatatypeId DatatypeId { get; }

        string Name { get; }
    }

    /// <summary>Metadata of a datatype the collection manager collects.</summary>
    public interface ICollectionDatatypeMetadata : IDatatypeMetadata
    {
    }

    public sealed class DatatypeMetadata : ICollectionDatatypeMetadata
    {
        public DatatypeMetadata(string datatypeId, string name)
        {
            DatatypeId = new DatatypeId(datatypeId);
            Name = name;
        }

        public DatatypeId DatatypeId { get; }

        public string Name { get; }
    }
}
