namespace NGA.Systray.Interfaces
{
    /// <summary>
    /// A plugin the systray loads; the systray hands notification operations addressed to it
    /// (by its plugin id) to the subtypes.
    /// </summary>
    public interface ISystrayPlugin
    {
    }
}
