namespace Torritix.GalveVex.Sdk.Metadata
{
    /// <summary>A type that describes itself, such as a datatype with its id.</summary>
    public interface IMetadataProvider<out T>
    {
        T Metadata { get; }
    }
}
