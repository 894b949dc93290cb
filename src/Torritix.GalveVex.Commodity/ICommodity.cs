namespace Torritix.GalveVex.Commodity
{
    /// <summary>
    /// Marks a commodity type of the data platform: its public properties are the values the
    /// platform's proxy commodity SDK gets and sets by name.
    /// </summary>
    public interface ICommodity
    {
    }
}
