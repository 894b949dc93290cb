namespace Torritix.Enterprise.Client.Framework.Scheduler
{
    /// <summary>
    /// Represents the source of a plugin data change.
    /// </summary>
    public enum PluginChangeSource
    {
        /// <summary>
        /// Source is not defined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Change made internally.
        /// </summary>
        Internal = 1,

        /// <summary>
        /// Change made externally.
        /// </summary>
        External = 2
    }
}
