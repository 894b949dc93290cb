namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// The actions of the plugin's toast buttons, by name.
    /// </summary>
    public enum PrivacyToastAction
    {
        PrivacyMicCameraDiscoverabilityFindOutMore,
        PrivacySafeScreenDiscoverabilityFindOutMore,
    }
}
