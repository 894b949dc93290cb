namespace Torritix.GalveVex.Common.PluginInterfaces.Instrumentation
{
    /// <summary>A property the instrumentation keeps for the whole system.</summary>
    public enum GlobalProperty
    {
    }
}
