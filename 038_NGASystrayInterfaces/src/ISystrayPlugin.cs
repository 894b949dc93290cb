namespace NGA.Systray.Interfaces
{
    /// <summary>
    /// A plug-in the systray loads; the systray hands notification operations addressed to it
    /// (by its plug-in id) to the subtypes.
    /// </summary>
    public interface ISystrayPlugin
    {
    }
}
