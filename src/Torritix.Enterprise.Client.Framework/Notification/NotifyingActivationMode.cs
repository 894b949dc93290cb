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
        Activate = 2,

        /// <summary>
        /// The names plugins use for Activate: an inactive plugin is activated to take the
        /// event.
        /// </summary>
        Always = Activate,
        AlwaysActive = Activate,
        OnPluginStart = Activate,
        RuleOn = Activate,
        Toggle = Activate
    }
}
