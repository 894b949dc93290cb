namespace NGA.Systray.Interfaces
{
    using System;
    using System.Globalization;

    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;

    /// <summary>
    /// A subtype of the <see cref="ISystrayPlugin"/> interface. Implemented by classes responsible for delivering custom content as popup.
    /// </summary>
    public interface ICustomNotificationPlugin : ISystrayPlugin, IConsolePlugin, IFrameworkPlugin
    {
        /// <summary>
        /// Used by the plug-in for creating a new Custom notification.
        /// The idea is to concentrate a first common logic between all notifiers, that consist of just model the notification XML and add some bind values (if desired).
        /// This could be used by all notifiers, but the decision is left to the plugin implementation.
        /// </summary>
        /// <param name="notificationId">The unique notification ID (generated from the close event raiser).</param>
        /// <param name="customNotification">XML content for delivering the custom notification (normally called just for scheduling or to schedule a custom toast).</param>
        /// <param name="locale">Culture info to display the notification, defaulted with CurrentUICulture property if null.</param>
        /// <returns>NewCustomNotificationResult object, containing the XML payload to be delivered by the notification provider.</returns>
        NewCustomNotificationResult NewCustomNotification(Guid notificationId, string customNotification, CultureInfo locale);

        /// <summary>
        /// Presenter facility for enabling to change data from a given notification within the confinements of the UpdateNotification supported types.
        /// The idea is to concentrate a first common logic between all notifiers, that consist of just modeling the notification XML and add some bind values (if desired).
        /// This could be used by all notifiers, but the decision is left to the plugin implementation.
        /// </summary>
        /// <param name="notificationId">The unique notification ID (generated from the close event raiser).</param>
        /// <param name="customNotification">XML content for delivering the custom notification (normally called just for scheduling or to schedule a custom toast).</param>
        /// <returns>UpdateCustomNotificationResult object, containing the bind values that should be changed on the provider.</returns>
        UpdateCustomNotificationResult UpdateCustomNotification(Guid notificationId, string customNotification);
    }
}
