namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Describes a setting; users derive their own kind of description from it. Kept in memory only,
    /// beside the value.
    /// </summary>
    public abstract class ConfigMetadata
    {
    }
}
