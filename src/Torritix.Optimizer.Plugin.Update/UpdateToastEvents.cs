namespace Torritix.Optimizer.Plugin.Update
{
    /// <summary>
    /// Update toast event types
    /// </summary>
    public enum UpdateToastEvents
    {
        /// <summary>
        /// Each name forms a toast text key such as "Toast_Updates_Failure", so renaming changes
        /// the resource lookup.
        /// </summary>
        Available,
        InProgress,
        Completed,
        Failure
    }
}
