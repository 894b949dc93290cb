namespace Torritix.Enterprise.Client.Framework.Link
{
    /// <summary>
    /// The presence-detection settings (IProximitySensor.*) a client may change by their direct
    /// names.
    /// </summary>
    public interface IPresenceDetectSettings
    {
        bool State { get; set; }

        int SnoozeTimer { get; set; }

        bool WalkAwayLock { get; set; }

        int WalkAwayLockTimer { get; set; }

        bool EnableWithExternalMonitor { get; set; }

        bool WakeOnApproach { get; set; }

        bool KeepAlive { get; set; }

        bool CameraBasedDetection { get; set; }
    }
}
