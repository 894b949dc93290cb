namespace Torritix.Optimizer.Plugin.CollaborationTouchpadPlugin
{
    /// <summary>
    /// Actions of the touchpad's toasts
    /// </summary>
    internal enum CollaborationTouchpadToastAction
    {
        CollaborationTouchpadDiscoverabilityFindOutMore
    }
}
