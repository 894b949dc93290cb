namespace Torritix.Optimizer.Plugin.Update
{
    /// <summary>
    /// Toast action button.
    /// </summary>
    public enum ToastAction
    {
        /// <summary>
        /// The names are passed as toast action strings and parsed back in OnUserAction, so
        /// renaming breaks existing buttons.
        /// </summary>
        UpdateNow,
        UpdateLaunchTorritixOptimizer
    }
}
