namespace NGA.Systray.Interfaces
{
    using System;

    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.UX.WPF;

    /// <summary>
    /// A subtype of the <see cref="ISystrayPlugin"/> interface. Implemented by classes responsible for delivering custom content as popup.
    /// </summary>
    public interface ICustomPopupPlugin : ISystrayPlugin, IConsolePlugin, IFrameworkPlugin
    {
        /// <summary>
        /// Event for explicitly letting the user start the action from the notification popup (Usually send PopupClickRequest via websocket interface).
        /// </summary>
        public event EventHandler<PopupInteractionData>? PopupInteraction;

        /// <summary>
        /// Called to prepare a new custom popup (Normally called internally by classes extending the ISystrayPlugin using the PublishNewPopup method).
        /// </summary>
        /// <param name="notificationId">The unique notification ID (generated from the close event raiser).</param>
        /// <param name="customNotification">XML content for delivering the custom notification (normally called just for scheduling or to schedule a custom toast).</param>
        /// <returns>CustomPopupMetaData object with the prepared data.</returns>
        CustomPopupMetaData NewPopup(Guid notificationId, string customNotification);

        /// <summary>
        /// Updates the content of a given custom popup, if possible.
        /// </summary>
        /// <param name="notificationId">The unique notification ID (generated from the close event raiser).</param>
        /// <param name="customNotification">XML content for delivering the updated visual for the notification.</param>
        /// <returns>A value indicating whether the popup was able to update its content (true) or the content could not be updated (false).</returns>
        bool UpdatePopup(Guid notificationId, string customNotification);

        /// <summary>
        /// Request the class to close the given popup externally.
        /// </summary>
        /// <param name="notificationId">The unique notification ID (generated from the close event raiser).</param>
        /// <returns>PopupInteractionData object carrying the captured dataset.</returns>
        PopupInteractionData UserClosed(Guid notificationId);
    }
}
