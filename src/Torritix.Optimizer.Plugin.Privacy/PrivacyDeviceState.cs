namespace Torritix.Optimizer.Plugin.Privacy
{
    /// <summary>
    /// Holds the state of one privacy device: its kind, whether it is on, and whether it is
    /// supported.
    /// </summary>
    public class PrivacyDeviceState
    {
        /// <summary>
        /// Type of privacy device
        /// </summary>
        public PrivacyType Type { get; set; }

        /// <summary>
        /// True if Privacy Device is enabled
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// True if the common privacy supports this state
        /// </summary>
        public bool IsSupported { get; set; }
    }
}
