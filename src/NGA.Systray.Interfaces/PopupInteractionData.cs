namespace NGA.Systray.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Class to model the event arguments of the PopupInteractionData event.
    /// </summary>
    public sealed class PopupInteractionData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PopupInteractionData"/> class.
        /// </summary>
        /// <param name="notificationId">Notification ID.</param>
        public PopupInteractionData(Guid notificationId)
        {
            // Guid.Empty is refused because the ID ties this interaction to a created
            // notification, and an empty value would match none.
            if (notificationId == Guid.Empty)
            {
                throw new ArgumentException($"{nameof(notificationId)} cannot be empty", nameof(notificationId));
            }

            // The ID cannot change after construction, while ActivationData starts empty and may
            // be replaced or filled later.
            this.NotificationId = notificationId;
        }

        /// <summary>
        /// Gets the notification unique ID (linked to the called CreateCustomNotification API)
        /// </summary>
        public Guid NotificationId { get; }

        /// <summary>
        /// Gets or sets activation data for custom notification to send to third party.
        /// </summary>
        public Dictionary<string, string> ActivationData { get; set; } = new Dictionary<string, string>();
    }
}
