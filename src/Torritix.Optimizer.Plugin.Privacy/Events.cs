namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// The plugin's scheduler events (passed to the scheduler as EventID).
    /// </summary>
    public enum Events
    {
        /// <summary>
        /// Shows the mic/camera discoverability toast.
        /// </summary>
        PrivacyDicoverabilityMicCamera = 1,

        /// <summary>
        /// Shows the safe screen discoverability toast.
        /// </summary>
        PrivacyDicoverabilitySafeScreen = 2,
    }
}
