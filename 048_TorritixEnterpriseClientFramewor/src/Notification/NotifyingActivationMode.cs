namespace Torritix.Enterprise.Client.Framework.Notification
{
    /// <summary>
    /// Represents the plugin activation mode on notification.
    /// </summary>
    public enum NotifyingActivationMode
    {
        /// <summary>
        /// Mode is not defined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Inactive plugin is ignored.
        /// </summary>
        Ignore = 1,

        /// <summary>
        /// Inactive plugin is activated.
        /// </summary>
        Activate = 2
    }
}
