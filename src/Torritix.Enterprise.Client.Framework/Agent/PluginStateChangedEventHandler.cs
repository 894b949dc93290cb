namespace Torritix.Enterprise.Client.Framework.Agent
{
    /// <summary>
    /// Represents the method that will handle the PluginStateChanged events of a managed plugin.
    /// </summary>
    public delegate void PluginStateChangedEventHandler(object sender, PluginStateChangedEventArgs e);
}
