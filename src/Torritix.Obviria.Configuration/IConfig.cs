namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Marks a class whose static properties are settings (see <see cref="Config{T}"/>).
    /// </summary>
    public interface IConfig
    {
    }
}
