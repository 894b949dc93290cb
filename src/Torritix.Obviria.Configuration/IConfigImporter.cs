namespace Torritix.Obviria.Configuration
{
    public interface IConfigImporter
    {
        /// <summary>
        /// Returns the next item of the input, or null at its end.
        /// </summary>
        ImportItem Read();
    }
}
