namespace Torritix.Enterprise.Client.Framework.Agent.ObjectExtension
{
    /// <summary>
    /// Agent properties stored as dynamic values.
    /// </summary>
    internal enum AgentProperty
    {
        /// <summary>
        /// Names, not numbers, are used as dynamic value keys, so member names must stay stable.
        /// </summary>
        PluginManager = 0,
        EventManager = 1,
        Scheduler = 2
    }
}
