namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// Kind of privacy device.
    /// </summary>
    public enum PrivacyType
    {
        Camera,
        Microphone,
        SafeScreen,
    }
}
