namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// Friendly names of the privacy status toasts: the names of the BIOS privacy alerts they show.
    /// </summary>
    public enum NotificationCode
    {
        Privacy_MicLocked,
        Privacy_MicUnlocked,
        Privacy_CameraLocked,
        Privacy_CameraUnlocked,
        Privacy_SafeScreenOn,
        Privacy_SafeScreenOff,
    }
}
